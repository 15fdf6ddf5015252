using System;
using System.Reflection;
using draterel.data;

namespace draterel.util
{
  /// <summary>
  /// Theme colours. ct[x, y] is a built-in table of X_NUM colours (columns, white first and black
  /// last, Material hues in between) in Y_NUM shades (0 lightest .. Y_NUM-1 darkest; 0..9 are the
  /// Material shades 50..900, 10 is darker still). ct[x, 5] is the representative swatch.
  /// The indices are saved in themes: never renumber them.
  /// The named colours are public static string fields, resolved by templates as
  /// ${st.colr.NAME} through GetFieldValue.
  /// </summary>
  public static class Colr
  {
    private const string TAG = "Colr";

    public const int X_WHITE = 0;
    public const int X_RED = 1;
    public const int X_GREEN = 10;
    public const int X_GRAY = 18;
    public const int X_BLACK = 20;
    public const int X_NUM = 21;
    public const int Y_NUM = 11;

    public static readonly string[,] ct = new string[X_NUM, Y_NUM];

    // theme colours
    public static string bgc = "";   // background
    public static string tc1 = "";   // text 1 (titles)
    public static string tc2 = "";   // text 2 (lists, fields)
    public static string fc1 = "";   // field / group header background
    public static string fc2 = "";   // second field background
    public static string ac = "";    // accent
    // names used by the code
    public static string accenttc1 = "";    // text of the current row = ac
    public static string menutc = "";       // text of list rows = tc2
    public static string vrow0 = "";        // plain row background = bgc
    public static string vrow1 = "";        // header/total row background = fc1
    public static string grlistvrow1 = "";  // group report row background = fc2

    // Material shades 50..900 of the hues between white and black
    private static readonly string[][] HUES = new string[][] {
      new[] { "#ffebee", "#ffcdd2", "#ef9a9a", "#e57373", "#ef5350", "#f44336", "#e53935", "#d32f2f", "#c62828", "#b71c1c" }, // 1 red
      new[] { "#fce4ec", "#f8bbd0", "#f48fb1", "#f06292", "#ec407a", "#e91e63", "#d81b60", "#c2185b", "#ad1457", "#880e4f" }, // 2 pink
      new[] { "#f3e5f5", "#e1bee7", "#ce93d8", "#ba68c8", "#ab47bc", "#9c27b0", "#8e24aa", "#7b1fa2", "#6a1b9a", "#4a148c" }, // 3 purple
      new[] { "#ede7f6", "#d1c4e9", "#b39ddb", "#9575cd", "#7e57c2", "#673ab7", "#5e35b1", "#512da8", "#4527a0", "#311b92" }, // 4 deep purple
      new[] { "#e8eaf6", "#c5cae9", "#9fa8da", "#7986cb", "#5c6bc0", "#3f51b5", "#3949ab", "#303f9f", "#283593", "#1a237e" }, // 5 indigo
      new[] { "#e3f2fd", "#bbdefb", "#90caf9", "#64b5f6", "#42a5f5", "#2196f3", "#1e88e5", "#1976d2", "#1565c0", "#0d47a1" }, // 6 blue
      new[] { "#e1f5fe", "#b3e5fc", "#81d4fa", "#4fc3f7", "#29b6f6", "#03a9f4", "#039be5", "#0288d1", "#0277bd", "#01579b" }, // 7 light blue
      new[] { "#e0f7fa", "#b2ebf2", "#80deea", "#4dd0e1", "#26c6da", "#00bcd4", "#00acc1", "#0097a7", "#00838f", "#006064" }, // 8 cyan
      new[] { "#e0f2f1", "#b2dfdb", "#80cbc4", "#4db6ac", "#26a69a", "#009688", "#00897b", "#00796b", "#00695c", "#004d40" }, // 9 teal
      new[] { "#e8f5e9", "#c8e6c9", "#a5d6a7", "#81c784", "#66bb6a", "#4caf50", "#43a047", "#388e3c", "#2e7d32", "#1b5e20" }, // 10 green
      new[] { "#f1f8e9", "#dcedc8", "#c5e1a5", "#aed581", "#9ccc65", "#8bc34a", "#7cb342", "#689f38", "#558b2f", "#33691e" }, // 11 light green
      new[] { "#f9fbe7", "#f0f4c3", "#e6ee9c", "#dce775", "#d4e157", "#cddc39", "#c0ca33", "#afb42b", "#9e9d24", "#827717" }, // 12 lime
      new[] { "#fffde7", "#fff9c4", "#fff59d", "#fff176", "#ffee58", "#ffeb3b", "#fdd835", "#fbc02d", "#f9a825", "#f57f17" }, // 13 yellow
      new[] { "#fff8e1", "#ffecb3", "#ffe082", "#ffd54f", "#ffca28", "#ffc107", "#ffb300", "#ffa000", "#ff8f00", "#ff6f00" }, // 14 amber
      new[] { "#fff3e0", "#ffe0b2", "#ffcc80", "#ffb74d", "#ffa726", "#ff9800", "#fb8c00", "#f57c00", "#ef6c00", "#e65100" }, // 15 orange
      new[] { "#fbe9e7", "#ffccbc", "#ffab91", "#ff8a65", "#ff7043", "#ff5722", "#f4511e", "#e64a19", "#d84315", "#bf360c" }, // 16 deep orange
      new[] { "#efebe9", "#d7ccc8", "#bcaaa4", "#a1887f", "#8d6e63", "#795548", "#6d4c41", "#5d4037", "#4e342e", "#3e2723" }, // 17 brown
      new[] { "#fafafa", "#f5f5f5", "#eeeeee", "#e0e0e0", "#bdbdbd", "#9e9e9e", "#757575", "#616161", "#424242", "#212121" }, // 18 gray
      new[] { "#eceff1", "#cfd8dc", "#b0bec5", "#90a4ae", "#78909c", "#607d8b", "#546e7a", "#455a64", "#37474f", "#263238" }, // 19 blue gray
    };

