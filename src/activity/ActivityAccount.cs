/*
 * Runs the web screen for editing the active company's chart of accounts: it handles actions in
 * ProcessReq and fills page placeholders in TplCall. The screen edits a working set obtained from
 * GetCopy of the company's account set. Deletes and row moves change the company's own set
 * directly, and ResetAndSave then stores it and rebuilds the working set. Inserting takes several
 * requests in order. Ins arms the type menu, and rendering "pcm-ins" computes the allowed levels
 * per type. An "ins-" action takes the choice, an optional second "ins-" picks the level, and Save
 * commits the pending row.
 */
namespace draterel.activity;

using System.Text;
using data;
using http;
using util;

public class ActivityAccount: ActivityBase, IActivityob, ITplCall {

   public const string ID = "acaccount";

   private static readonly string TAG = "ActivityAccount";

   // init

   private bool insmenuAtype;
   /// <summary>
   /// Set when the chosen type allows more than one level. The next "ins-" action is then read as a
   /// level digit.
   /// </summary>
   private bool insmenuAlevel;
   /// <summary>
   /// Holds the pending row between the type step and the level step.
   /// </summary>
   private draterel.data.Account? insNewAccount;

   /// <summary>
   /// Set when a plain account row is being inserted and cleared by Save or Cancel. It switches
   /// which of the "vis-xnum-1" and "vis-xnum-2" blocks is shown.
   /// </summary>
   private bool anumenabled;

   /// <summary>
   /// A one-shot flag set by "menu-1" and consumed by the next "vis-ibox" render.
   /// </summary>
   private bool visibox;

   /// <summary>
   /// Per-type level bounds, indexed 0 to 3 in GetInsOptions order (A, G, S, T). They are only
   /// written while TplCall renders "pcm-ins", so ProcessReq's "ins-" handling reads whatever that
   /// render stored. Entries for disabled types keep older values.
   /// </summary>
   private readonly int[] mint = new int[4];
   private readonly int[] maxt = new int[4];
   private readonly int[] deft = new int[4];

   public ActivityAccount(): base(ID, "acmain", "account") {
      // Registers itself as the activity before loading, so the base class has a target when the
      // data is set.
      this.SetActivity(this);
      this.RePopulate();
   }

   public void RePopulate() {
      Tclog.D(TAG+"/RePopulate", "v");
      // The screen edits the working set; the company's own set is looked up again whenever a
      // change is stored.
      AccountSet set = CompanySet.GetActiveCompany().GetAccountSet().GetCopy();
      this.SetCurrset(set);
      // Starts on the first row; the null-forgiving operator assumes the set is never empty.
      this.SetCurrob(set.Fst()!);
   }

   public override IDataob? GetDbDataob() {
      // Looks up the current row's map key in the company's set, so Save updates that stored
      // object rather than the working row. The result may be null if the key is absent.
      return CompanySet.GetActiveCompany().GetAccountSet().Get(this.GetCurrob()!.GetMapKey());
   }

   // process

