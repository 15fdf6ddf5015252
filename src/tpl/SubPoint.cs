/*
 * Holds one segment of a template text, as found by the scan in TplScanner.
 */
using draterel.util;

namespace draterel.tpl
{
 class SubPoint
 {
  private static readonly string TAG = "TplScanner.SubPoint";
  public string name;
  public int startIndex;
  public int length;

  public SubPoint(string name, int startIndex, int length)
  {
   string mytag = TAG + "/SubPoint";
   this.name = name;
   this.startIndex = startIndex;
   this.length = length;
   Tclog.T(mytag, "name=" + name + " startIndex=" + startIndex + " length=" + length);
  }
 }
}
