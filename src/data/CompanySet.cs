/*
 * Loads the bookkeeping data from disk at startup, keeps it in static shared state, and writes it
 * back when it changes. The data covers settings, themes, phrases, companies and backups. Init
 * sets everything up in a fixed order: config and logging, the key bytes, settings, port checks,
 * themes and phrases, and field labels. It then calls Populate, which reads the company list and
 * the active company's records on a background thread and starts backups. Data files are read line
 * by line, and the first character of each line picks the record type; settings and company files
 * end with an "h " hash line that is checked on read. Problems are collected in one static message
 * string. Saves often run on new threads, and the two company-file writers are synchronized per
 * instance so only one of them writes at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using draterel.activity;
using draterel.util;

namespace draterel.data
{
    /// <summary>
    /// Keyed collection of Company objects, and also the holder of the static singletons the rest
    /// of the app reaches through GetInstance and the static getters.
    /// </summary>
    public class CompanySet : BaseDataobSet, IDataobSet, IErrorHandler
    {
        private static readonly string TAG = "CompanySet";
    	/// <summary>
    	/// Hides the base DT. InitCinfo uses it as one byte of Tcfile.aesKey, so changing it
    	/// changes that key.
    	/// </summary>
    	public new static readonly byte DT = 0x2D; //45
        /// <summary>
        /// These template paths stay null until Init builds them from AppConfig.iniDirStr.
        /// </summary>
        public static string propcompanyset=null;
        public static string propthemeset=null;
        public static string prop2019=null;
        public static string prop2020=null;
        public static string propnew=null;
        /// <summary>
        /// Shared by every instance and thread; Init replaces all five objects, so references taken
        /// before a later Init go stale.
        /// </summary>
        private static Settings settings = null;
        private static ThemeSet themeSet = null;
        private static TphraseSet tphraseSet = null;
        private static CompanySet companySet = null;
        private static BackstoreSet backstoreSet = null;
        /// <summary>
        /// Only SetActiveCompany changes this, so at most one company carries the active flag it
        /// sets; Init does not reset it.
        /// </summary>
        private static Company activeCompany = null;
        /// <summary>
        /// Null means no messages; AddError appends to it, ClearErrorMessage resets it.
        /// </summary>
        private static string errorMessages = null;
     
        public static void Init()
        {
            string mytag = TAG + "/init";
            TcApplication.form.SetStatus("Initializing...");
            // A repeated Init starts with no collected messages.
            errorMessages = null;
            AppConfig.Init();
            Tclog.Init();
            Tclog.D(mytag, "v");
            AppConfig.InfoToLog();
            Colr.Init();
            Utfchars.Init();
            Netapp.Installation();
            S.Init();
            // Fills Tcfile.aesKey and Tcfile.ivarr before any data file is read below.
            InitCinfo();
            // These paths depend on AppConfig.Init having set iniDirStr above.
            propcompanyset = AppConfig.iniDirStr + Tcp.DS + "config.companyset.xml";
            propthemeset = AppConfig.iniDirStr + Tcp.DS + "config.themeset.xml";
            prop2019 = AppConfig.iniDirStr + Tcp.DS + "config.company-000-2019.xml";
            prop2020 = AppConfig.iniDirStr + Tcp.DS + "config.company-000-2020.xml";
            propnew = AppConfig.iniDirStr + Tcp.DS + "config.company-new.xml";

            // The five singletons must exist before any Read method runs, because those methods
            // use the statics rather than "this".
            settings = new Settings();
            themeSet = new ThemeSet();
            tphraseSet = new TphraseSet();
            companySet = new CompanySet();
            backstoreSet = new BackstoreSet();
            
            // Settings are read before the version and port checks below, which both use the
            // stored values.
            companySet.ReadDataSettings();

            Tclog.D(mytag, "currlang="+settings.GetSlc()+" dbversion=" + GetInstance().GetSettings().GetSdbver());
            // A data version stored by older software triggers the version update before any other
            // data is read.
            if (settings.GetSdbver() < AppConfig.SWVERSIONCODE)
            {
                Tclog.D(mytag, "settings.GetSdbver=" + settings.GetSdbver() + " AppConfig.SWVERSIONCODE="+AppConfig.SWVERSIONCODE);
                Netapp.UpdateVersion();
            }
            // The port stored in settings replaces the current Netapp.port, and CheckHookPort may
            // then replace both from the clipboard.
            if (settings.GetSnport() != Netapp.port)
            {
                Netapp.port = settings.GetSnport();
                Tclog.D(mytag, "port changed to " + Netapp.port);
            }
            CheckHookPort(settings);

            // Themes and phrases load here on the calling thread; companies and their records load
            // later on the Populate thread.
            companySet.ReadDataThemeSet();
            companySet.ReadDataTphraseSet();
            S.Reinit();
            Tooltip.Init();
            // This also resets the report-parameter years of activeCompany if one is already set.
            companySet.RePopulateFieldlabels();
            Company.InitOnce();
            Account.InitOnce();
            // Populate returns at once, so the status and port below are shown while company data
            // may still be loading.
            companySet.Populate();

            TcApplication.form.SetStatus(AppConfig.APPNAME + " is listening in " + Netapp.GetListeningInfo());
            TcApplication.form.SetPort(""+Netapp.port);
            Tclog.Flush();
            Tclog.D(mytag, "-");
        }

        //-----------------------------

        public CompanySet() : base(BaseDataob.DOTYPE_COMPANY, null)
        {
        }

        public static CompanySet GetInstance()
        {
            return companySet;
        }

        public CompanySet GetCopy()
        {
            return (CompanySet)GetCopy(GetParentCompany(), this, new CompanySet());    
        }

        public Company GetCompany(string key)
        {
            return (Company)Get(key);    
        }

        /// <summary>
        /// Clipboard text such as "draterel-hook-port:8080" sets the port to 8080 and saves it to
        /// settings, overriding the stored port. A parsed value of 0 is ignored.
        /// </summary>
        private static void CheckHookPort(Settings settings)
        {
            string mytag = TAG + "/CheckHookPort";
            StringBuilder sb = new StringBuilder();
            Tcstr.CopyFromClipboard(sb);
            string clip = sb.ToString();
            if (clip.StartsWith("draterel-hook-port:"))
            {
                Tclog.D(mytag, "found porthook=" + clip);
                // For "draterel-hook-port:8080" the substring is "8080", which gives 8080.
                int phport = Tcint.GetInt(clip.Substring("draterel-hook-port:".Length));
                if (phport != 0)
                {
                    Tclog.D(mytag, "found phport=" + phport);
                    settings.SetSnport(phport);
                    Netapp.port = phport;
                    settings.Save();
                }
            }
        }

        /// <summary>
        /// Returns null and saves nothing when the key is unknown. Otherwise it calls the company's
        /// own Del, removes it from the map, and saves the company-set file on a background thread.
        /// </summary>
        public override IDataob Del(String key)
        {
            Tclog.D(TAG + "/del", "x " + key);
            Company company = (Company)Get(key);
            if (company != null)
            {
                company.Del();
                base.Del(key);
                SaveCompanySetThread();
            }
            return company;
        }

        public BackstoreSet GetBackstoreSet()
        {
            return backstoreSet;
        }

        /// <summary>
        /// The callback runs on the PopulateThread worker and ignores the return code. It opens the
        /// UI, then, on a start error when IS_OSOFT is false, waits five seconds and exits.
        /// </summary>
        public void Populate()
        {
            String mytag = TAG + "/Populate";
            PopulateThread((retcode) =>
            {
                Tclog.D(mytag, "back from PopulateThread");
                ActivityManager.OpenUI();
                if (ActivityManager.IsStartError())
                {
                    Tclog.D(mytag, "found startError -> exit");
                    if(AppConfig.IS_OSOFT == false)
                    {
                        Thread.Sleep(5000);
                        ActivityStop.Exit(null, null);    
                    }
                }
                Tclog.Flush();
            });
        }

        /// <summary>
        /// Runs on a new thread and loads only when the set is empty, so a second call just logs
        /// and calls back. Any exception is logged, added to the messages and reported as retcode
        /// "1"; the callback is invoked either way, with null on success.
        /// </summary>
        public void PopulateThread(Action<string> callback)
        {
            new Thread(() =>
            {
                String mytag = TAG + "/populateThread";
                Tclog.D(mytag, "x");
                string retcode=null;
                if (GetSize() == 0)
                {
                    try
                    {
                        // With no usable company-set file, the set is seeded from the XML
                        // templates before ReadData reads it back.
                        if (!FileExistCompanySet())
                            FirstTime();
                        ReadData();
                        // The theme is applied after ReadData, since ReadData re-reads the theme
                        // set that GetCurrentTheme looks in.
                        Colr.SetTheme(GetCurrentTheme());
                        Netapp.Init();
                        backstoreSet.Populate();
                        // When the log is not open, any debug log left on disk is deleted.
                        if (!Tclog.IsOpen())
                        {
                            Tclog.DelDebugLog();
                        }
                        if (!ActivityManager.IsStartError())
                        {
                            // Backups run only when loading raised no start error, and they check
                            // dates (datecheck true).
                            EmergencyBackupThread(true, null);
                        }
                    }
                    catch(Exception e)
                    {
                        Tclog.E(mytag, "failed", e);
                        retcode = "1";
                    AddError(S.GetDataError(e.Message));
                    }
                }
                else
                {
                    Tclog.D(mytag, "populated already -> skip");
                }
                callback?.Invoke(retcode);
                Tclog.D(mytag, "-");
            }).Start();
        }

        /// <summary>
        /// Either the plain or the encrypted file counts, but only if it is over 50 bytes; a
        /// 40-byte file is treated as missing, so FirstTime reseeds.
        /// </summary>
        private bool FileExistCompanySet()
        {
            return (File.Exists(GetCompanySetFileName()) && new FileInfo(GetCompanySetFileName()).Length>50)
                || (File.Exists(GetCompanySetFileNameEnc()) && new FileInfo(GetCompanySetFileNameEnc()).Length>50);
        }

        /// <summary>
        /// Seeds company headers from the company-set template. It then writes settings, themes and
        /// the company-set file, and fills the first three companies, in set order, from the 2019,
        /// 2020 and new templates.
        /// </summary>
        private void FirstTime()
        {
            String mytag = TAG + "/firstTime";
            Tclog.D(mytag, "x");
            List<string> lines = Tcfile.ReadLines(propcompanyset);
            string line;
            int i;
            for (i = 0; i < lines.Count; i++)
            {
                line = lines[i];
                if (line.Length > 3 && line.StartsWith(BaseDataob.StartsWithTagStr(BaseDataob.DOTYPE_COMPANY)))
                {
                    Company company = new Company();
                    company.ParseDataLine(line);
                    // Template years are moved relative to today: with current year Y, 2019
                    // becomes Y-2 and 2020 becomes Y-1.
                    if(company.GetCyear() == 2019)
                    {
                        company.SetCyear(Tcdate.GetYearNow()-2);
                    }
                    else if(company.GetCyear() == 2020)
                    {
                        company.SetCyear(Tcdate.GetYearNow()-1);
                    }
                    company.ToLog();
                    companySet.PutPop(company);
                }
            }
            // Svui is set to 1 before the settings are saved with the current version stamp and
            // hash.
            settings.SetSvui(1);
            SaveFileSettings();
            DoConfigThemeSet();
            Tclog.D(mytag, "added " +companySet.GetSize()+ " companies");
            SaveFileCompanySet();
            // Fwd walks the set in key order from the previous company, so the templates go to the
            // first, second and third entries.
            Company aCompany = (Company)companySet.Fst();
            DoConfigCompany(aCompany, prop2019);
            aCompany = (Company)companySet.Fwd(aCompany.GetMapKey());
            DoConfigCompany(aCompany, prop2020);
            aCompany = (Company)companySet.Fwd(aCompany.GetMapKey());
            DoConfigCompany(aCompany, propnew);
            Tclog.D(mytag, "-");
        }

        /// <summary>
        /// Copies the template themes into the theme set. Themes 1 and 2 get localized light and
        /// dark names, then the set is saved.
        /// </summary>
        private void DoConfigThemeSet()
        {
            String mytag = TAG + "/doConfigThemeset";
            Tclog.D(mytag, "x");
            List<string> lines = Tcfile.ReadLines(propthemeset);
            string line;
            int i;
            for (i = 0; i < lines.Count; i++)
            {
                line = lines[i];
                if (line.Length > 3 && line.StartsWith(BaseDataob.StartsWithTagStr(BaseDataob.DOTYPE_THEME)))
                {
                    Theme theme = new Theme();
                    theme.ParseDataLine(line);
                    if(theme.GetTid() == 1)
                    {
                        theme.SetTname(S.GetMessage("#light", "#green"));
                    }
                    else if(theme.GetTid() == 2)
                    {
                        theme.SetTname(S.GetMessage("#dark", "#green"));
                    }
                    theme.ToLog();
                    themeSet.PutPop(theme);
                }
            }
            themeSet.Save();
            Tclog.D(mytag, "- size=" + themeSet.GetSize());
        }


        /// <summary>
        /// Runs on a new thread. The emergency backup always runs, with datecheck passed through. A
        /// local backup runs once the days since the last one reach the local period. For example,
        /// with a period of 7 and a last backup 8 days ago, it runs.
        /// </summary>
        public void EmergencyBackupThread(bool datecheck, Action<String> Callback)
        {
            new Thread(() =>
            {
                string mytag = TAG + "/emergencyBackupThread";
                Tclog.D(mytag, "x");
                backstoreSet.EmergencyBackup(datecheck);
                if (Tcdate.GetDifferenceInDays(Tcdate.GetDateNow(), settings.GetSbloclast()) >= settings.GetSblocperiod())
                {
                    backstoreSet.BackupLocal(CompanySet.GetInstance());
                }
                // A cloud backup needs a non-first run, a cloud period above 0, and an elapsed
                // period; with a period of 0 the cloud backup never runs here.
                if (AppConfig.firstTime == false && settings.GetSbcloudperiod() > 0 
                    && Tcdate.GetDifferenceInDays(Tcdate.GetDateNow(), settings.GetSbcloudlast()) >= settings.GetSbcloudperiod())
                {
                    Tclog.D(mytag, "sbcloudlast=" + settings.GetSbcloudlast() + " diff=" 
                        + Tcdate.GetDifferenceInDays(Tcdate.GetDateNow(), settings.GetSbcloudlast()));
                    if(AppConfig.TESTWITHDATARESETSTART)
                    {
                        Tclog.D(mytag, "cloudbk skipped due to testwithdatareset");
                    }
                    else
                    {
                        backstoreSet.BackupCloud(CompanySet.GetInstance());
                    }
                }

                // The callback always receives null, after the backups have returned.
                Callback?.Invoke(null);
                Tclog.D(mytag, "-");
            }).Start();
        }

        /// <summary>
        /// The first company in set order is refilled from the 2019 template and any other from the
        /// 2020 template. It is then re-read from its newly written file, which runs the hash check
        /// and applies any update file.
        /// </summary>
        public void ResetCompany(Company currcompany)
        {
            string mytag = TAG + "/resetCompany";
            Tclog.D(mytag, "x mapKey=" + currcompany.GetMapKey());
            string prop = ((Company)Fst()).GetMapKey().Equals(currcompany.GetMapKey())?prop2019:prop2020;
            currcompany.Reset000();
            SaveFileCompanySet();
            DoConfigCompany(currcompany, prop);
            ReadDataCompany(currcompany);
            Tclog.D(mytag, "-");
        }

        /// <summary>
        /// Rebuilds a company from a template, one line at a time, between InitPopulation and
        /// ClosePopulation. SaveFileCompany then writes it with a hash and deletes the company's
        /// update file.
        /// </summary>
        private void DoConfigCompany(Company company, string propfile)
        {
            string mytag = TAG + "/parseLine";
            Tclog.D(mytag, "x propfile=" + propfile);
            List<string> lines = Tcfile.ReadLines(propfile);
            company.InitPopulation();
            for (int i=0; i < lines.Count; i++) 
            {
                var line = lines[i];
                ParseLine(company, line);
            }
            company.ClosePopulation();
            SaveFileCompany(company);
            Tclog.D(mytag, "-");
        }

        /// <summary>
        /// Dispatches one stored line by its first character; a line with no matching tag is
        /// skipped. The line must not be empty, since line[0] is read first.
        /// </summary>
        private void ParseLine(Company company, string line)
        {
            Tclog.T(TAG + "/parseLine", "x line="+line);
            char ch = line[0];
            if(ch == BaseDataob.GetLineTagChar(BaseDataob.DOTYPE_ACCOUNT))
            {
                Account account = new Account(company);
                account.ParseDataLine(line);
                company.GetAccountSet().PutPop(account);
            } 
            else if(ch == BaseDataob.GetLineTagChar(BaseDataob.DOTYPE_VOUCHER))
            {
                VoucherSet voucherSet = company.GetVoucherSet();
                Voucher voucher = new Voucher(company);
                voucher.ParseDataLine(line);
                voucherSet.PutPop(voucher);

                // Without a full license, a voucher number above 99 (100, say) records one license
                // error and sets the start error. The IsStartError guard stops later lines from
                // adding more.
                if(AppConfig.IS_FULLLICENSE == false && ActivityManager.IsStartError() == false)
                {
                    if(voucher.GetVnum() > 99)
                    {
                        AddError(S.GetLicError("voucher"));
                        ActivityManager.SetStartError(true);    
                    }
                }
            } 
            else if(ch == BaseDataob.GetLineTagChar(BaseDataob.DOTYPE_ENTRY))
            {
                Entry entry = new Entry(company);
                entry.ParseDataLine(line);
                // An entry is attached only if its voucher is already loaded; otherwise it is
                // dropped. This is why SaveFileCompany writes entries after vouchers.
                Voucher voucher = company.GetVoucherSet().GetVoucherOfEntry(entry);
                if (voucher != null)
                {
                    voucher.PutEntryPop(entry);
                }

                if(AppConfig.IS_FULLLICENSE == false && ActivityManager.IsStartError() == false)
                {
                    if(entry.GetEvnum() > 99)
                    {
                        AddError(S.GetLicError("voucher"));
                        ActivityManager.SetStartError(true);    
                    }
                }
            }
            else if(ch == BaseDataob.GetLineTagChar(BaseDataob.DOTYPE_RPARAM))
            {
                Rparam rparam = new Rparam(company);
                rparam.ParseDataLine(line);
                company.GetRparamSet().PutPop(rparam);
            }
        }

        /// <summary>
        /// Parses a company header, adds it to the set, and makes it active if its stored flag says
        /// so, so the last active line read wins. Lines with another tag return null and are not
        /// added.
        /// </summary>
        private Company ParseCompanyLine(string line)
        {
            Tclog.T(TAG + "/parseCompanyLine", "x line="+line);
            if(line[0] == BaseDataob.GetLineTagChar(BaseDataob.DOTYPE_COMPANY))
            {
                Company company = new Company();
                company.ParseDataLine(line);

                if(AppConfig.IS_FULLLICENSE == false)
                {
                    // The size is checked before the add, so without a full license the fifth
                    // company (size already 4) raises the error, and it is still added.
                    if(companySet.GetSize() > 3)
                    {
                        AddError(S.GetLicError("companyset"));
                        ActivityManager.SetStartError(true);
                    }
                }

                companySet.PutPop(company);
                if (company.IsActive())
                {
                    SetActiveCompany(company);
                }
                return company;
            }
            return null;
        }
        
        /// <summary>
        /// Stamps the current software version into settings and writes the single settings line
        /// followed by "h " and its hash, the layout ReadDataSettings expects.
        /// </summary>
        public void SaveFileSettings()
        {
            String mytag = TAG + "/saveFileSettings";
            Tclog.D(mytag, "x");
            settings.SetSdbver(AppConfig.SWVERSIONCODE);
            List<string> list=new List<string>{settings.GetSaveLine()};
            string filehash = Tcfile.GenerateFileHash(list);
            list.Add("h "+filehash);
            Tcfile.WriteDbFile(settings.GetSettingFileName(), list);
            Tclog.D(mytag, "wrote 1 lines to "+settings.GetSettingFileName());
        }

        // Save threads may run at the same time; one writer at a time keeps the file whole.
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void SaveFileCompanySet()
        {
            String mytag = TAG + "/saveFileCompanySet";
            Tclog.D(mytag, "x");
            List<string> list=new List<string>();
            companySet.AddSaveLines(list);
            Tcfile.WriteDbFile(companySet.GetCompanySetFileName(), list);
            Tclog.D(mytag, "wrote "+list.Count+" lines to "+companySet.GetCompanySetFileName());
        }
        
        /// <summary>
        /// Not synchronized like the other two writers, so concurrent calls are not serialized
        /// here.
        /// </summary>
        public void SaveFileTphraseSet()
        {
            String mytag = TAG + "/saveFileTphraseSet";
            Tclog.D(mytag, "x");
            List<string> list=new List<string>();
            tphraseSet.AddSaveLines(list);
            Tcfile.WriteDbFile(tphraseSet.GetPhraseSetFileName(), list);
            Tclog.D(mytag, "wrote "+list.Count+" lines to "+tphraseSet.GetPhraseSetFileName());
        }
    
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void SaveFileCompany(Company company)
        {
            String mytag = TAG + "/saveFileCompany";
            Tclog.D(mytag, "x");
            List<string> list=new List<string>();
            company.GetAccountSet().AddSaveLines(list);
            company.GetVoucherSet().AddSaveLines(list);
            company.GetVoucherSet().AddEntrySaveLines(list);
            company.GetRparamSet().AddSaveLines(list);
            string filehash = Tcfile.GenerateFileHash(list);
            list.Add("h "+filehash);
            Tcfile.WriteDbFile(company.GetDataFileName(), list);
            Tclog.D(mytag, "wrote "+list.Count+" lines to "+company.GetDataFileName());
            // The update file's lines are now in the data file, so it is removed to keep them from
            // being applied twice.
            Tcfile.DelDbFile(company.GetUpdateFileName());
        }

        /// <summary>
        /// Re-reads settings and all data on the caller's thread, then refreshes the activities;
        /// collected messages are kept.
        /// </summary>
        public void RePopulate()
        {
            String mytag = TAG + "/RePopulate";
            Tclog.D(mytag, "x");
            companySet.ReadDataSettings();
            ReadData();
            ActivityManager.RePopulate();
            Tclog.D(mytag, "-");
        }

        /// <summary>
        /// Themes load before companies, and the company set before the active company, because
        /// ReadDataCompanySet picks the active company that is read next.
        /// </summary>
        private void ReadData()
        {
            String mytag = TAG + "/readData";
            Tclog.D(mytag, "x");
            ReadDataThemeSet();
            ReadDataCompanySet();
            ReadDataCompany(activeCompany);
            Tcfile.DelOldReports();
            Tclog.D(mytag, "-");
        }
        
        private void ReadDataSettings()
        {
            string mytag = TAG + "/readDataSettings";
            Tclog.D(mytag, "x");
            settings.SetSencrypt(File.Exists(settings.GetSettingEncFileName()));
            List<string> list = Tcfile.ReadDbFile(settings.GetSettingFileName());
            if (list.Count > 0)
            {
                settings.ParseDataLine(list[0]);
                string filehash = Tcfile.GenerateFileHash(list.GetRange(0, 1));
                if (list.Count>1)
                {
                    // Substring(2) drops the "h " prefix written by SaveFileSettings.
                    string fhash = list[1].Substring(2);
                    if (!filehash.Equals(fhash))
                    {
                        Tclog.D(mytag, "hash error");
                        Tclog.D(mytag, "calchash=" + filehash);
                        Tclog.D(mytag, "filehash=" + fhash);
                        AddError(S.GetDataError("in Settings"));
                        ActivityManager.SetStartError(true);    
                    }
                    else
                    {
                        Tclog.D(mytag, "hash ok");
                    }
                }
                else
                {
                    Tclog.D(mytag, "no hash line found");
                    AddError(S.GetDataError("in Settings"));
                    ActivityManager.SetStartError(true);
                }
            }
            else if(!AppConfig.firstTime && !AppConfig.TESTWITHDATARESETSTART){
                Tclog.D(mytag, "settings not found");
                AddError(S.GetDataError("no Settings"));
                ActivityManager.SetStartError(true);
                // Tries to restore the database from the emergency backup. The start error stays
                // set either way, and on success the messages ask the user to redo.
                if(Tcfile.Unzipdb(backstoreSet.GetEmergencyPath(), true))
                {
                    Tclog.D(mytag, "emg restore ok");
                    AddInfo("#restoreemg", "#ok");
                    AddInfo("#redo");
                }
            }
            Tclog.D(mytag, "-");
        }
        
        private void ReadDataThemeSet()
        {
            string mytag = TAG + "/readDataThemeSet";
            Tclog.D(mytag, "x");
            // Clearing first lets a re-read replace the themes instead of adding duplicates.
            themeSet.Clear();
            List<string> list = Tcfile.ReadDbFile(themeSet.GetThemeSetFileName());
            for (int i=0; i < list.Count; i++)
            {
                var line = list[i];
                if(line[0] == BaseDataob.GetLineTagChar(BaseDataob.DOTYPE_THEME))
                {
                    Theme theme=new Theme();
                    theme.ParseDataLine(line);
                    themeSet.PutPop(theme);    
                }
            }
            themeSet.Sort();
            Tclog.D(mytag, "- size=" + themeSet.GetSize());
        }

        private void ReadDataTphraseSet()
        {
            string mytag = TAG + "/readDataTphraseSet";
            Tclog.D(mytag, "x");
            tphraseSet.Clear();
            List<string> list = Tcfile.ReadDbFile(tphraseSet.GetPhraseSetFileName());
            for (int i=0; i < list.Count; i++)
            {
                var line = list[i];
                if(line[0] == BaseDataob.GetLineTagChar(BaseDataob.DOTYPE_PHRASE))
                {
                    Tphrase tphrase=new Tphrase();
                    tphrase.ParseDataLine(line);
                    tphraseSet.PutPop(tphrase);    
                }
            }
            tphraseSet.Sort();
            Tclog.D(mytag, "- size=" + tphraseSet.GetSize());
        }
        
        private void ReadDataCompanySet()
        {
            string mytag = TAG + "/readDataCompanySet";
            Tclog.D(mytag, "x");
            // The set is cleared, but activeCompany is not, so the fallback below applies only
            // when no active company is known.
            companySet.Clear();
            List<string> list = Tcfile.ReadDbFile(companySet.GetCompanySetFileName());
			for (int i=0; i < list.Count; i++)
            {
                ParseCompanyLine(list[i]);
            }
            companySet.Sort();
            if (activeCompany == null)
            {
                SetActiveCompany((Company)companySet.Fst());
            }
            Tclog.D(mytag, "- size=" + companySet.GetSize());
        }
        
        /// <summary>
        /// Drops and re-creates the company's loaded records, parses the data file, and checks its
        /// hash. It then applies update-file lines if present and closes population. A hash error
        /// only adds a message here; it does not set the start error as the settings check does.
        /// </summary>
        private void ReadDataCompany(Company company)
        {
            string mytag = TAG + "/readDataCompany";
            Tclog.D(mytag, "x");
            Tclog.D(mytag, "populating " + company.GetMapKey());
            company.DelPopulation();
            company.InitPopulation();
            List<string> list = Tcfile.ReadDbFile(company.GetDataFileName());
			for (int i=0; i < list.Count; i++)
            {
                ParseLine(company, list[i]);
            }
            // The last line is the stored hash, so the hash covers every line before it;
            // Substring(2) strips the "h " prefix that SaveFileCompany writes. A missing or empty
            // file has no hash line, which counts as a hash error.
            string filehash = Tcfile.GenerateFileHash(list.GetRange(0, Math.Max(list.Count-1, 0)));
            string fhash = list.Count > 0 ? list[list.Count-1].Substring(2) : "";
            if (!filehash.Equals(fhash))
            {
                Tclog.D(mytag, "hash error");
                Tclog.D(mytag, "calchash=|" + filehash+"| len="+filehash.Length);
                Tclog.D(mytag, "filehash=|" + fhash+"| len="+fhash.Length);
                AddError(S.GetDataError(company.GetHedStr()));
            }
            else
            {
                Tclog.D(mytag, "hash ok");
            }

            // Update lines are applied after the hash check, so they are outside the hash, and
            // then Renumber runs over the merged records.
            bool hasupdates=File.Exists(company.GetUpdateFileName()) 
                || File.Exists(company.GetUpdateFileNameEnc());
            if(hasupdates)
            {
                Tclog.D(mytag, "updatefile found");
                list = Tcfile.ReadUpdateLines(company.GetUpdateFileName());
			    for (int i=0; i < list.Count; i++)
                {
                    ParseLine(company, list[i]);
                }
                company.Renumber();
            }

            company.ClosePopulation();
            // With updates merged, the company is saved again, which writes a new hash and deletes
            // the update file.
            if(hasupdates)
            {
                SaveFileCompany(company);
            }
            Tclog.D(mytag, "-");
        }

        /// <summary>
        /// Messages are joined with "&lt;br&gt;": adding A then B gives "A&lt;br&gt;B".
        /// </summary>
        public void AddError(params string[] sparams)
        {
            if (errorMessages == null)
            {
                errorMessages = S.GetMessage(sparams);
            }
            else
            {
                errorMessages = errorMessages + "<br>" + S.GetMessage(sparams);
            }
        }

        /// <summary>
        /// Info and errors share the same message string.
        /// </summary>
        public void AddInfo(params string[] sparams)
        {
            AddError(sparams);
        }

        public string GetErrorMessage()
        {
            return errorMessages;
        }

        public void ClearErrorMessage()
        {
            errorMessages = null;
        }

        /// <summary>
        /// Does nothing when the company is already active; activeCompany must be set. Otherwise it
        /// switches the active company, loads it if needed, refreshes the activities and saves the
        /// company set so the new active flag persists.
        /// </summary>
        public void ActivateCompany(Company company)
        {
            String mytag = TAG + "/ActivateCompany";
            Tclog.D(mytag, "x");
            if (!activeCompany.GetMapKey().Equals(company.GetMapKey()))
            {
                Tclog.D(mytag, "activating " + company.GetMapKey());

                // Memory is counted in units of 1024000 bytes. The old company's records are
                // unloaded only for a different cid above 30 units (40, say); another year of the
                // same cid stays loaded.
                long memory = GC.GetTotalMemory(false)/1024000;
                Tclog.D(mytag, "memory="+memory+"MB");
                if(activeCompany.GetCid() != company.GetCid() && memory>30)
                {
                    activeCompany.DelPopulation();
                }

                SetActiveCompany(company);
                if (company.IsPopulated())
                {
                    Tclog.D(mytag, "already populated");
                }
                else
                {
                    ReadDataCompany(company);    
                }
                ActivityManager.RePopulate();
                SaveFileCompanySet();
            }
            else
            {
                Tclog.D(mytag, "already ok");
            }
            Tclog.D(mytag, "- " + company.GetMapKey());
        }

        /// <summary>
        /// A null company is ignored and the current one stays active; otherwise the old one's flag
        /// is cleared before the new one is set.
        /// </summary>
        private void SetActiveCompany(Company company)
        {
            String mytag = TAG + "/SetActiveCompany";
            if (company == null)
            {
                Tclog.D(mytag, "/setActiveCompany company is null");
                return;
            }
            if (activeCompany != null)
            {
                activeCompany.SetActive(false);
            }
            activeCompany = company;
            activeCompany.SetActive(true);
            Tclog.D(mytag, activeCompany.GetMapKey());
        }

        /// <summary>
        /// Deep-copies the company into another year and resets the year-based data. It adds the
        /// copy to the sorted set but saves nothing; callers must save.
        /// </summary>
        public Company ActivityInsYear(Company fromCompany, int cyear)
        {
            string mytag = TAG + "/activityInsYear";
            Tclog.D(mytag, "x");
            Company newCompany = fromCompany.GetDeepCopy(fromCompany);
            newCompany.SetCyear(cyear);
            newCompany.GetRparamSet().ResetYears();
            newCompany.GetVoucherSet().ResetYears();
            companySet.PutPop(newCompany);
            companySet.Sort();
            Tclog.D(mytag, "after year change:");
            newCompany.GetAccountSet().ToLog();
            newCompany.GetVoucherSet().ToLog();
            Tclog.D(mytag, "companySet Added " + newCompany.GetMapKey());
            return newCompany;        
        }
        
        /// <summary>
        /// Creates an empty company with a localized name, saves the company set, then fills it
        /// from the new-company template, which also writes its data file.
        /// </summary>
        public Company ActivityInsId(int cid, int cyear)
        {
            Tclog.D(TAG + "/activityInsId", "x");
            Company newCompany = new Company();
            newCompany.SetCid(cid);
            newCompany.SetCyear(cyear);
            newCompany.SetCname(S.GetMessage("#my", "#newx", "#company"));
            companySet.PutActivity(newCompany);
            companySet.Sort();
            SaveFileCompanySet();
            DoConfigCompany(newCompany, propnew);
            return newCompany;      
        }
        
        public void PopulateCompany(Company company)
        {
            string mytag = TAG + "/populateCompanyX";
            Tclog.D(mytag, "x "+company.GetMapKey());
            if (company.IsPopulated())
            {
                Tclog.D(mytag, "already populated");
            }
            else
            {
                ReadDataCompany(company);    
            }
            Tclog.D(mytag, "- "+company.GetMapKey());
        }
         
        /// <summary>
        /// Steps the year by direction until no company with that cid and year exists. For example,
        /// from year Y with Y+1 taken and direction +1, it returns Y+2. Direction must be nonzero
        /// for the loop to end.
        /// </summary>
        public int GetAvailableYear(Company currcompany, int direction)
        {
            String mytag = TAG + "/getAvailableYear";
            int cid = currcompany.GetCid();
            int year= currcompany.GetCyear();
            string mapKey;
            do
            {
                year += direction;
                mapKey = Company.GetMapKey(cid, year);
            }
            while (GetInstance().Get(mapKey)!=null);
            Tclog.D(mytag, "free year "+year);
            return year;
        }

        /// <summary>
        /// Builds Tcfile.aesKey and Tcfile.ivarr, 16 bytes each, from the DT constants in the
        /// listed order. Any change to a listed DT or to the order yields different bytes. Init
        /// runs this before any data file is read.
        /// </summary>
        private static void InitCinfo()
        {
            Tcfile.aesKey = new byte[]{ Tcmoney.DT,DT,Tcstr.DT,Voucher.DT,EntrySet.DT,Tcchar.DT,RparamSet.DT,AccountSet.DT,Tcsystem.DT,Tcdate.DT,Company.DT,Rparam.DT,VoucherSet.DT,Settings.DT,Backstore.DT,Entry.DT };
            Tcfile.ivarr = new byte[]{ Backstore.DT,Voucher.DT,RparamSet.DT,Theme.DT,Tcsystem.DT,AccountSet.DT,Entry.DT,EntrySet.DT,Tcmoney.DT,Settings.DT,BackstoreSet.DT,Tcchar.DT,VoucherSet.DT,Account.DT,Tcdate.DT,Company.DT };
        }

        /// <summary>
        /// Takes the last company in set order and adds 1 to its cid, so with a last cid of 3 it
        /// returns 4. The set must not be empty.
        /// </summary>
        public int GetNewCid()
        {
            string mytag = TAG + "/getNewCid";
            Company company = (Company)Lst();
            Tclog.D(mytag, "last=" + company.GetMapKey()); 
            return company.GetCid()+1;
        }

        public static Company GetActiveCompany()
        {
            return activeCompany;   
        }

        /// <summary>
        /// Looks up the same cid one year back; null when absent.
        /// </summary>
        public static Company GetPrevYear(Company company)
        {
            return GetInstance().GetCompany(company.GetCid(), company.GetCyear() - 1);
        }

        public static bool IsPrevYear(Company company)
        {
            return GetPrevYear(company) != null;
        }
        
        public static Company GetNextYear(Company company)
        {
            return GetInstance().GetCompany(company.GetCid(), company.GetCyear() + 1);
        }

        public static bool IsNextYear(Company company)
        {
            return GetNextYear(company) != null;
        }

        /// <summary>
        /// True when any company, in any year, has cid 1.
        /// </summary>
        public bool Is001()
        {
            foreach (Company c in GetList())
            {
                if(c.GetCid() == 1)
                {
                    return true;
                }   
            }
            return false;
        }

        private Company GetCompany(int cid, int cyear)
        {
            string mytag = TAG + "/getCompany";
            string key = Company.GetMapKey(cid, cyear);
            Company company = GetCompany(key);
            if (company==null)
            {
                Tclog.D(mytag, "cannot find " + cid + " " + cyear);
            }
            return company;
        }

        /// <summary>
        /// Runs SaveCompany on a new thread, writing the company set and then the company's data
        /// file.
        /// </summary>
        public void SaveCompanyThread(Company company)
        {
            new Thread(() =>
            {
                string mytag = TAG + "/saveCompanyThread";
                Tclog.D(mytag, "x");
                SaveCompany(company);
                Tclog.D(mytag, "-");
            }).Start();
        }

        public void SaveCompany(Company company)
        {
            string mytag = TAG + "/saveCompany";
            Tclog.D(mytag, "x");
            SaveFileCompanySet();
            SaveFileCompany(company);
            Tclog.D(mytag, "-");
        }
        
        /// <summary>
        /// Accounts and vouchers share one file, so both save paths rewrite the whole company file
        /// on a new thread.
        /// </summary>
        public void SaveAccounts(Company company)
        {
            SaveCompanyFileThread(company);
        }

        public void SaveVouchers(Company company)
        {
            SaveCompanyFileThread(company);
        }

        /// <summary>
        /// Saves only when an update file exists; the save folds nothing from it but deletes it.
        /// </summary>
        public void SaveVouchersIfUpdateExists(Company company)
        {
            if (File.Exists(company.GetUpdateFileName()) 
                || File.Exists(company.GetUpdateFileNameEnc()))
            {
                SaveVouchers(company);
            }
        }
        
        public void SaveCompanySetThread()
        {
            new Thread(() =>
            {
                string mytag = TAG + "/saveCompanySetThread";
                Tclog.D(mytag, "x");
                SaveFileCompanySet();
                Tclog.D(mytag, "-");
            }).Start();
        }

        private void SaveCompanyFileThread(Company company)
        {
            new Thread(() =>
            {
                string mytag = TAG + "/saveCompanyFileThread";
                Tclog.D(mytag, "x");
                SaveFileCompany(company);
                Tclog.D(mytag, "-");
            }).Start();
        }

        /// <summary>
        /// Plain data file name; FileExistCompanySet also accepts the .enc file next to it.
        /// </summary>
        private string GetCompanySetFileName()
        {
            return AppConfig.dbDirStr + Tcp.DS + "companyset.dat";
        }

        private string GetCompanySetFileNameEnc()
        {
            return AppConfig.dbDirStr + Tcp.DS + "companyset.enc";
        }
        
        public Settings GetSettings()
        {
            return settings;
        }

        public ThemeSet GetThemeSet()
        {
            return themeSet;
        }

        /// <summary>
        /// Returns null, after logging it, when the theme id stored in settings is not in the theme
        /// set.
        /// </summary>
        public Theme GetCurrentTheme()
        {
            string mytag = TAG + "/getCurrentTheme";
            Tclog.D(mytag, "x stid=" + settings.GetStid());
            string mapKey = Theme.GetMapKey(settings.GetStid());
            Tclog.D(mytag, "mapkey=" + mapKey);
            if (themeSet.Get(mapKey)==null)
            {
                Tclog.D(mytag, "theme Is null");
            }
            return (Theme)themeSet.Get(mapKey);
        }

        public TphraseSet GetTphraseSet()
        {
            return tphraseSet;
        }

        /// <summary>
        /// No-op overrides; the company set has no numbering or derived fields of its own.
        /// </summary>
        public override void Renumber()
        {
        }

        public override void SetDerivedFields()
        {
        }

        /// <summary>
        /// Rebuilds the field labels of every record type, then resets the active company's
        /// report-parameter years, if a company is active.
        /// </summary>
        public void RePopulateFieldlabels()
        {
            Tclog.D(TAG + "/RePopulateFieldlabels", "v");
            Account.InitLabels();
            Backstore.InitLabels();
            Company.InitLabels();
            Entry.InitLabels();
            Phrase.InitLabels();
            Rparam.InitLabels();
            Settings.InitLabels();
            Theme.InitLabels();
            Tphrase.InitLabels();
            Voucher.InitLabels();
            if (activeCompany!=null)
            {
                activeCompany.GetRparamSet().ResetYears();
            }
        }
    }
}
