/*
 * Keeps the list of backup zips found in the local folder and in an optional cloud folder, and
 * runs backup, emergency backup and restore. Populate rebuilds the list from scratch: it scans
 * each folder, removes local zips beyond the configured count and size limits, and appends one
 * total row per type. Del and Backup call Populate again so the list follows the folders. Backups
 * are zipped by Tcfile.Zipdb under an id from Tcdate.GetBkid. EmergencyBackup writes a new zip to
 * the emergency folder and deletes the one it found before. CheckForNewerCloudbk compares the
 * first cloud entry's file time with the times of the local database and settings.
 */
using System;
using System.IO;


using draterel.util;
using draterel.activity;


namespace draterel.data {
public class BackstoreSet : BaseDataobSet, IDataobSet {
  private const string TAG="BackstoreSet";

  public static readonly byte DT=59;

  // restore types
  public static readonly int RESTORE_LOCAL=1;
  public static readonly int RESTORE_CLOUD=2;
  public static readonly int RESTORE_EMERGENCY=3;

  ////////////////////////////////////////////////////////////////
  // constructors
  ////////////////////////////////////////////////////////////////

  public BackstoreSet() : base(BaseDataob.DOTYPE_BACKSTORE,null) { SetReverseOrder(true); }

  public BackstoreSet GetCopy() {
    return (BackstoreSet)GetCopy(null,this,new BackstoreSet());
  }

  ////////////////////////////////////////////////////////////////
  // specific methods
  ////////////////////////////////////////////////////////////////

  // override deletes also file
  public override IDataob Del(string key) {
    string x=TAG+"/Del";

    Tclog.D(x,"key="+key);

    // The file is deleted, and the list rebuilt, only when the key was present; Populate
    // recomputes the total rows, which still include the removed size.
    IDataob dataob=base.Del(key);

    if(dataob!=null) {
      Tclog.D(x,"dataob found");
      // delete also file
      Tcfile.Del((((Backstore)dataob).GetFilePath()));
      Populate();
    } else {
       Tclog.D(x,"dataob null");
    }

    return dataob;
  }


  public string GetNextBid() {
    return Tcdate.GetBkid();
  }
  
  public void Insert(Backstore backstore) {
    Tclog.D(TAG+"/insert","x");

    // Sorts after each insert so the list order stays valid for GetLastLocal and GetFirstCloud.
    PutActivityNoError(backstore);
    Sort();

  }

  public void Populate() {
    Tclog.D(TAG+"/populate","x");
    string x=TAG+"/populate";

    // make new
    Clear();


    // from local
    PopulatePath(Backstore.BTYPE_LOCAL);

    // from cloud
    if(Tcstr.IsNotEmpty(CompanySet.GetInstance().GetSettings().GetSbcloudbkpath())) {
      // The cloud folder is scanned only when a cloud path is configured, so a set without one has
      // no cloud rows or cloud total.
      PopulatePath(Backstore.BTYPE_CLOUD);
    }

    Tclog.D(x,"-");
  }


  private void PopulatePath(int type){
    string x=TAG+"/PopulatePath";
    Tclog.D(x,"v type="+type);

    Settings settings=CompanySet.GetInstance().GetSettings();

    string bkDirPath= type==Backstore.BTYPE_LOCAL ? AppConfig.bkDirStr : settings.GetSbcloudbkpath();
    Tclog.D(x,"path="+bkDirPath);

    // return if no dir path
    if(!Directory.Exists(bkDirPath)) {
      // A missing folder adds no entries and no total row for that type.
      Tclog.E(x,"cannot find "+bkDirPath);
      return;
    }

    // read zip file paths to array
    string[] files=Directory.GetFiles(bkDirPath);

    // put to list including file size
    // traverse from begin to end
    long total=0;
    foreach(string path in files) {
      // Every file in the folder is listed and counted, not only zips; the id is the file name
      // with each ".zip" removed.
      string bid=Path.GetFileName(path).Replace(".zip","");
      FileInfo fi=new FileInfo(path);
      long fs=fi.Length;
      total+=fs;
      PutPop(new Backstore(type,bid,fs));
    }
    // Sorting comes before cleanup because GetLastLocal picks its victim by list position.
    Sort();

    // autocleanup limits
    if(type==Backstore.BTYPE_LOCAL) {

      // A limit of 0 or less turns that check off.
      int bkmaxnum=settings.GetSblocnummax();
      // convert to bytes
      long bkmaxsize=(long)settings.GetSblocsizemax()*1000*1000;
      Tclog.D(x,"bkmaxnum="+bkmaxnum+" bkmaxsize="+bkmaxsize);
      // Both limits are checked on each pass. For example, a count limit of 3 with 5 local zips
      // removes two entries; the size check uses the running total, which shrinks with each
      // removal.
      while((bkmaxnum>0 && GetSize()>bkmaxnum) || (bkmaxsize>0 && total>bkmaxsize)) {
        // remove last local bs
        Backstore bs=GetLastLocal();
        // Stops when no local entry is left, so the loop cannot run forever on a size limit it
        // cannot reach.
        if(bs==null) { break; }

        // Calls base.Del, not the override, so removing an entry does not start Populate again
        // from inside Populate; the file is deleted separately.
        base.Del(bs.GetMapKey());
        Tcfile.Del(bs.GetFilePath());

        total-=bs.GetBsize();
        Tclog.D(x,"total="+ total+" size="+GetSize());
      }
    }

    // add total
    PutPop(new Backstore(type,"-"+type,total));
    Tclog.D(x,"- size="+GetSize()+" total="+total);
  } // populatePath