   public override bool ProcessReq(string callerid, HttpReq httpReq, HttpResp httpResp, string ac) {
      string TT = TAG+"/ProcessReq";
      // The action is kept on the instance before the base class sees it, so shared handlers can
      // read it.
      this.ac = ac;
      Tclog.D(TT, "ac="+ac);

      // base activity ac

      if (base.ProcessReq(callerid, httpReq, httpResp, ac)) {
        // Actions the base class handles stop here; only the rest reach this screen's chain.
        return true;
      }

      // s

      if (this.IsAcS()) {
         Tclog.D(TT, "s found");
         this.SetResponse(httpResp, this);
         return true;
      }

      // ins

      else if (ac.StartsWith("ins-")) {
         // The type step. If neither insert flag is set, the "ins-" action leaves the chain and
         // ends in AcNotFound.
         if (this.insmenuAtype) {
            this.insmenuAtype = false;
            Account currAccount = (Account)this.GetCurrob()!;
            // The following row is null when the current row is last; GetInsOptions and InsTypeset
            // treat null as "nothing after".
            Account? nextAccount = this.GetCurrset().IsLast(currAccount) ? null : (Account)this.GetCurrset().Fwd(currAccount.GetMapKey());
            // Only the single character after "ins-" is used as the type string.
            string atype = ac.Substring(4, 1);
            Tclog.D(TT, "atype="+atype);
            // The new row starts as a copy of the current one with its ASG group reset, so only
            // type, level and numbers need setting afterwards.
            this.insNewAccount = (Account)this.GetCurrob()!.GetCopy();
            this.insNewAccount.SetAsg(draterel.data.Account.ASG_NONE);
            this.insNewAccount.SetAtypeStr(atype);
            // Plain accounts skip the level step because InsTypeset takes their level from the
            // preceding group header.
            if (this.insNewAccount.IsTypeAccount()) {
               this.InsTypeset(currAccount, this.insNewAccount, nextAccount);
               this.anumenabled = true;
               this.SetResponse(httpResp, this);
               return true;
            }
            // Maps group header to 1, subtotal to 2 and anything else to 3, matching the mint and
            // maxt slots; the same mapping is used at the level step.
            int type = this.insNewAccount.IsTypeGroupheader() ? 1 : this.insNewAccount.IsTypeSubtotal() ? 2 : 3;
            int min = this.mint[type];
            int max = this.maxt[type];
            // With a single allowed level no menu is needed, e.g. mint and maxt both 2 insert
            // directly at level 2.
            if (min == max) {
               this.insNewAccount.SetAlevel(min);
               this.InsTypeset(currAccount, this.insNewAccount, nextAccount);
               this.SetResponse(httpResp, this);
               return true;
            }
            // Otherwise insNewAccount is kept and the level menu is rendered for the next "ins-"
            // action.
            this.insmenuAlevel = true;
            this.SetResponse(httpResp, this);
            return true;
         }
         else if (this.insmenuAlevel) {
            this.insmenuAlevel = false;
            Account currAccount = (Account)this.GetCurrob()!;
            Account? nextAccount = this.GetCurrset().IsLast(currAccount) ? null : (Account)this.GetCurrset().Fwd(currAccount.GetMapKey());
            // The level is read from one digit after "ins-", so only levels 0 to 9 can come
            // through here.
            int alevel = Tcint.GetInt(ac.Substring(4, 1));
            this.insNewAccount!.SetAlevel(alevel);
            this.InsTypeset(currAccount, this.insNewAccount, nextAccount);
            this.SetResponse(httpResp, this);
            return true;
         }
      }

      // menu

      else if (ac.StartsWith("menu-")) {
         if (ac.Equals("menu-0")) {
            // The file name includes the company key; the info line shows its real path with the
            // "saved" message.
            string exportname = ((AccountSet)this.GetCurrset()).ExportCsv($"account-{CompanySet.GetActiveCompany().GetMapKey()}.csv");
            this.AddInfoSmaller([AppConfig.GetRealPath(exportname), "#saved"]);
         }
         else if (ac.Equals("menu-1")) {
            // Shows the import box once, on the next render only.
            this.visibox = true;
         }
         else if (ac.Equals("menu-2")) {
            // The active company is excluded from the company picker, and the pick comes back as
            // "ret-mca".
            httpResp.AddPassField("excludekey", this.GetCurrset().GetParentCompany().GetMapKey());
            ActivityManager.Forward(ID, httpReq, httpResp, new("acscompany", "s", "ret-mca"));
            return true;
         }
         else if (ac.Equals("menu-3")) {
            // Deletes every account of the company, stores the empty set and rebinds the working
            // set to it.
            AccountSet accountSet = CompanySet.GetActiveCompany().GetAccountSet();
            accountSet.ResetToEmpty();
            CompanySet.GetInstance().SaveAccounts(CompanySet.GetActiveCompany());
            this.SetCurrset(accountSet.GetCopy());
            this.SetCurrob(accountSet.Fst()!);
         }
         this.SetResponse(httpResp, this);
         return true;
      }

      // misc

      else if (ac.Equals("import")) {
         // The import path comes from the form field "fpath" and is checked on disk before
         // ImportCsv runs.
         string filePath = httpReq.GetFieldValue("fpath");
         Tclog.D(TT, "fpath="+filePath);
         if (!System.IO.File.Exists(filePath)) {
            Tclog.D(TT, "not found");
            this.AddError(["#notfound"]);
         }
         else {
            // Imports into the working set, passing the voucher set. On success the working set is
            // rebuilt from the company's set with its first row selected.
            if (((AccountSet)this.GetCurrset()).ImportCsv(this, filePath, CompanySet.GetActiveCompany().GetVoucherSet())) {
               Tclog.D(TT, "ok");
               this.ResetAccountSet(null);
            }
            else {
               Tclog.D(TT, "errors found");
               this.AddError(["#failed"]);
            }
         }
         this.SetResponse(httpResp, this);
         return true;
      }
      else if (ac.Equals("ret-mca")) {
         string? action = httpResp.PopPassFieldValue("action");
         // Only a row click in the company picker copies accounts; any other return changes
         // nothing.
         if (action!=null && action.Equals("rowclick")) {
            string? companyKey = httpResp.PopPassFieldValue("company");
            Tclog.D(TT, "company: found "+companyKey);
            Company otherCompany = (Company)CompanySet.GetInstance().Get(companyKey)!;
            Company thisCompany = CompanySet.GetActiveCompany();
            Tclog.D(TT, "from "+otherCompany.GetMapKey()+" to "+thisCompany.GetMapKey());
            // Loads the other company's data before its account set is read.
            CompanySet.GetInstance().PopulateCompany(otherCompany);
            // A non-null result names an account number and is reported as not found from
            // vouchers. Any such number cancels the replace and leaves this company's accounts
            // untouched.
            string? anum = otherCompany.GetAccountSet().CheckEntryAnums(thisCompany.GetVoucherSet());
            if (anum!=null) {
               this.AddError(["#anum", anum, "#notfound", "#fromvouchers"]);
            }
            else { // Replace company accounts.
               // Replaces this company's accounts with the other company's, stores them and
               // rebinds the working set with its first row selected.
               thisCompany.GetAccountSet().Replace(otherCompany.GetAccountSet(), thisCompany);
               CompanySet.GetInstance().SaveAccounts(thisCompany);
               AccountSet accountSet = CompanySet.GetActiveCompany().GetAccountSet();
               this.SetCurrset(accountSet.GetCopy());
               this.SetCurrob(accountSet.Fst()!);
            }
         }
         else {
            Tclog.D(TT, "no pick");
         }
         this.SetResponse(httpResp, this);
         return true;
      }
      else if (ac.Equals("ret-asa")) {
         string? action = httpResp.PopPassFieldValue("action");
         if (action!=null && action.Equals("rowclick")) {
            // Selects the account chosen on the search screen by its key; without a row click the
            // selection stays.
            this.SetCurrob(this.GetCurrset().Get(httpResp.PopPassFieldValue("account")));
         }
         this.SetResponse(httpResp, this);
         return true;
      }

      // list click

      else if (ac.StartsWith("lrow-")) {
         // The index is the row position written into "lrow-N" by AccountList.GetRow, looked up in
         // the working list.
         int ix = Tcint.GetInt(ac.Substring(5));
         this.SetCurrent((Account)this.GetCurrset().GetList()[ix]!);
         this.SetResponse(httpResp, this);
         return true;
      }
      else if (ac.StartsWith("lup-") || ac.StartsWith("ldn-")) {
         // For arrow clicks the index is looked up in the company's own set, which MoveUp and
         // MoveDown change.
         int ix = Tcint.GetInt(ac.Substring(4));
         Tclog.D(TT, "position="+ix.ToString());
         AccountSet accountSet = CompanySet.GetActiveCompany().GetAccountSet();
         Account accountRow = (Account)accountSet.GetList()[ix]!;
         string rowKey = accountRow.GetMapKey();
         int upDnCount = 0;
         // Moves one row at a time. After each step the row now before the moved row is checked,
         // and the loop stops once it is a group header or a plain account. With rows G, A1, S, T,
         // A2 and "lup" on A2, A2 passes T, then S, and stops below A1.
         if (ac.StartsWith("lup-")) {
            Account prev;
            for (;;) {
               bool b = this.MoveUp(rowKey);
               if (!b) {
                  // A refused step, e.g. a special group ahead, undoes one earlier step if there
                  // was one.
                  if (upDnCount > 0) {
                     this.MoveDown(rowKey);
                  }
                  break;
               }
               upDnCount++;
               prev = (Account)accountSet.Bwd(rowKey)!;
               if (prev.IsTypeGroupheader()) {
                  break;
               }
               if (prev.IsTypeAccount()) {
                  break;
               }
            }
         }
         else if (!accountSet.IsLast(accountRow)) {
            for (;;) {
               bool b = this.MoveDown(rowKey);
               if (!b) {
                  if (upDnCount > 0) {
                     this.MoveUp(rowKey);
                  }
                  break;
               }
               upDnCount++;
               Account next = (Account)accountSet.Bwd(rowKey)!;
               if (next.IsTypeGroupheader()) {
                  break;
               }
               if (next.IsTypeAccount()) {
                  break;
               }
            }
         }
         // Stores the moved order and rebuilds the working set, then selects the moved row again
         // by its key.
         this.ResetAndSave();
         this.SetCurrent((Account)this.GetCurrset().Get(rowKey));
         this.SetResponse(httpResp, this);
         return true;
      }
      // Any action not matched above is handed to AcNotFound.
      return this.AcNotFound(httpResp);
   }

