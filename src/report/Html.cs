/*
 * Builds the HTML fragments that the report classes join into a printable page: a head whose CSS
 * depends on the report type, table rows and cells, title rows and closing tags. Cell helpers take
 * short tokens such as "al", "nw", "bold" or "pl-N" and turn them into HTML attributes or inline
 * style. StartReport sets a static prefix cell that Tdm and Thm put before every money cell and
 * money header for balance sheet and income statement reports. EndReport clears it, so these two
 * calls bracket each report's row building. Every method returns a string and writes nothing
 * itself.
 */
using System;
using System.Text;

using draterel.data;
using draterel.util;

namespace draterel.report;

/**
 * Class that collects functions for HTML creation in report.
 */
public class Html
{
    private static readonly String TAG = "Html";

    /// <summary>
    /// Opens the style element and leaves it open. GetCss always appends cssStr1 or cssStr2, which
    /// closes it, and replaces {$font} with the report font size. The trtopb class gives Trtopb
    /// rows their top border.
    /// </summary>
    private static readonly String cssStrCommon = "<!-- CSS -->\n" +
                                                  "<style type=\"text/css\">\n" +
                                                  "   .nowrap {white-space: nowrap;}" +
                                                  "    body {\n" +
                                                  "        background-color : white;\n" +
                                                  "        color : black;\n" +
                                                  "        font-family : Verdana, Arial, Helvetica;\n" +
                                                  "        font-size: {$font}px;\n" +
                                                  "        margin: 10px;\n" +
                                                  "    }\n" +
                                                  "    h1 {font-size: 100%; font-weight: bold;}\n" +
                                                  "    tr.trtopb {\n" +
                                                  "        border-top: 1px solid black;\n" +
                                                  "    }\n";

    /// <summary>
    /// Layout for every report type except balance sheet and income statement: collapsed borders
    /// and cell padding. GetCss fills {$cpt} and {$cpr} with 4 and 60 pixels for a trial balance,
    /// and with 3 and 30 otherwise.
    /// </summary>
    private static readonly String cssStr1 = "    table {\n" +
                                             "        border-collapse: collapse; \n" +
                                             "        font-size: {$font}px;\n" +
                                             "    }\n" +
                                             "    table th, td { \n" +
                                             "        font-weight: normal;\n" +
                                             "        padding-top:{$cpt}px; \n" +
                                             "        padding-bottom:{$cpt}px; \n" +
                                             "        padding-right:{$cpr}px; \n" +
                                             "        padding-left:2px; \n" +
                                             "    }\n" +
                                             "</style>\n";

    /// <summary>
    /// Layout for balance sheet and income statement: separate borders with 2px vertical spacing
    /// between rows. Font size is the only placeholder.
    /// </summary>
    private static readonly String cssStr2 = "    table {\n" +
                                             "        border-collapse: separate; \n" +
                                             "        border-spacing: 0px 2px; \n" +
                                             "        font-size: {$font}px;\n" +
                                             "    }\n" +
                                             "    table th, td { \n" +
                                             "        font-weight: normal;\n" +
                                             "    }\n" +
                                             "</style>\n";

    public static readonly String SPACE = "&nbsp;";

    /// <summary>
    /// Extra cell written before each Tdm and Thm cell while it is non-null. It is static, so every
    /// report built between StartReport and EndReport shares it.
    /// </summary>
    private static String tdmpadding = null;

    private const String stitalic = "font-style: italic;" +
                                    "font-size: 80%;";

    private const String sttopb = "border-top: 1px solid black;";

    /// <summary>
    /// For balance sheet and income statement the prefix adds an empty 3em column before each
    /// amount. Any other type clears it, so an earlier report's setting does not carry over.
    /// </summary>
    public static void StartReport(Rparam rparam)
    {
        Tclog.D(TAG + "/StartReport", rparam.GetFilename());
        if (rparam.IsBsheet() || rparam.IsIncomest())
        {
            SetTdmPadding("<td style='padding-left:3em;'></td>");
        }
        else
        {
            SetTdmPadding(null);
        }
    }

    public static void EndReport(Rparam rparam)
    {
        SetTdmPadding(null);
    }

    /// <summary>
    /// When openPrintDialog is true, the body gets an onload handler that opens the browser print
    /// dialog.
    /// </summary>
    public static String Head(Rparam rparam, Boolean openPrintDialog)
    {
        string css = GetCss(rparam);
        string script = openPrintDialog ? " onload=\"window.print()\"" : "";
        return "<html><head>\n"
               + css
               + "</head><body" + script + ">\n";
    }