    // debug
  public void LogAll() {
    string x=TAG+"/LogAll";
    foreach(Backstore bs in GetList()) {
      Tclog.D(x,"type="+bs.GetBtype()+" bid="+bs.GetBid()+" size="+bs.GetBsize());
    }
  }

  /// <summary>
  /// Returns the last entry before the first cloud one, or null if the list is empty or starts with
  /// a cloud entry. During local cleanup only local rows exist, because Populate clears the set and
  /// scans the local folder first.
  /// </summary>
  private Backstore GetLastLocal() {
    Tclog.D(TAG+"/GetLastLocal","v");

    Backstore retBs=null;
    // traverse from begin
    foreach(Backstore bs in GetList()) {
      if(bs.IsCloud()) { break; }
      retBs=bs;
    }
    return retBs;
  }


  /// <summary>
  /// Skips total rows, so it returns the first real cloud backup in list order, or null.
  /// </summary>
  private Backstore GetFirstCloud() {
    Tclog.D(TAG+"/GetFirstCloud","v");

    Backstore retBs=null;
    // traverse from begin
    foreach(Backstore bs in GetList()) {
      if(!bs.IsLocal() && !bs.IsTotal()) {
        retBs=bs;
        break;
      }
    }
    return retBs;
  }

  // do backup functions
  public string BackupLocal(IErrorHandler errorHandler) {
    string x=TAG+"/backupLocal";
    Tclog.D(x,"x");

    // Backup returns the new id, or null on failure; only failure reaches the error handler.
    string path=Backup(AppConfig.bkDirStr);


    if(path==null){
      errorHandler.AddError(new string[] {"#backup","#failed"});
    }else{
      Tclog.D(x,"ok");
    }

    return path;
  }

  public string BackupCloud(IErrorHandler errorHandler) {
    string x=TAG+"/BackupCloud";
    Tclog.D(x,"v");

    Settings settings=CompanySet.GetInstance().GetSettings();
    String bkpath=settings.GetSbcloudbkpath();

    // Cloud backup is skipped without any message when no path is set or the period setting is 0.
    if(Tcstr.IsEmpty(bkpath) || settings.GetSbcloudperiod()==0) {
      return null;
    }

    if(!Directory.Exists(bkpath)) {
      errorHandler.AddInfo(new string[] {"#settings","#cloud","#backup","#path","#notfound",": ",bkpath});
      return null;
    }

    string path=Backup(bkpath);
    if(path==null){
      errorHandler.AddError(new string[] {"#backup","#failed"});
    }else{
      Tclog.D(x,"ok");
      // The last cloud time is stored only after a successful zip.
      settings.SetSbcloudlast(DateTime.Now);
      settings.Save();
    }

    return path;
  }



  private string Backup(string path) {
    string x=TAG+"/Backup";
    Tclog.D(x,"v path="+path);

    string bid=GetNextBid();
    if(Tcfile.Zipdb(bid,path)) {
      Settings settings=CompanySet.GetInstance().GetSettings();
      // Only a backup into the local folder counts as the last local one.
      if(path.Equals(AppConfig.bkDirStr)) settings.SetSbloclast(Tcdate.GetDateNow());
      settings.Save();
      // update all
      Populate();
      Tclog.D(x,"- ok bid="+bid);
      return bid;
    }else{
      Tclog.D(x,"- failed");
      return null;
    }
  }