   /// <summary>
   /// Resolves page placeholders. The base class is tried first, then title, pick menus, visibility
   /// switches and the account list.
   /// </summary>
   public string TplCall(string param) {
      string TT = TAG+"/TplCall";
      Tclog.T(TT, "param="+param);

      // base

      string ret;
      if (this.TplCallBase(param, out ret)) {
         return ret;
      }

      // misc

      if (param.Equals("title")) {
         return CompanySet.GetActiveCompany().GetHedStr2();
      }

      // menus

      else if (param.StartsWith("pcm-")) {
         if (param.Equals("pcm-aprint")) {
            // Menu values 1, 0 and 2 are listed in the order optional, never, always; the value,
            // not the position, is what gets stored.
            List<PmenuListItem> items = [
               new(S.GetMessage(["#print", "#optional"])+": 1", "1"),
               new(S.GetMessage(["#print", "#never"])   +": 0", "0"),
               new(S.GetMessage(["#print", "#always"])  +": 2", "2")
            ];
            return new PickMenu("aprint", items) {wide=true}.GetContent();
         }
         else if (param.Equals("pcm-aspec")) {
            List<PmenuListItem> items = [];
            // Each view option's array index is its menu value.
            for (int i=0; i<Account.aspec_viewoptions.Length; i++) {
               items.Add(new(Account.aspec_viewoptions[i], $"{i}"));
            }
            return new PickMenu("aspec", items) {wide=true}.GetContent();
         }
         else if (this.insmenuAtype && param.Equals("pcm-ins")) {
            // Each option string is "flag" or "flag,min,max,def". Bounds are parsed only for
            // enabled types, which also keeps them out of reach of the short disabled strings.
            Tclog.D(TT, "pcm-ins");
            List<string> dataitems = new(Account.atype_dataoptions.Length);
            List<string> viewitems = new(Account.atype_viewoptions.Length);
            Account currAccount = (Account)this.GetCurrob()!;
            Account? nextAccount = (this.GetCurrset().IsLast(currAccount)) ? null : (Account)this.GetCurrset().Fwd(currAccount.GetMapKey());
            string[] insOptions = this.GetInsOptions(currAccount, nextAccount);
            bool[] enabled=new bool[4];
            for (int i=0; i<4; i++) {
               string[] sp = insOptions[i].Split(',');
               enabled[i] = Tcbool.GetBoolean(sp[0]);
               if (enabled[i]) {
                  this.mint[i] = Tcint.GetInt(sp[1]);
                  this.maxt[i] = Tcint.GetInt(sp[2]);
                  this.deft[i] = Tcint.GetInt(sp[3]);
               }
            }
            // The menu lists only the enabled types, in A, G, S, T order, with their data strings
            // as values.
            if (enabled[0]) {
               dataitems.Add(Account.atype_dataoptions[Account.ATYPEINDEX_A]);
               viewitems.Add(Account.atype_viewoptions[Account.ATYPEINDEX_A]);
            }
            if (enabled[1]) {
               dataitems.Add(Account.atype_dataoptions[Account.ATYPEINDEX_G]);
               viewitems.Add(Account.atype_viewoptions[Account.ATYPEINDEX_G]);
            }
            if (enabled[2]) {
               dataitems.Add(Account.atype_dataoptions[Account.ATYPEINDEX_S]);
               viewitems.Add(Account.atype_viewoptions[Account.ATYPEINDEX_S]);
            }
            if (enabled[3]) {
               dataitems.Add(Account.atype_dataoptions[Account.ATYPEINDEX_T]);
               viewitems.Add(Account.atype_viewoptions[Account.ATYPEINDEX_T]);
            }
            List<PmenuListItem> items = new();
            for (int i=0; i<viewitems.Count; i++) {
               items.Add(new(viewitems[i], dataitems[i]));
            }
            return new PickMenu("ins", items) {wide=true, hidden=false}.GetContent();
         }
         else if (this.insmenuAlevel && param.Equals("pcm-ins")) {
            // The level menu runs from the stored minimum to maximum of the chosen type, using the
            // same type mapping as ProcessReq.
            int type = this.insNewAccount!.IsTypeGroupheader() ? 1 : this.insNewAccount.IsTypeSubtotal() ? 2 : 3;
            int min = this.mint[type];
            int max = this.maxt[type];
            return new PickMenu("ins", min, max, 1) {hidden=false}.GetContent();
         }
         else if (param.Equals("pcm-menu")) {
            Tclog.D(TT, "pcm-menu found");
            // Values 0 to 3 match the "menu-0" to "menu-3" branches of ProcessReq.
            List<PmenuListItem> items = new() {
               new(S.GetMessage(["#export", "csv"]),     "0"),
               new(S.GetMessage(["#importx", "csv"]),    "1"),
               new(S.GetMessage(["#copy", "#accounts"]), "2"),
               new(S.GetMessage(["#delete", "#accounts"]), "3")
            };
            return new PickMenu("menu", items) {wide=true}.GetContent();
         }
         else return "";
      }

      // vis

      else if (param.StartsWith("vis-")) {
         Account currAccount = (Account)this.GetCurrob()!;
         if (param.Equals("vis-adebit") || param.Equals("vis-acredit")) {
            // Debit and credit fields show only for plain accounts; in every other case
            // "vis-adebit" and "vis-acredit" return an empty string.
            if (!currAccount.IsTypeAccount()) return DisplayNone();
         }
         if (param.Equals("vis-bbins")) {
            // The insert button is hidden on rows of the balance-sheet ASG group.
            if (currAccount.GetAsg()==draterel.data.Account.ASG_BALANCESHEET) return DisplayNone();
         }
         if (param.Equals("vis-bbdel")) {
            if (currAccount.IsSpecialGroup()) {
               return DisplayNone();
            }
         }
         else if (param.Equals("vis-ibox")) {
            // Reading the flag clears it, so the import box appears on one render only.
            bool b = this.visibox;
            this.visibox=false;
            if (!b) return DisplayNone();
            return "";
         }
         else if (param.Equals("vis-obdis")) {
            if (!currAccount.IsTypeAccount()) return "disabled";
            return "";
         }
         else if (param.Equals("vis-obrw")) {
            if (!currAccount.IsTypeAccount()) return "inputr";
            return "inputw";
         }
         else if (param.Equals("vis-xnum-1")) {
            // The two "xnum" blocks are complementary: exactly one is displayed, depending on
            // anumenabled.
            return "display:"+((this.anumenabled)? " none;": "block;");
         }
         else if (param.Equals("vis-xnum-2")) {
            return "display:"+((this.anumenabled)? "block;": "none;");
         }
         return "";
      }

      // list

      else if (param.Equals("list")) {
         Tclog.D(TT, "list found");
         AccountSet accountSet = (AccountSet)this.GetCurrset();
         // The current row is found by comparing each account's GetIndex with the selected
         // account's, while row ids use the running position rowIx.
         int currentIx = this.GetCurrob()!.GetIndex();
         StringBuilder sb = new();
         sb.Append(AccountList.GetStart());
         int rowIx = 0;
         foreach (Account account in accountSet.GetList()) {
            sb.Append(AccountList.GetRow(rowIx++, account, (account.GetIndex()==currentIx)));
         }
         sb.Append(AccountList.GetEnd(currentIx));
         return sb.ToString();
      }

      // misc tpl

      return "";
   }

