/*
 * Builds file-system paths for the application: the source root under a base folder chosen per OS,
 * its assets folder, and the local application data folder.
 */
using System;
using System.IO;
using draterel.data;

namespace draterel.util
{
 /// <summary>
 /// path to assets
 /// </summary>
 public class Tcp
 {
  public static readonly char DS = Path.DirectorySeparatorChar;
  public static readonly string NL = Environment.NewLine;
  private const string TAG = "Tcp/";

  public static string GetSrcRoot()
  {
   string drive;
   if (Tcsystem.IsWin())
   {
    drive = Path.Combine(GetDrive(), "data", "net", "apps-core");
   }
   else
   {
    drive = Path.Combine(GetDrive(), "apps-core");
   }

   // On Linux this is the user home, then apps-core, then AppConfig.APPNAMELC.
   return drive + DS + AppConfig.APPNAMELC;
  }

  public static string GetVsAssets()
  {
   return GetSrcRoot() + DS + "assets";
  }

  public static string GetDirLocalApplicationData()
  {
   if (Tcsystem.IsWin())
   {
    return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
   }
   else if (Tcsystem.IsLinux())
   {
    // Linux has no LocalApplicationData mapping here, so a data folder under the user home is
    // used.
    return GetDirUserHome() + DS + "data";
   }

   // Any other OS gets the literal "OS?" instead of a path.
   return "OS?";
  }

  public static string GetDirUserHome()
  {
   return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
  }

  public static string GetDrive()
  {
   if (Tcsystem.IsWin())
   {
    return "C:";
   }
   else
   {
    return GetDirUserHome();
   }
  }
 }
}