    // white: white to near whites; black: dark grays to black
    private static readonly string[] WHITES = { "#ffffff", "#fdfdfd", "#fbfbfb", "#f9f9f9", "#f7f7f7", "#f5f5f5", "#f2f2f2", "#efefef", "#ececec", "#e8e8e8", "#e4e4e4" };
    private static readonly string[] BLACKS = { "#5a5a5a", "#505050", "#464646", "#3c3c3c", "#323232", "#282828", "#1e1e1e", "#161616", "#101010", "#080808", "#000000" };

    /// <summary>
    /// Fills ct (no file access: runs before the installation) and sets the named colours of
    /// the default theme.
    /// </summary>
    public static void Init()
    {
      string x = TAG + "/Init";
      Tclog.D(x, "v");
      for (int y = 0; y < Y_NUM; y++)
      {
        ct[X_WHITE, y] = WHITES[y];
        ct[X_BLACK, y] = BLACKS[y];
      }
      for (int i = 0; i < HUES.Length; i++)
      {
        for (int y = 0; y < Y_NUM - 1; y++)
        {
          ct[i + 1, y] = HUES[i][y];
        }
        ct[i + 1, Y_NUM - 1] = Darken(HUES[i][Y_NUM - 2]);
      }
      SetTheme(new Theme());
      Tclog.D(x, "-");
    }

    /// <summary>
    /// Sets the named colours from the theme; null gives the default theme. Out-of-range
    /// indices (corrupt data) are clamped. The caller reparses the templates.
    /// </summary>
    public static void SetTheme(Theme? theme)
    {
      string x = TAG + "/SetTheme";
      if (theme == null)
      {
        Tclog.E(x, "no theme -> default");
        theme = new Theme();
      }
      Tclog.D(x, "tid=" + theme.GetTid() + " light=" + theme.IsThemeLight());
      bgc = Get(theme.GetTbcolor(), theme.GetTblight());
      tc1 = Get(theme.GetTtcolor1(), theme.GetTtlight1());
      tc2 = Get(theme.GetTtcolor2(), theme.GetTtlight2());
      fc1 = Get(theme.GetTfcolor1(), theme.GetTflight1());
      fc2 = Get(theme.GetTfcolor2(), theme.GetTflight2());
      ac = Get(theme.GetTacolor(), theme.GetTalight());
      accenttc1 = ac;
      menutc = tc2;
      vrow0 = bgc;
      vrow1 = fc1;
      grlistvrow1 = fc2;
    }

    /// <summary>
    /// Value of the named colour, "" for an unknown name.
    /// </summary>
    public static string GetFieldValue(string name)
    {
      FieldInfo? field = typeof(Colr).GetField(name, BindingFlags.Public | BindingFlags.Static);
      if (field == null || field.FieldType != typeof(string))
      {
        Tclog.E(TAG + "/GetFieldValue", "unknown " + name);
        return "";
      }
      return (string)field.GetValue(null)!;
    }

    private static string Get(int x, int y)
    {
      return ct[Math.Clamp(x, 0, X_NUM - 1), Math.Clamp(y, 0, Y_NUM - 1)];
    }

    // two thirds of each RGB component
    private static string Darken(string colr)
    {
      int rgb = Convert.ToInt32(colr.Substring(1), 16);
      int r = (rgb >> 16 & 0xff) * 2 / 3;
      int g = (rgb >> 8 & 0xff) * 2 / 3;
      int b = (rgb & 0xff) * 2 / 3;
      return "#" + r.ToString("x2") + g.ToString("x2") + b.ToString("x2");
    }
  }
}
