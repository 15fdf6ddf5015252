using System;
using System.Collections.Generic;

namespace draterel.util
{
  /// <summary>
  /// Symbols used as icons, as HTML numeric entities; templates ask for them as ${st.utf.NAME}.
  /// Language independent and built in (Init runs before the installation).
  /// </summary>
  public static class Utfchars
  {
    private const string TAG = "Utfchars";

    private static Dictionary<string, string> map = new Dictionary<string, string>();

    public static void Init()
    {
      Tclog.D(TAG + "/Init", "v");
      map = new Dictionary<string, string>
      {
        { "check", "&#10003;" },      // check mark
        { "cross", "&#215;" },        // multiplication sign
        { "up", "&#9650;" },          // black up-pointing triangle
        { "down", "&#9660;" },        // black down-pointing triangle
        { "recur", "&#128472;" },     // clockwise arrows (recurring voucher)
        { "trash", "&#128465;" },     // wastebasket
        { "copy", "&#129137;" },      // upwards arrow (copy a voucher)
        { "sigma", "&#931;" },        // sum
        // top bar
        { "tbback", "&#8592;" },      // leftwards arrow
        { "tbsearch", "&#128269;" },  // magnifying glass
        { "tbmenu", "&#9776;" },      // trigram (menu)
        { "tbhelp", "&#63;" },        // question mark
        { "tbrefresh", "&#8635;" },   // clockwise open circle arrow
        { "tbinfo", "&#8505;" },      // information source
        // bottom bar
        { "bbfst", "&#9198;" },       // first
        { "bbbwd", "&#9664;" },       // previous
        { "bbfwd", "&#9654;" },       // next
        { "bblst", "&#9197;" },       // last
        { "bbsave", "&#10003;" },     // check mark
        { "bbcancel", "&#10007;" },   // ballot x
        { "bbins", "&#43;" },         // plus
        { "bbdel", "&#128465;" },     // wastebasket
      };
    }

    /// <summary>
    /// The symbol of name, "" for an unknown name.
    /// </summary>
    public static string GetFieldValue(string name)
    {
      if (map.TryGetValue(name, out string? value))
      {
        return value;
      }
      Tclog.E(TAG + "/GetFieldValue", "unknown " + name);
      return "";
    }
  }
}