    /// <summary>
    /// Example: a trial balance with font 12 gets "font-size: 12px", "padding-top:4px" and
    /// "padding-right:60px". Any other non-balance-sheet, non-income-statement report with the same
    /// font gets 3px and 30px.
    /// </summary>
    public static String GetCss(Rparam rparam)
    {
        Tclog.D("Html/GetCss", "v");

        if (rparam.IsBsheet() || rparam.IsIncomest())
        {
            string str1 = cssStrCommon + cssStr2;
            return str1.Replace("{$font}", Tcint.GetStr(rparam.GetRfont()));
        }

        string str2 = cssStrCommon + cssStr1;
        int cpt = rparam.IsTbalance() ? 4 : 3;
        int cpr = rparam.IsTbalance() ? 60 : 30;
        return str2
            .Replace("{$font}", Tcint.GetStr(rparam.GetRfont()))
            .Replace("{$cpt}", Tcint.GetStr(cpt))
            .Replace("{$cpr}", Tcint.GetStr(cpr));
    }

    /// <summary>
    /// Closes the table that is still open, together with the body and the document.
    /// </summary>
    public static String End()
    {
        return EndTable() + "</body></html>";
    }

    public static void SetTdmPadding(String value)
    {
        tdmpadding = value;
    }

    public static String Tr(params String[] tds)
    {
        StringBuilder b = new StringBuilder();
        b.Append("<tr>");
        foreach (var td in tds)
        {
            b.Append(td);
        }

        b.Append("</tr>");
        return b.ToString();
    }

    /// <summary>
    /// Same as Tr, but the row carries the trtopb class from the common CSS, which draws a black
    /// top border above it.
    /// </summary>
    public static String Trtopb(params String[] tds)
    {
        StringBuilder b = new StringBuilder();
        b.Append("<tr class='trtopb'>");
        foreach (var td in tds)
        {
            b.Append(td);
        }

        b.Append("</tr>");
        return b.ToString();
    }

    public static String Td(String value)
    {
        return Td(value, (String[])null);
    }

    /// <summary>
    /// Works in two passes over the tokens. The first pass writes class and align for "nw" and
    /// "al", and sets hasStyle for any other token except exactly "pl-1". Only when hasStyle is set
    /// does the second pass open a style attribute and add "bold", "topb", "italic" and "pl-N" (N
    /// em of left padding); other tokens add nothing. Example: ("x", "al", "pl-2") gives &lt;td
    /// align='left' style='padding-left:2em;'&gt;x&lt;/td&gt;, while ("x", "pl-1") gives no style.
    /// </summary>
    public static String Td(String value, params String[] attr)
    {
        StringBuilder b = new StringBuilder();
        b.Append("<td");
        if (attr != null)
        {
            Boolean hasStyle = false;
            for (int i = 0; i < attr.Length; i++)
            {
                if (attr[i].Equals("nw"))
                {
                    b.Append(" class='nowrap'");
                }
                else if (attr[i].Equals("al"))
                {
                    b.Append(" align='left'");
                }
                else if (!attr[i].Equals("pl-1"))
                {
                    hasStyle = true; // all except "nw" and "al" attributes is style
                }
            }

            if (hasStyle)
            {
                b.Append(" style='");
                for (int i = 0; i < attr.Length; i++)
                {
                    if (attr[i].Equals("bold"))
                    {
                        b.Append("font-weight: bold;");
                    }
                    else if (attr[i].Equals("topb"))
                    {
                        b.Append(sttopb);
                    }
                    else if (attr[i].Equals("italic"))
                    {
                        b.Append(stitalic);
                    }
                    else if (attr[i].StartsWith("pl-"))
                    {
                        // For "pl-1" this still adds 1em, but only when another token has already
                        // opened the style attribute.
                        int pl = Tcint.GetInt(attr[i].Substring(3));
                        b.Append("padding-left:").Append(pl).Append("em;");
                    }
                }

                b.Append("'"); // close style
            }
        }

        b.Append(">").Append(value).Append("</td>");
        return b.ToString();
    }

    /// <summary>
    /// With null attributes the cell gets only the nowrap class and right alignment, with no style
    /// attribute.
    /// </summary>
    public static String Tdm(String value)
    {
        return Tdm(value, (String[])null);
    }