   /// <summary>
   /// Builds the HTML of the account list: one clickable row per account, arrow buttons on the
   /// current row, and a script that scrolls to it.
   /// </summary>
   private class AccountList {

      private const string START      = "<div id=\"lbox\" class=\"lbox\" style=\" \">";
      /// <summary>
      /// The placeholders are the row id, the alternating style suffix and the action sent on click
      /// ("lrow-N").
      /// </summary>
      private const string ROWSTART   = "<div id=\"lrow-{0}\" class=\"lrow vrow{1}\" onclick=\"sbm('lrow-{2}')\">";
      private const string LKEY       = "<div id=\"lkey\" class=\"ltxt\">{0}</div>";
      /// <summary>
      /// The left margin indents the name by level; width and colour follow from GetRow.
      /// </summary>
      private const string LVALUE     = "<div id=\"lvalue\" class=\"ltxt\" style=\"margin-left: {0}px; width: {1}px; color: {2}\">{3} {4}</div>";
      private const string LUP        = "<div id=\"lup\" class=\"lbut\" onclick=\"sbm('lup-{0}')\" style=\"display: {1}\">{2}</div>";
      private const string LDN        = "<div id=\"ldn\" class=\"lbut\" onclick=\"sbm('ldn-{0}')\" style=\"display: {1}\">{2}</div>";
      private static readonly string ROWEND = "</div><hr class=\"px1\" />"+Tcp.NL;
      private const string END        = "</div>";
      /// <summary>
      /// The function braces are passed in as format arguments {0} and {2}, because literal braces
      /// would be read as placeholders by string.Format. The script sets the box's scrollTop to the
      /// row's top minus the box height.
      /// </summary>
      private const string SCROLL     = ""+
                                        "<script>document.addEventListener(\"DOMContentLoaded\", function() {0}"+
                                           "bx = document.getElementById('lbox'); "+
                                           "bxsize = lbox.getBoundingClientRect().bottom - lbox.getBoundingClientRect().top; "+
                                           "row = document.getElementById('{1}'); "+
                                           "rowpos = row.getBoundingClientRect().top;"+
                                           "bx.scrollTop = rowpos - bxsize;{2});"+
                                        "</script>";
      public static string GetStart() {
         return START;
      }

