/*
 * Resolves st. references in a template once, when the template is loaded. TplManager.Add builds
 * one handler per template, using the activity named by the file's base name.
 * TplScanner.ProcessStaticRefs then passes each st. name here, and the returned text replaces that
 * reference. The st.lbl. and st.fld. cases return a new ${lbl-N} or ${fld-N} reference, and the
 * rescan keeps it for the live call in GetTemplateString.
 */
using draterel.activity;
using draterel.util;

namespace draterel.tpl
{
 public class TplStaticRefHandler : ITplCall
 {
  private static readonly string TAG = "TplStaticRefHandler";
  private readonly TplManager tplManager;
  private readonly IActivityob activityob;

  public TplStaticRefHandler(TplManager tplManager, IActivityob activityob)
  {
   string mytag = TAG + "/TplStaticRefHandler";
   this.tplManager = tplManager;
   this.activityob = activityob;
   // activityob may be null; only this logging checks for it, so the st.lbl. and st.fld. cases
   // need a template with a matching activity.
   if (activityob != null)
   {
    Tclog.T(mytag, "for " + activityob.GetId());
   }
  }

  // match the passed string to the cases in the if statement
  public string TplCall(string param)
  {
   Tclog.T(TAG + "/TplCall", "param=" + param);
   if (param.Equals("st.metalines"))
   {
    return "<meta charset=\"UTF-8\">" + Tcp.NL +
           "    <meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">" + Tcp.NL +
           "    <meta name=\"description\" content=\"Calrivel accounting application\">" + Tcp.NL +
           "    <meta name=\"format-detection\" content=\"telephone=no\">";
   }
   else if (param.StartsWith("st.lbl."))
   {
    // For example, "st.lbl.amount" gives "amount"; if its view field number is 3, the result is
    // "${lbl-3}".
    return "${lbl-" + activityob.GetViewFieldNo(param.Substring(7)) + "}";
   }
   else if (param.StartsWith("st.fld."))
   {
    return "${fld-" + activityob.GetViewFieldNo(param.Substring(7)) + "}";
   }
   else if (param.Equals("st.footer"))
   {
    return "<p>This is footer</p>";
   }
   else if (param.StartsWith("st.colr."))
   {
    return Colr.GetFieldValue(param.Substring(8));
   }
   else if (param.StartsWith("st.utf."))
   {
    return Utfchars.GetFieldValue(param.Substring(7));
   }
   else if (param.StartsWith("st.txt."))
   {
    return S.Get(param.Substring(7));
   }
   else if (param.StartsWith("st.ver"))
   {
    // Any name starting with st.ver matches; includeVersion rises on each Reparse, so this text
    // changes after a reparse.
    return "-" + ActivityManager.GetSt() + "-" + tplManager.includeVersion;
   }
   else if (param.StartsWith("st.tt."))
   {
    return Tooltip.GetTooltip(param.Substring(6));
   }

   // An unmatched st. name leaves the literal "not ready" in the template.
   return "not ready";
  }
 }
}
