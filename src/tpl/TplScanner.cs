using System.Collections.Generic;
using System.Text;
using draterel.activity;
using draterel.util;

namespace draterel.tpl
{
 public class TplScanner
 {
  private static readonly string TAG = "TplScanner";
  private readonly string tplname;
  private string tplstring;
  private List<SubPoint> subPoints;
  private readonly TplManager tplManager;
  private bool including; // ProcessIncludeRefs is running on this template
  private bool included; // its includes are expanded, so a later call has nothing to do

  public TplScanner(TplManager tplManager, string tplname, char[] tplchars)
  {
   this.tplManager = tplManager;
   this.tplname = tplname;
   // ${ } becomes /*${ }*/ none in .css and .js files

   if (tplname.EndsWith(".css") || tplname.EndsWith(".js"))
   {
    tplstring = (new string(tplchars)).Replace("/*${", "${").Replace("}*/ none", "}");
   }
   else
   {
    // For example, "<!--${st.footer}-->" becomes "${st.footer}". Every "}-->" in the file is
    // rewritten, even outside placeholders.
    tplstring = (new string(tplchars)).Replace("<!--${", "${").Replace("}-->", "}");
   }

   tplchars = tplstring.ToCharArray();
   Scan(tplchars);
  }

  private void Scan(char[] tplchars)
  {
   string mytag = TAG + "/Scan";
   Tclog.T(mytag, "v " + tplname);
   subPoints = new List<SubPoint>();
   int prevStartIndex = 0;
   // had problem indexOf so try our own
   for (int ii = 0; ii < tplchars.Length; ii++)
    if (tplchars[ii] == '$' && ii + 1 < tplchars.Length && tplchars[ii + 1] == '{')
    {
     if (prevStartIndex < ii)
     {
      // Literal text between placeholders gets the empty name. For example, "${abc}" at index 10
      // gives ("abc", 10, 6).
      subPoints.Add(new SubPoint("", prevStartIndex, ii - prevStartIndex));
     }

     if (ii + 3 < tplchars.Length && tplchars[ii + 2] == '/' && tplchars[ii + 3] == '*')
     {
      int startIndex = ii;
      ii += 4;
      while (ii + 2 < tplchars.Length && (tplchars[ii] != '*' || tplchars[ii + 1] != '/' || tplchars[ii + 2] != '}'))
      {
       ii++;
      }

      ii = Math.Min(ii + 3, tplchars.Length);
      int endIndex = ii;
      subPoints.Add(new SubPoint("//", startIndex, endIndex - startIndex));
      prevStartIndex = endIndex; // inside comment is not kept
     }
     else
     {
      int startIndex = ii;
      ii += 2;
      var name = new StringBuilder();
      while (ii < tplchars.Length && tplchars[ii] != '}')
      {
       name.Append(tplchars[ii++]);
      }

      int endIndex = Math.Min(ii + 1, tplchars.Length);

      subPoints.Add(new SubPoint(name.ToString(), startIndex, endIndex - startIndex));
      prevStartIndex = endIndex;
     }
    }

   // Always ends with a literal run, possibly of length zero, so the list is never empty after a
   // scan.
   subPoints.Add(new SubPoint("", prevStartIndex, tplchars.Length - prevStartIndex));

   Tclog.T(mytag, tplname + " subPoints.Count=" + subPoints.Count);
  }

  /*
  Pre-coding before a page is sent
  Scan the subpoints for include references and replace them with the included template from tplManager
  Done once at startup
  */
  public void ProcessIncludeRefs()
  {
   string mytag = TAG + "/ProcessIncludeRefs";
   Tclog.T(mytag, "v");
   // In an include cycle this template's text is copied as it stands.
   if (including || included)
   {
    return;
   }
   including = true;
   var sb = new StringBuilder();
   foreach (SubPoint point in subPoints) //--- RESOURCE REF
    if (point.name.StartsWith("inc."))
    {
     Tclog.T(mytag, "found " + point.name);
     // "inc.x.js" looks up "x.js" and wraps it in script tags. A missing target is logged and
     // nothing is inserted.
     TplScanner refTplScanner = tplManager.GetTplScanner(point.name.Substring(4));
     if (refTplScanner != null)
     {
      refTplScanner.ProcessIncludeRefs();
      if (point.name.EndsWith(".js"))
      {
       sb.Append("<script>");
       sb.Append(refTplScanner.GetString());
       sb.Append("</script>");
      }
      else if (point.name.EndsWith(".css"))
      {
       sb.Append("<style>");
       sb.Append(refTplScanner.GetString());
       sb.Append("</style>");
      }
      else
      {
       sb.Append(refTplScanner.GetString());
      }
     }
     else
     {
      Tclog.E(mytag, "cannot get " + point.name);
     }
    }
    else
    {
     // Non-include placeholders and comment points are copied back verbatim for later passes.
     sb.Append(tplstring.Substring(point.startIndex, point.length));
    }

   Tclog.T(mytag, "sb=" + sb.ToString());
   tplstring = sb.ToString();
   Scan(tplstring.ToCharArray());
   including = false;
   included = true;
   Tclog.T(mytag, "-");
  }

  /*
  Pre-coding before a page is sent
  Scan the subpoints for static references and replace them with the values from tplCall
  Done once at startup
  */
  public void ProcessStaticRefs(ITplCall tplCall)
  {
   string mytag = TAG + "/processStaticRefs";
   Tclog.T(mytag, "v");
   var sb = new StringBuilder();
   foreach (SubPoint point in subPoints)
    if (point.name.StartsWith("st."))
    {
     // The replacement is rescanned below, so a returned "${fld-3}" becomes a live placeholder for
     // page time.
     sb.Append(tplCall.TplCall(point.name));
    }
    else if (point.name.Equals("//"))
    {
     // Comment points are removed from the text here.
     Tclog.T(mytag, "// found");
    }
    else
    {
     sb.Append(tplstring.Substring(point.startIndex, point.length));
    }

   Tclog.T(mytag, "sb=" + sb.ToString());
   tplstring = sb.ToString();
   // rescan tplstring
   Scan(tplstring.ToCharArray());
   Tclog.T(mytag, "-");
  }

  /*
  Called to get the live template. Calls to tplCall happen during processing
  */
  public string GetTemplateString(ITplCall tplCall)
  {
   string mytag = TAG + "/GetTemplateString";
   //--- RESOURCE REF
   Tclog.T(mytag, "count=" + subPoints.Count);
   if (tplCall == null)
   {
    Tclog.E(mytag, "tplCall is null");
    throw new System.NullReferenceException();
   }

   if (subPoints.Count == 0)
   {
    return tplstring;
   }

   var sb = new StringBuilder();
   int count = 0;
   foreach (SubPoint point in subPoints) //--- RESOURCE REF
    if (point.name.Equals(""))
    {
     sb.Append(tplstring.Substring(point.startIndex, point.length));
    }
    else if (point.name.Equals("//"))
    {
     Tclog.T(mytag, "// found");
    }
    else
    {
     // Every non-literal, non-comment point calls tplCall, once per request.
     sb.Append(tplCall.TplCall(point.name));
     count++;
    }

   if (Tclog.traceOn)
    Tclog.T(mytag, "sb=" + sb.ToString());

   if (count > 0)
    Tclog.T(mytag, "cbcount=" + count);

   Tclog.T(mytag, "-");
   return sb.ToString();
  }

  public string GetString()
  {
   return tplstring;
  }
 }
}