      public static string GetRow(int ix, Account account, bool isCurrent){
         StringBuilder sb = new();
         // Plain accounts get style suffix 0; every other row type gets 1.
         string alt=(account.IsTypeAccount())? "0": "1";
         sb.Append(string.Format(ROWSTART, ix, alt, ix));
         sb.Append(string.Format(LKEY, account.GetAsnumStr()));
         int iMargin = account.GetViewListMargin();
         // Width shrinks as the margin grows so all rows end at 460 px, e.g. margin 40 gives width
         // 420.
         int iWidth = 460-iMargin;
         string color = (isCurrent)? Colr.accenttc1: Colr.menutc;
         sb.Append(string.Format(LVALUE, iMargin, iWidth, color, account.GetGroupInfo(), account.GetAname()));
         // Up and down arrows appear only on the current row, and only when it is a plain account.
         string display = (isCurrent && account.IsTypeAccount())? "block": "none";
         sb.Append(string.Format(LUP, ix, display, "&#9650;"));
         sb.Append(string.Format(LDN, ix, display, "&#9660;"));
         sb.Append(ROWEND);
         return sb.ToString();
      }

      public static string GetEnd(int currentIx) {
         // The scroll target id is built from the current account's GetIndex.
         return END+string.Format(SCROLL, "{", "lrow-"+currentIx.ToString(), "}");
      }
   }

   // ctrl

   public override bool Search(HttpReq httpReq, HttpResp httpResp) {
      Tclog.D(TAG+"/Search", "v");
      // The search screen is given this screen's working set, and the chosen row comes back as
      // "ret-asa".
      ActivityManager.GetActivity("acsaccount")!.SetCurrset((BaseDataobSet)this.GetCurrset());
      ActivityManager.Forward(ID, httpReq, httpResp, new("acsaccount", "s", "ret-asa"));
      return true;
   }

   public override bool Menu(HttpReq httpReq, HttpResp httpResp) {
      Tclog.D(TAG+"/Menu", "v");
      base.Menu(httpReq, httpResp);
      return true;
   }

   public override bool Help(HttpReq httpReq, HttpResp httpResp) {
      Tclog.D(TAG+"/Help", "v");
      base.Help(httpReq, httpResp);
      return true;
   }

   public override bool Refresh(HttpReq httpReq, HttpResp httpResp) {
      Tclog.D(TAG+"/Refresh", "v");
      base.Refresh(httpReq, httpResp);
      return true;
   }