  public void EmergencyBackup(bool datecheck) {
    string x=TAG+"/emergencyBackup";
    Tclog.D(x,"x");

    // Starts true, so the backup always runs when datecheck is off or no emergency zip exists.
    bool doBackup=true;

    string path=GetEmergencyPath();
    if(datecheck && path!=null) {
      FileInfo fi=new FileInfo(path);
      DateTime lastModified=fi.LastWriteTime;

      Tclog.D(x,"found "+path+Tcdate.GetDateStr(lastModified));
      // An existing zip one or more days old is replaced; a newer one is kept and no zip is
      // written.
      if(Tcdate.GetDifferenceInDays(Tcdate.GetDateNow(),lastModified)>=1) {
        Tclog.D(x,"making new embackup");
        doBackup=true;
      }else{
        Tclog.D(x,"no need for embackup");
        doBackup=false;
      }
     } // datecheck and found ebk zip

    if(doBackup) {
      if(Tcfile.Zipdb(GetNextBid(),AppConfig.ebkDirStr)) {
        Tclog.D(x,"- ok");
        // The old zip is deleted only after the new one succeeds, so a failed run keeps the
        // previous emergency backup.
        if(path!=null) { Tcfile.Del(path); }
      }else{
        Tclog.D(x,"- failed");
      }
    }
    Tclog.D(x,"-");
  }

  public string GetEmergencyPath() {
    string x=TAG+"/getEmergencyPath";
    Tclog.D(x,"x");

    string path=null;
    foreach(string zpath in Directory.GetFiles(AppConfig.ebkDirStr)) {
      // Returns the first zip in the folder listing, so only one emergency zip is ever picked up.
      if(zpath.EndsWith(".zip")) { path=zpath; break; } // just ignore other files
    }

    Tclog.D(x,"- ret="+(path??"null"));
    return path;
  }

  public string GetEmergencyBid() {
    Tclog.D(TAG+"/getEmergencyBid","x");
    string x=TAG+"/getEmergencyBid";
    string bid=null;

    string path=GetEmergencyPath();
    if(path!=null) {
      bid=Path.GetFileName(path).Replace(".zip","");
    }

    Tclog.D(x,"- ret="+(bid??"null"));
    return bid;
  }

  public string Restore(IActivityob activity,int type,string bidpath,bool emg) {
    string x=TAG+"/restore";
    Tclog.D(x,"x type="+type+" bidpath="+bidpath+" emg="+emg);

    string retId=null;

    if(bidpath!=null) {

      Tclog.D(x,"bidpath="+bidpath);
      // The type argument is only logged; on success the company data is loaded again, so the
      // in-memory data matches the restored files.
      if(Tcfile.Unzipdb(bidpath,emg)) {
        retId=bidpath;
        CompanySet.GetInstance().RePopulate();
      }

    } else {
      Tclog.E(x,"bidpath is null");
    }

    // A failure, including a null bidpath, is reported only when an activity is given.
    if(retId==null && activity!=null) {
      activity.AddError(new string[] {"#restore","#failed"});
    }

    Tclog.D(x,"-");

    return retId;
  } // restore


  public string CheckForNewerCloudbk() {
    string x=TAG+"/CheckForNewerCloudbk";
    Tclog.D(x,"v");

    Settings settings=CompanySet.GetInstance().GetSettings();
    if(Tcstr.IsEmpty(settings.GetSbcloudbkpath())) { return null; }

    Backstore bs=GetFirstCloud();
    if(bs==null) {
      return null;
    }

    /////////////////////////////////////////////////
    // take settings check to both timestamps
    // because they can be setted
    /////////////////////////////////////////////////

    DateTime dbtime=Directory.GetLastWriteTime(AppConfig.dbDirStr);
    DateTime settingsTime=File.GetLastWriteTime(settings.GetSettingFileName());
    Tclog.D(x,"dbtime="+dbtime+" settingsTime="+settingsTime);
    // The later of the database folder time and the settings file time is taken as local time,
    // because either one can change on its own.
    if(settingsTime>dbtime) { dbtime=settingsTime; }

    Tclog.D(x,"bs.path="+bs.GetFilePath());
    DateTime cloudtime=File.GetLastWriteTime(bs.GetFilePath());

    TimeSpan timeSpan=cloudtime-dbtime;
    Tclog.D(x,"dbtime="+dbtime+" cloudtime="+cloudtime+" timeSpan.sec="+timeSpan.TotalSeconds);
    string path=null;
    // Counts as newer only if the cloud file is more than 60 seconds later. For example, cloud
    // 10:02:00 against local 10:00:30 is 90 seconds and returns the path; a 30-second gap returns
    // null.
    if(timeSpan.TotalSeconds>60) {
      path=bs.GetFilePath();
      Tclog.D(x,"found newer bk="+path);
    }else{
      Tclog.D(x,"no newer bk found");
    }

    return path;
  } // checkForNewerCloudbk

  /// <summary>
  /// Entries have no sequence numbers or derived fields, so both hooks do nothing.
  /// </summary>
  public override void Renumber() { }

  public override void  SetDerivedFields() { }
}
}