    /// <summary>
    /// Money cell: always nowrap and right-aligned, preceded by the shared prefix cell when one is
    /// set. Any non-null array, even an empty one, opens a style attribute. Besides the Td style
    /// tokens it accepts "dul" for a double bottom border.
    /// </summary>
    public static String Tdm(String value, params String[] attr)
    {
        StringBuilder b = new StringBuilder();
        if (tdmpadding != null)
        {
            b.Append(tdmpadding);
        }

        b.Append("<td class='nowrap' align='right'");
        if (attr != null)
        {
            b.Append(" style='");
            for (int i = 0; i < attr.Length; i++)
            {
                if (attr[i].Equals("bold"))
                {
                    b.Append("font-weight: bold;");
                }
                else if (attr[i].Equals("dul"))
                {
                    b.Append("border-bottom: 3px double;");
                }
                else if (attr[i].Equals("topb"))
                {
                    b.Append(sttopb);
                }
                else if (attr[i].Equals("italic"))
                {
                    b.Append(stitalic);
                }
                else if (attr[i].StartsWith("pl-"))
                {
                    int padding = Tcint.GetInt(attr[i].Substring(3));
                    // The level is shifted down by two, and values of 1 or less add nothing. For
                    // example, "pl-3" gives 1em and "pl-2" gives 0em.
                    if (padding > 1)
                    {
                        int pl = padding - 2;
                        b.Append("padding-left:").Append(pl).Append("em;");
                    }
                }
            }

            b.Append("'"); // close style
        }

        b.Append(">").Append(value).Append("</td>");
        return b.ToString();
    }

    /// <summary>
    /// Only "al" and "ar" set alignment; all other tokens are ignored. A null array yields a bare
    /// header cell.
    /// </summary>
    public static String Th(String value, params String[] attr)
    {
        StringBuilder b = new StringBuilder();
        b.Append("<th");
        if (attr != null)
        {
            for (int i = 0; i < attr.Length; i++)
            {
                if (attr[i].Equals("al"))
                {
                    b.Append(" align='left'");
                }
                else if (attr[i].Equals("ar"))
                {
                    b.Append(" align='right'");
                }
            }
        }

        b.Append(">").Append(value).Append("</th>");
        return b.ToString();
    }

    /// <summary>
    /// Puts the same prefix cell as Tdm in front, so header columns line up with the money cells
    /// below them.
    /// </summary>
    public static String Thm(String value, params String[] attr)
    {
        StringBuilder b = new StringBuilder();
        if (tdmpadding != null)
        {
            b.Append(tdmpadding);
        }

        b.Append(Th(value, attr));
        return b.ToString();
    }

    public static String StartTable(String border)
    {
        return "<table border='" + border + "' style='margin-top:10px;'>";
    }

    public static String PageBreak()
    {
        return "<p style='page-break-before: always' />";
    }

    public static String EndTable()
    {
        return "</table>";
    }

    /// <summary>
    /// The company name floats left in bold. The page label and pagecounter float right only when
    /// rparam.IsRpbrks() is true.
    /// </summary>
    public static String TitleRow1(Rparam rparam, int pagecounter)
    {
        StringBuilder b = new StringBuilder();
        b.Append("<div>");
        b.Append("<div style='float: left;font-weight: bold;'>")
            .Append(rparam.GetParentCompany().GetCname()).Append("</div>");
        if (rparam.IsRpbrks())
        {
            b.Append("<div style='float: right;'>").Append(activity.S.Get("page")).Append(" ")
                .Append(Tcint.GetStr(pagecounter)).Append("</div>");
        }

        b.Append("</div>");
        return b.ToString();
    }

    /// <summary>
    /// Shows the report name, then the start and end dates when IsFromTo is true, otherwise only
    /// the end date. A divider message is appended when the company divider is non-zero. "clear:
    /// both" places this line below the floated first title row.
    /// </summary>
    public static String TitleRow2(Rparam rparam)
    {
        StringBuilder b = new StringBuilder();
        b.Append("<div style='font-weight: bold;clear: both;'>");
        b.Append(rparam.GetRname()).Append(": ");
        if (rparam.IsFromTo())
        {
            b.Append(Tcdate.GetDateStrUsr(rparam.GetRsdate()));
            b.Append(" - ").Append(Tcdate.GetDateStrUsr(rparam.GetRedate()));
        }
        else
        {
            b.Append(Tcdate.GetDateStrUsr(rparam.GetRedate()));
        }

        if (rparam.GetParentCompany().GetCdivider() != 0)
        {
            b.Append(", ").Append(activity.S.GetMessage(new String[]
            {
                activity.S.Get("fdivider"), Tcint.GetStr(rparam.GetParentCompany().GetCdivider())
            }));
        }

        b.Append("</div>");
        return b.ToString();
    }

    /// <summary>
    /// Returns SPACE in place of any value that Tcstr.IsEmpty reports as empty.
    /// </summary>
    public static String GetVors(String value)
    {
        if (!Tcstr.IsEmpty(value))
        {
            return value;
        }

        return SPACE;
    }
}
