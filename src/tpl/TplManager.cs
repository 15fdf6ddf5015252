using System;
using System.Collections.Generic;
using System.IO;
using draterel.activity;
using draterel.data;
using draterel.http;
using draterel.util;

namespace draterel.tpl
{
 /*
 Usage is to reparse on save
 Also reparse done at startup
 This takes 23K so should be faster and more resilient to spurious coding errors to scan it with full costs of development and support
 
 Be careful with static references, citing later tpl files that have not been defined yet
 
 syntax of { ${st.footer} }
 
 note that ${ ... } c syntax will be ignored because it is without the matching $... }
 */
 public class TplManager
 {
  private static readonly string TAG = "TplManager";
  private readonly string tpldir;
  private readonly Dictionary<string, TplScanner> tplScanners;
  public int includeVersion;

  public TplManager(string tpldir)
  {
   string mytag = TAG + "/TplManager";
   Tclog.D(mytag, "v");
   this.tpldir = tpldir;
   Tclog.D(mytag, "tpldir=" + tpldir);
   tplScanners = new Dictionary<string, TplScanner>();
   // Starts at -1 so that the Reparse in this constructor makes it 0. Each later reparse adds 1,
   // and the value is shown through st.ver.
   this.includeVersion = -1; // forced to zero at first call
   Reparse();
   Tclog.D(mytag, "-");
  }

  public void Reparse()
  {
   string mytag = TAG + "/Reparse";
   this.includeVersion++;
   Tclog.D(mytag, "v");
   // Every template is reloaded, and static refs are resolved file by file, before any include is
   // expanded, so every include target is present.
   tplScanners.Clear();
   var filePaths = Directory.GetFiles(tpldir);
   foreach (string filePath in filePaths)
   {
    Add(Path.GetFileName(filePath));
   }

   // An include first expands its target's own includes and then copies its text, so the
   // dictionary order does not matter.
   foreach (KeyValuePair<string, TplScanner> pair in tplScanners)
   {
    pair.Value.ProcessIncludeRefs();
   }

   Tclog.D(mytag, "-");
  }

  // for a resource //--- RESOURCE REF
  public string GetResourceTemplateResp(HttpReq httpReq)
  {
   Tclog.D(TAG + "/GetResourceTemplateResp", "v");
   var tplResourceHandler = new TplResourceHandler();
   // Keyed by the bare file name; an unknown name gives "".
   TplScanner tplScanner = tplScanners.GetValueOrDefault(httpReq.GetFileName());
   if (tplScanner != null)
   {
    return tplScanner.GetTemplateString(tplResourceHandler);
   }

   return "";
  }

  // RESOURCE
  public string GetTemplateResp(string tplname, ITplCall tplCall)
  {
   string mytag = TAG + "/GetTemplateResp";
   // Item templates are logged at trace level, other templates at debug level.
   if (tplname.Contains("-item"))
   {
    Tclog.T(mytag, "tplname=" + tplname);
   }
   else
   {
    Tclog.D(mytag, "tplname=" + tplname);
   }

   TplScanner tplScanner = tplScanners.GetValueOrDefault(tplname);
   if (tplScanner != null)
   {
    return tplScanner.GetTemplateString(tplCall);
   }

   return "";
  }

  private void Add(string tplname)
  {
   string mytag = TAG + "/Add";
   // This file is never loaded, so any request or include for it gets "".
   if (tplname.Equals("acvoucher.html"))
   {
    return;
   }

   char[] tplchars = File.ReadAllText(tpldir + Tcp.DS + tplname).ToCharArray();
   var tplScanner = new TplScanner(this, tplname, tplchars);
   tplScanners[tplname] = tplScanner;
   Tclog.D(mytag, "added " + tplname);

   // The activity id is the part of the file name before the first dot, e.g. "ledger.html" gives
   // "ledger".
   IActivityob activityob = ActivityManager.GetActivity(tplname.Split('.')[0]); // handle .html tplname
   var tplStaticRefHandler = new TplStaticRefHandler(this, activityob);
   tplScanner.ProcessStaticRefs(tplStaticRefHandler);
  }

  public TplScanner GetTplScanner(string name)
  {
   if (!tplScanners.TryGetValue(name, out var tplScanner))
   {
    return null;
   }

   return tplScanner;
  }
 }
}