   public override bool Save(HttpReq httpReq, HttpResp httpResp) {
      string TT = TAG+"/save";
      Tclog.D(TT, "v");
      // Continues only when Basesave returns true; otherwise only the response is rendered.
      if (this.Basesave(httpReq, httpResp)) {
         if (this.IsStateOld()) {
            Tclog.D(TT, "old");
            Account curr = (Account)this.GetCurrob()!;
            Tclog.D(TT, "updating "+curr.GetMapKey());
            Account dbAccount = (Account)this.GetDbDataob()!;
            // Plain accounts store name, debit, credit, print and spec. Other row types store only
            // name and print.
            if (curr.IsTypeAccount()) {
               dbAccount.SetAname(curr.GetAname());
               dbAccount.SetAdebit(curr.GetAdebit());
               dbAccount.SetAcredit(curr.GetAcredit());
               dbAccount.SetAprint(curr.GetAprint());
               dbAccount.SetAspec(curr.GetAspec());
            }
            else {
               dbAccount.SetAname(curr.GetAname());            
               dbAccount.SetAprint(curr.GetAprint());
            }
            dbAccount.Save();
            // The stored values are copied back onto the working row so the form shows what was
            // saved.
            curr.SetFrom(dbAccount);
            this.AddInfo([S.GetSaved()]);
         }
         else {
            Tclog.D(TT, "new");
            this.anumenabled = false;
            Account currAccount = (Account)this.GetCurrob()!;
            Tclog.D(TT, "inserting "+currAccount.GetMapKey());
            // A map key already in the company's set refuses the insert, and the pending row stays
            // for correction.
            if (CompanySet.GetActiveCompany().GetAccountSet().Get(currAccount.GetMapKey()) != null) {
               this.AddError(["#noins"]);                                           
               this.SetResponse(httpResp, this);
               return true;
            }
            else {
               Tclog.D(TT, "currAccount sortkey="+currAccount.GetSortKey());
               currAccount.ToLog();
               CompanySet.GetActiveCompany().GetAccountSet().Insert(currAccount);
               // Inserting a group header recomputes derived fields and stores the whole set.
               // Other rows are saved singly.
               if (currAccount.IsTypeGroupheader()) {
                  CompanySet.GetActiveCompany().GetAccountSet().SetDerivedFields();
                  CompanySet.GetInstance().SaveAccounts(currAccount.GetParentCompany());
               }
               else {
                  currAccount.Save();
               }
               this.AddInfo([S.GetSaved()]);
               // Rebuilds the working set and selects the new row, returning the screen to the old
               // state.
               this.ResetAccountSet(currAccount);
            }
         }
      }
      else {
         Tclog.D(TT, "nogo");
      }
      this.SetResponse(httpResp, this);
      return true;
   }

   public override bool Ins(HttpReq httpReq, HttpResp httpResp) {
      Tclog.D(TAG+"/Ins", "v");
      // Only arms the type step; the menu itself is computed when "pcm-ins" is rendered.
      this.insmenuAtype = true;
      this.SetResponse(httpResp, this);
      return true;
   }

   /// <summary>
   /// Returns four option strings, for A, G, S and T, each either "flag" or "flag,min,max,def".
   /// Callers expect exactly four entries.
   /// </summary>
   private string[] GetInsOptions(Account currentAccount, Account? nextAccount) {
      string TT = TAG+"/getInsOptions";
      AccountSet accountSet = (AccountSet)this.GetCurrset();
      Tclog.D(TT, "currentAccount="+currentAccount.GetMapKey());
      string[] ret = new string[4];
      // A plain account may follow a group header or another plain account; its zero bounds are
      // unused because ProcessReq never reads levels for that type.
      if (currentAccount.IsTypeGroupheader()||currentAccount.IsTypeAccount()) {
         ret[0]=Tcbool.GetStr(true)+",0,0,0";   //A
         Tclog.D(TT, "A ok");
      }
      else {
         ret[0]=Tcbool.GetStr(false);           //A
      }
      // Group headers may use levels 2 up to the current total's level, or up to the company's
      // Clnum otherwise. A total at level 1 gives max 1 < 2, so G is disabled. The default is the
      // nearest preceding header's level, which must exist.
      int min = 2;
      int max = (currentAccount.IsTypeTotal())? currentAccount.GetAlevel(): currentAccount.GetParentCompany().GetClnum();
      int def = accountSet.GetBwd(currentAccount, 'G')!.GetAlevel();
      if (min > max) {
         ret[1]=Tcbool.GetStr(false);           //G
      }
      else {
         ret[1]=Tcbool.GetStr(true)+","+min.ToString()+", "+max.ToString()+","+def.ToString();
         Tclog.D(TT, "G ok");                   //G
      }
      // Subtotal and total are not offered after a group header or before a plain account.
      if (currentAccount.IsTypeGroupheader()) {
         ret[2]=Tcbool.GetStr(false);           //S
         ret[3]=Tcbool.GetStr(false);           //T
      }
      else if (nextAccount != null && nextAccount.IsTypeAccount()) {
         ret[2]=Tcbool.GetStr(false);           //S
         ret[3]=Tcbool.GetStr(false);           //T
      }
      else {
         // Subtotals use levels 1 up to the current row's level, with one less as the default; a
         // current level of 0 disables S.
         min = 1;
         max = currentAccount.GetAlevel();
         def = currentAccount.GetAlevel()-1;
         if (min > max) {
            ret[2]=Tcbool.GetStr(false);        //S
         }
         else {
            ret[2]=Tcbool.GetStr(true)+","+min.ToString()+", "+max.ToString()+","+def.ToString();
            Tclog.D(TT, "S ok");
         }
         // The total's minimum is the level of the next group header ahead, or 1 if there is none,
         // raised to one above a directly following total. Its maximum is the current level, or
         // one less when the current row is a total. For an account at level 3 with the next
         // header at level 2 and no total following, the range is 2 to 3 with default 2.
         Account? bwdg = accountSet.GetFwd(currentAccount, 'G');
         if (bwdg==null) {
            min = 1;
         }
         else {
            min = bwdg.GetAlevel();
         }
         if (nextAccount!=null&&nextAccount.IsTypeTotal()) {
            if (min < nextAccount.GetAlevel()+1) {
               min = nextAccount.GetAlevel()+1;
            }
         }
         max = (currentAccount.IsTypeTotal())? currentAccount.GetAlevel()-1: currentAccount.GetAlevel();
         Tclog.D(TT, "min="+min+" max="+max);
         def = currentAccount.GetAlevel()-1;
         if (min > max) {
            ret[3]=Tcbool.GetStr(false);        //T
         }
         else {
            ret[3]=Tcbool.GetStr(true)+","+min.ToString()+", "+max.ToString()+","+def.ToString();
            Tclog.D(TT, "T ok");
         }
      }
      Tclog.D(TT, "ret.length="+ret.Length);
      return ret;
   }

