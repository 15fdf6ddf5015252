using draterel.activity;
using draterel.util;

namespace draterel.tpl
{
 public class TplResourceHandler : ITplCall
 {
  private static readonly string TAG = "TplResourceHandler";

  // called for the resource only
  // passed string is stripped of ${ and }
  public string TplCall(string param)
  {
   Tclog.D(TAG + "/TplCall", "param=" + param);
   // Every placeholder in a resource template resolves to this fixed text.
   return "not ready";
  }
 }
}
