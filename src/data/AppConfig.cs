/*
 * Holds process-wide static configuration: build flags, name and version constants, and the folder
 * layout that other code reads from static fields. Init must run before any of the *DirStr fields
 * are used. It picks a base folder from the DRATERELROOT environment variable, from a special
 * setup or from local application data, then derives the root and every subfolder from it. In a
 * production Windows Store package build, Init also records a package-relative replacement that
 * GetRealPath swaps into paths. SetVersionUpdateTasks compares the stored database version with
 * SWVERSIONCODE to mark one-off upgrade tasks, and InfoToLog writes the resulting state to the
 * debug log.
 */
using System;
using System.IO;
using draterel.activity;
using draterel.util;


namespace draterel.data {
  public class AppConfig {

    private static readonly string TAG="AppConfig";

    /// <summary>
    /// Static initializers run in textual order, so IS_TESTING and DEBUGTICKER below are computed
    /// from this value once, at class load; Init forces them back to production values when this is
    /// true.
    /// </summary>
    public static bool IS_PRODUCTION=true;

    public static readonly bool PKG_WINSTORE=false;

    public static readonly string APPNAME="DrateRel";
    public static readonly string APPNAMELC=APPNAME.ToLower();

    public static readonly string TCNAME="DrateRel";
    public static readonly string TCNAMELC=TCNAME.ToLower();

    /// <summary>
    /// Index into versionUpdateTasks; that array has exactly one slot, so a new task constant also
    /// needs a larger array.
    /// </summary>
    public const int VUTASK_NEWUI_MSG=0;

    // version control
    public static bool[] versionUpdateTasks=new bool[1];

    public static bool TESTWITHDATARESETSTART=false;  // unpack testdata db catalog before start

    public static bool TESTWITHDATARESETEND=false;  // unpack testdata db catalog after testing operations

    public static bool IS_OSOFT=false;


    /// <summary>
    /// Used twice: Init builds the package replacement path from it, and GetRealPath leaves any
    /// path that already contains it unchanged.
    /// </summary>
    private static string PFN=
      "13034"+TCNAME+"."+APPNAME+"_batxwq295ye54";

    public const int FL_COMPANY=3;
    public const int FL_VOUCHER=99;

    public static bool IS_FULLLICENSE=true;

    // testbuild settings
    public static bool IS_TESTING=!IS_PRODUCTION;
    /// <summary>
    /// Copies IS_TESTING at class load and does not follow later changes to it.
    /// </summary>
    public static bool IS_TESTING_VS=IS_TESTING;
    public static bool IS_TESTING_SETUP=false;
    public static bool IS_TESTING_SCREENSHOTS=false;

    // testing debug ticker
    public static int DEBUGTICKER=IS_PRODUCTION ? 10 : 5;


    // testing cloud bk
    public static string CLOUDBKPATH=IS_PRODUCTION ? "" :
      "G:" + Tcp.DS + "My Drive" + Tcp.DS + "tcbk";

	// automated report/bug report messages to trap
	public static string EMAIL_TO_BUGREPORT="bugreport@product.example";

    // web urls
    public static readonly string TCWEBURL=Environment.GetEnvironmentVariable("DRATERELWEBURL") ?? "https://product.example";

    // database
    public static readonly string SWVERSIONNAME="v1.4.0";

    public static readonly int SWVERSIONCODE=8;

    public static readonly bool IS_CORE=true;

    public static bool firstTime=false;

    public static readonly string SRCROOT=Tcp.GetSrcRoot();
    public static readonly string VS_ASSETS=Tcp.GetVsAssets();


    /// <summary>
    /// Equals rootDirStr unless Init takes the Store package branch; it is only read for logging.
    /// </summary>
    private static string realRootDirStr;
    /// <summary>
    /// Stays empty unless the production Store package branch runs; GetRealPath inserts it in place
    /// of the app folder name.
    /// </summary>
    private static string realRootReplStr;

