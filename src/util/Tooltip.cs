using System;
using System.Collections.Generic;
using draterel.activity;

namespace draterel.util
{
  /// <summary>
  /// Hover texts of buttons, by button id. The table holds S message parts; the text is built
  /// at each call, so a language change (S.Reinit) applies without Init.
  /// Templates ask for them as ${st.tt.ID}.
  /// </summary>
  public static class Tooltip
  {
    private const string TAG = "Tooltip";

    private static Dictionary<string, string[]> map = new Dictionary<string, string[]>();

    public static void Init()
    {
      Tclog.D(TAG + "/Init", "v");
      map = new Dictionary<string, string[]>
      {
        // voucher screen rows
        { "bvrowcopy", new[] { "#copy", "#voucher" } },
        { "berowplus", new[] { "#newx", "#entry" } },
        { "berowdel", new[] { "#delete", "#entry" } },
        // top bar
        { "tbback", new[] { "#close" } },
        { "tbsearch", new[] { "#search" } },
        { "tbmenu", new[] { "#more" } },
        { "tbhelp", new[] { "#howto" } },
        { "tbinfo", new[] { "#info" } },
        // bottom bar
        { "bbfst", new[] { "#first" } },
        { "bbsave", new[] { "#save" } },
        { "bbcancel", new[] { "#cancel" } },
        { "bbins", new[] { "#newx" } },
        { "bbdel", new[] { "#delete" } },
      };
    }

    /// <summary>
    /// Plain text, safe inside a quoted attribute; "" for an unknown key.
    /// </summary>
    public static string GetTooltip(string key)
    {
      if (!map.TryGetValue(key, out string[]? parts))
      {
        Tclog.E(TAG + "/GetTooltip", "unknown " + key);
        return "";
      }
      return Tcstr.ReplaceRiskyCharsText(S.GetMessage(parts));
    }

    /// <summary>
    /// The attribute  title="..."  with a leading blank, "" for an unknown key.
    /// </summary>
    public static string GetToolTipHtml(string key)
    {
      string tt = GetTooltip(key);
      if (tt.Length == 0)
      {
        return "";
      }
      return " title=\"" + tt + "\"";
    }
  }
}