   /// <summary>
   /// Places the new row right after the current one. It sets the row's asnum, parent asnum, level
   /// and account number, inserts it into the working set, selects it and marks the state new, so
   /// Save inserts it and Cancel drops it.
   /// </summary>
   private void InsTypeset(Account currentAccount, Account newAccount, Account? nextAccount) {
      string TT = TAG+"/insTypeset";
      AccountSet accountSet = (AccountSet)this.GetCurrset();
      currentAccount.ToLog(currentAccount, "currentAccount");
      newAccount.ToLog(newAccount, "newAccount");
      if (nextAccount != null) nextAccount.ToLog(nextAccount, "nextAccount");
      int newAsnum = currentAccount.GetAsnum()+1;
      // With no gap between the current and next asnum, e.g. 10 and 11, everything is renumbered
      // and stored first. The current row, next row and new asnum are then read again from the
      // rebuilt set.
      if (nextAccount != null && newAsnum>=nextAccount.GetAsnum()) {
         Tclog.D(TT, "renum...");
         this.ResetAndSave();
         accountSet = (AccountSet)this.GetCurrset();
         currentAccount = (Account)this.GetCurrob()!;
         Tclog.D(TT, "current="+currentAccount.GetMapKey());
         nextAccount = (this.GetCurrset().IsLast(currentAccount)) ? null : (Account)this.GetCurrset().Fwd(currentAccount.GetMapKey());
         newAsnum = currentAccount.GetAsnum()+1;
         Tclog.D(TT, "renum ok");

      }
      newAccount.SetAsnum(newAsnum);
      if (newAccount.IsTypeAccount()) {
         // A plain account inherits parent and level from the preceding group header and takes the
         // next free account number after the current row.
         Account bwdG = accountSet.GetBwd(currentAccount, 'G')!;
         newAccount.SetPasnum(bwdG.GetAsnum());
         newAccount.SetAlevel(bwdG.GetAlevel());
         newAccount.SetAnum(accountSet.GetNextFreeAnum(currentAccount));
      }
      else {
         newAccount.SetAnum("");
         if (newAccount.IsTypeGroupheader()) {
            // A header's parent is the row found by GetParent one level above the new header's
            // level.
            Account parent = accountSet.GetParent(currentAccount, newAccount.GetAlevel()-1)!;
            newAccount.SetPasnum(parent.GetAsnum());
         }
         else {
            // Subtotals and totals are refused when the row before or after already has the same
            // type and level.
            if (TypeLevelExist(newAccount, nextAccount) || TypeLevelExist(newAccount, currentAccount)) {
               this.AddError(["#noins",  " - ", "#canceled"]);
               this.ResetCurrentData();
               return;
            }
            // A subtotal directly after a total of the same level is refused.
            if (newAccount.IsTypeSubtotal() && currentAccount.IsTypeTotal() && newAccount.GetAlevel()==currentAccount.GetAlevel()) {
               this.AddError(["#illegal"]);
               this.ResetCurrentData();
               return;
            }
            // A subtotal or total needs a parent row at its own level; without one the insert is
            // cancelled.
            Account? parent = accountSet.GetParent(currentAccount, newAccount.GetAlevel());
            if (parent == null) {
               this.AddError(["#noparent",  " - ", "#canceled"]);
               this.ResetCurrentData();
               return;
            }
            newAccount.SetPasnum(parent.GetAsnum());
         }
      }
      // Insert receives the row named "x" with zero debit and credit; the name is then set empty
      // on the same object.
      newAccount.SetAname("x");
      newAccount.SetAdebitSaveStr("0");
      newAccount.SetAcreditSaveStr("0");
      newAccount.ToLog(newAccount, "newAccount");
      accountSet.Insert(newAccount);
      newAccount.SetAname("");
      this.RebuildItemList();
      this.SetCurrent(newAccount);
      this.SetStateNew();
      Tclog.D(TT, "- in ok");
   }

   private bool TypeLevelExist(Account newAccount, Account? anotherAccount) {
      // True only when the other row exists and has the same type and level as the new row.
      return (anotherAccount != null && anotherAccount.GetAtype() == newAccount.GetAtype() && anotherAccount.GetAlevel() == newAccount.GetAlevel());
   }

   public override bool Cancel(HttpReq httpReq, HttpResp httpResp) {
      Tclog.D(TAG+"/Cancel", "v");
      // Dropping a pending insert rebuilds the working set and selects the row that preceded the
      // pending one there.
      if (this.IsStateNew()) {
         this.AddInfo([S.GetCanceled()]);
         this.anumenabled = false;
         Account? precursor = (Account)this.GetCurrset().Bwd(this.GetCurrob()!.GetMapKey())!;
         this.ResetAccountSet(precursor);
      }
      else {
         this.AddInfo([S.GetNotModified()]);
      }
      // Both insert flags are cleared on every cancel, so an abandoned type or level menu does not
      // catch later "ins-" actions.
      this.insmenuAtype = false;
      this.insmenuAlevel = false;
      this.SetResponse(httpResp, this);
      return true;
   }