    public static string rootDirStr;
    public static string dbDirStr;
    public static string bkDirStr;
    public static string ebkDirStr;
    public static string repDirStr;
    public static string debDirStr;
    public static string hlpDirStr;
    public static string tplDirStr;
    public static string imgDirStr;
    public static string astDirStr;
    public static string iniDirStr;


    /// <summary>
    /// The base folder is chosen in a set order, and each later step can override an earlier one:
    /// environment variable, then osoft drive folder, then local application data if still empty,
    /// then the screenshot folder.
    /// </summary>
    public static void Init(){
      string x=TAG+"/Init";

      // try env
      string e=Environment.GetEnvironmentVariable("DRATERELROOT");

      // special setups
      if(IS_PRODUCTION) {
        // In production these assignments override whatever the field initializers or earlier code
        // set.
        TESTWITHDATARESETSTART=false;
        TESTWITHDATARESETEND=false;
        IS_OSOFT=false;
        IS_TESTING=false;
        IS_TESTING_VS=false;
        DEBUGTICKER=10;
        CLOUDBKPATH="";

        // automated report/bug report messages to trap
        EMAIL_TO_BUGREPORT="bugreport@product.example";

      }

      // osoft setup
      if(IS_OSOFT){
        // Replaces any value taken from the environment variable.
        e=Tcp.GetDrive()+Tcp.DS+"Data"+Tcp.DS+"osoft";
        TESTWITHDATARESETSTART=false;
        TESTWITHDATARESETEND=false;
        IS_FULLLICENSE=true;
      }

      // fall back to local application data if not given
      if(Tcstr.IsEmpty(e)) {
        // Reached only when neither the environment variable nor the osoft setup supplied a
        // folder.
        e=Tcp.GetDirLocalApplicationData();
      }

      // testing screenshots
      if(IS_TESTING_SCREENSHOTS) {
        // Overrides every earlier choice, including the environment variable.
        e=Tcp.GetDrive()+Tcp.DS+"users"+Tcp.DS+"devuser"+Tcp.DS+"appdata"+Tcp.DS+"local";
      }

      // For example, a base of "X\Local" gives a root of "X\Local\draterel".
      rootDirStr=e + Tcp.DS + APPNAMELC;
      // real root defaults to root
      realRootReplStr="";
      realRootDirStr=rootDirStr;

      if(IS_PRODUCTION) {

        if(Tcsystem.IsWin() && (PKG_WINSTORE)) {
          
          // The replacement string ends with the app folder name, so GetRealPath can swap it in
          // for "\draterel" inside any path.
          realRootReplStr=Path.Combine("Packages", PFN, @"LocalCache\Local")+Tcp.DS+APPNAMELC;

          // treat real root as in pkg winstore
          realRootDirStr=e + Tcp.DS + realRootReplStr;
        }


      }else{
        // Test builds on Windows nest the root one level deeper under "apps-core", except in osoft
        // mode.
        if(Tcsystem.IsWin() && IS_TESTING && IS_CORE) {
          if(IS_OSOFT) {
            // for wp
            rootDirStr=e + Tcp.DS + APPNAMELC;
          } else {
            // from apps-core
            rootDirStr=e + Tcp.DS + "apps-core" + Tcp.DS + APPNAMELC;
          }
        }
      }

      // All subfolders are built from the final rootDirStr, so every root override must happen
      // above this line; img and init sit one level deeper.
      dbDirStr=rootDirStr + Tcp.DS + "db";
      bkDirStr=rootDirStr + Tcp.DS + "bk";
      ebkDirStr=rootDirStr + Tcp.DS + "ebk";
      repDirStr=rootDirStr + Tcp.DS + "rep";
      debDirStr=rootDirStr + Tcp.DS + "deb";
      hlpDirStr=rootDirStr + Tcp.DS + "hlp";
      tplDirStr=rootDirStr + Tcp.DS + "tpl";
      imgDirStr=rootDirStr + Tcp.DS + "hlp" + Tcp.DS + "img";
      astDirStr=rootDirStr + Tcp.DS + "ast";
      iniDirStr=rootDirStr + Tcp.DS + "ast" + Tcp.DS + "init";

      // Only the root and debug folders are created here; the other folders are not created by
      // Init.
      Tcfile.DirCheck(rootDirStr);
      Tcfile.DirCheck(debDirStr);
    }

    public static void InfoToLog(){
      string t=TAG+"/InfoToLog";

      // name/version
      Tclog.D(t,"APPNAME="+APPNAME);
      Tclog.D(t,"SWVERSIONNAME="+SWVERSIONNAME);
      Tclog.D(t,"SWVERSIONCODE="+SWVERSIONCODE.ToString());

      // bundle
      Tclog.D(t,"IS_FULLLICENSE="+IS_FULLLICENSE.ToString());
      Tclog.D(t,"IS_OS="+IS_OSOFT.ToString());

      Tclog.D(t,"TESTWITHDATARESETSTART="+TESTWITHDATARESETSTART.ToString());

      // system
      Tclog.D(t,"IS_PRODUCTION="+IS_PRODUCTION.ToString());
      Tclog.D(t,"IS_TESTING="+IS_TESTING.ToString());
        
      // database
      Tclog.D(t,"rootDirStr="+rootDirStr);
      Tclog.D(t,"realRootDirStr="+realRootDirStr);
      Tclog.D(t,"realRootReplStr="+realRootReplStr);

      // locale
      Tclog.D(t,"lang="+System.Globalization.CultureInfo.InstalledUICulture.TwoLetterISOLanguageName);
      Tclog.D(t,"lang-country="+System.Globalization.CultureInfo.CurrentCulture.Name);
      Tclog.D(t,"IsWin="+Tcsystem.IsWin().ToString());
      Tclog.D(t,"IsLinux="+Tcsystem.IsLinux().ToString());

      Tclog.D(t,"-");

    }

    // special paths used on CORE
    public static string GetRealPath(string path){
      string x=TAG+"/GetRealPath";

      // Paths are only rewritten on Windows when the Store package flag is set; in every other
      // case the input is returned unchanged.
      if(Tcsystem.IsWin() && (PKG_WINSTORE)) {
        // A path that already contains the package name has been mapped before, so rewriting it
        // again would nest the package folder twice.
        if(path.Contains(PFN,StringComparison.CurrentCultureIgnoreCase)) {
          Tclog.D(x,"PFN found -> skip path="+path);
          return path;
        }

        // Finds the first separator followed by the lowercase app name, ignoring case; later
        // occurrences are left as they are.
        int i=path.IndexOf(Tcp.DS+APPNAMELC, StringComparison.CurrentCultureIgnoreCase);
        if(i<0) {
          Tclog.E(x,"No "+APPNAMELC+" in path="+path);
          return path;
        }
        // The first "\draterel" is replaced by the package path, e.g. "C:\x\draterel\db" becomes
        // "C:\x\" + realRootReplStr + "\db"; the skipped length is the name plus its separator.
        String resPath=path.Substring(0,i) + Tcp.DS + realRootReplStr + path.Substring(i+APPNAMELC.Length+1);
        Tclog.D(x,"\n"+path+" ->\n"+resPath);
        return resPath;
      } 
      
      return path;
    }


    ////////////////////////////////////////////////////////////////
    // database version control
    ////////////////////////////////////////////////////////////////

    public static void SetVersionUpdateTasks(){
      string t=TAG+"/SetVersionUpdateTasks";

      // Marks the new-UI message when the stored database version is 5 or lower and the software
      // code is 6 or higher. For example, sdbver 5 with code 8 sets the flag, while sdbver 6
      // leaves it false; nothing here clears it again.
      if(CompanySet.GetInstance().GetSettings().GetSdbver() <= 5 && SWVERSIONCODE>=6) {
        versionUpdateTasks[VUTASK_NEWUI_MSG]=true;
      }

      Tclog.D(t,"v "+String.Join(", ",versionUpdateTasks));
    }


  } // AppConfig
} // package