   public override bool Del(HttpReq httpReq, HttpResp httpResp) {
      Tclog.D(TAG+"/Del", "v");
      Account currAccount = (Account)this.GetCurrob()!;
      // A plain account whose number is used in the company's vouchers is not deleted. Other rows,
      // including headers, are deleted from the company's set and the rest is stored again.
      if (currAccount.IsTypeAccount() && currAccount.GetParentCompany().GetVoucherSet().IsAccountUsed(currAccount.GetAnum())) {
         this.AddError(["#nodel"]);
      }
      else {
         CompanySet.GetActiveCompany().GetAccountSet().Del(currAccount.GetMapKey());
         this.ResetAndSave();
      }
      this.SetResponse(httpResp, this);
      return true;
   }

   /// <summary>
   /// Resets the company's set, stores it, rebuilds the working set and reselects the former
   /// current row. The current row's index and renumber key are read before the reset, while they
   /// still describe the old order.
   /// </summary>
   private void ResetAndSave() {
      string TT = TAG+"/resetAndSave";
      Tclog.D(TT, "v");
      AccountSet accountSet = (AccountSet)this.GetCurrset();
      Account currentAccount = (Account)this.GetCurrob()!;
      int currIndex = currentAccount.GetIndex();
      string currRenumKey = currentAccount.GetRenumKey();
      CompanySet.GetActiveCompany().GetAccountSet().Reset();
      CompanySet.GetInstance().SaveAccounts(CompanySet.GetActiveCompany());
      this.ResetAccountSet(null);
      Account? afterRenum = ((AccountSet)this.GetCurrset()).GetAfterRenum(currRenumKey);
      if (afterRenum == null) { // New inserted acc is last, was index..
         // When GetAfterRenum finds nothing, the row at the old index is taken, or the last row if
         // the list is now shorter, e.g. index 5 in a 5-row list.
         afterRenum = (Account)((currIndex>=this.GetCurrset().GetList().Count)? this.GetCurrset().Lst()!: this.GetCurrset().GetList()[currIndex]);
      }
      this.SetCurrent(afterRenum);
      Tclog.D(TT, "current="+afterRenum.GetMapKey());
      Tclog.D(TT, "-");
   }

   private void ResetAccountSet(Account? currAccount) {
      string TT = TAG+"/resetAccountSet";
      Tclog.D(TT, "x");
      // The working set is always rebuilt from the company's set. A given row is found again by
      // map key, and that key must exist.
      this.SetCurrset(CompanySet.GetActiveCompany().GetAccountSet().GetCopy());
      this.RebuildItemList();
      if (currAccount!=null) {
         currAccount = (Account)this.GetCurrset().Get(currAccount.GetMapKey())!;
      }
      else {
         currAccount = (Account)this.GetCurrset().Fst()!;
      }
      this.SetCurrent(currAccount);
      // Marks the state old, so a following Save updates rather than inserts.
      this.SetStateOld();
      Tclog.D(TT, "-");
   }

   private void SetCurrent(Account account) {
      Tclog.D(TAG+"/setCurrent", "for "+account.GetMapKey());
      this.SetCurrob(account);
   }

   private void RebuildItemList() {
      Tclog.D(TAG+"/rebuildItemList", "x");
   }

   private bool MoveUp(string key) {
      Tclog.D(TAG+"/MoveUp", "v");
      AccountSet accountSet = CompanySet.GetActiveCompany().GetAccountSet();
      Account account = (Account)accountSet.Get(key)!;
      Account? prev = (Account)accountSet.Bwd(key)!;
      // Moving above a special group is refused, and the caller stops its loop.
      if (prev.IsSpecialGroup()) {
         this.AddError(["#illegal"]);
         return false;
      }
      Account? secPrev = (Account)accountSet.Bwd(prev.GetMapKey())!;
      // Renumbering happens only when the predecessor and the row before it share an asnum. The
      // rows are then fetched again from the renumbered set.
      if ((prev.GetAsnum()-secPrev.GetAsnum())==0) {
         accountSet.Renumber();
         account = (Account)accountSet.Get(key)!;
         prev = (Account)accountSet.Bwd(key)!;
      }
      accountSet.Del(key);
      // The row is removed and reinserted with an asnum one below its predecessor and the
      // predecessor's parent, which gives it its new place in the order.
      account.SetAsnum(prev.GetAsnum()-1);
      account.SetPasnum(prev.GetPasnum());
      accountSet.Insert(account); //New index.
      return true;
   }

   private bool MoveDown(string key) {
      Tclog.D(TAG+"/MoveDown", "v");
      AccountSet accountSet = CompanySet.GetActiveCompany().GetAccountSet();
      Account account = (Account)accountSet.Get(key)!;
      Account? next = (Account)accountSet.Fwd(key)!;
      if (next.IsSpecialGroup()) {
         this.AddError(["#illegal"]);
         return false;
      }
      Account? secNext = (Account)accountSet.Fwd(next.GetMapKey())!;
      // Renumbering happens only when the next row and the one after it share an asnum.
      if ((secNext.GetAsnum()-next.GetAsnum())==0) {
         accountSet.Renumber();
         account = (Account)accountSet.Get(key)!;
         next = (Account)accountSet.Fwd(key)!;
      }
      accountSet.Del(key);
      account.SetAsnum(next.GetAsnum()+1);
      // The moved row's parent becomes the next row itself when that row is a group header,
      // otherwise the next row's parent.
      account.SetPasnum((next.IsTypeGroupheader())? next.GetAsnum(): next.GetPasnum());
      accountSet.Insert(account); //New index.
      return true;
   }
}
