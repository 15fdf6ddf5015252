/*
 * Lets the user pick an account and returns the choice to the calling activity. Action "s" (IsAcS)
 * fills the list with everything in the current set, which is the active company's account set if
 * none was set yet. Search fills it only with accounts whose number and/or name start with the
 * typed text. A click on "row-N" sends back pass fields "action"="rowclick" and "account"=<map
 * key> through ActivityManager.Return. Row indices refer to itemList as it was when the page was
 * rendered.
 */
using System.Collections.Generic;
using System.Text;
using draterel.data;
using draterel.http;
using draterel.util;

namespace draterel.activity;

public class ActivitySearchAccount : ActivityBase, IActivityob, ITplCall
{
    public const string ID = "acsaccount";
    private static readonly string TAG = "ActivitySearchAccount";

    public const string ITEMID = "acsaccount-item";
    /// <summary>
    /// List of the accounts on screen. A "row-N" click indexes it directly, so it must not change
    /// between rendering and the click.
    /// </summary>
    private readonly List<Account> itemList;
    private int itemix;
    private string sanum;
    private string saname;

    //====
    public ActivitySearchAccount() : base(ID, "acaccount", "account")
    {
        SetActivity(this);
        this.itemList = new();
        this.RePopulate();
    }

    //====
    public void RePopulate()
    {
        Tclog.D(TAG + "/RePopulate", "v");
        if (itemList != null) itemList.Clear();
    }

    //====
    public override bool ProcessReq(string callerid, HttpReq httpReq, HttpResp httpResp, string ac)
    {
        string TAG2 = TAG + "/ProcessReq";
        this.ac = ac;
        Tclog.D(TAG2, "ac=" + ac);

        // first check base.ProcessReq for ac handling in baseclass
        if (base.ProcessReq(callerid, httpReq, httpResp, ac)) return true;
        else if (IsAcS())
        {
            Tclog.D(TAG2, "s found");
            this.ShowAll();
            SetResponse(httpResp, this);
            return true;
        }
        else if (ac.StartsWith("row-"))
        {
            Tclog.D(TAG2, "found " + ac);

            string[] str = ac.Split('-');

            // For "row-3", Split('-') gives ["row", "3"], which selects itemList[3].
            int ix = int.Parse(str[1]);
            Account account = this.itemList[ix];
            httpResp.AddPassField("action", "rowclick");
            httpResp.AddPassField("account", account.GetMapKey());
            ActivityManager.Return(ID, httpReq, httpResp);
            return true;
        }
        else
        {
            return AcNotFound(httpResp);
        }
    }

    //====
    public string TplCall(string param)
    {
        string TAG2 = TAG + "/TplCall";
        string result;

        if (TplCallBase(param, out result)) return result;
        else if (param.Equals("cid"))
        {
            return CompanySet.GetActiveCompany().GetHedStr();
        }
        else if (param.Equals("title"))
        {
            return S.GetMessage(["#search", "#account"]);
        }
        else if (param.Equals("rowlist"))
        {
            Tclog.D(TAG2, "param=" + param);
            // Starts at -1 because "item-rowno" increments before returning, so the first row gets
            // 0. Each row's template must ask for item-rowno before it asks for item-key, item-txt
            // or item-bg.
            this.itemix = -1;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < this.itemList.Count; i++)
            {
                sb.Append(ActivityManager.tplManager.GetTemplateResp(ITEMID + ".html", this));
            }
            return sb.ToString();
        }
        else if (param.StartsWith("item-"))
        {
            if (param.Equals("item-rowno"))
            {
                this.itemix = this.itemix + 1; return this.itemix.ToString();
            }
            else
            {
                if (param.Equals("item-key"))
                    return this.itemList[this.itemix].GetAsnumStr();
                else
                {
                    if (param.Equals("item-txt"))
                    {
                        Account account = this.itemList[this.itemix];
                        string s = account.GetGroupInfo();
                        // Shows the account's group info followed by its name.
                        return s + " " + account.GetAname();
                    }
                    else
                    {
                        if (param.Equals("item-bg"))
                        {
                            // Entries that are not plain accounts (IsTypeAccount false) get the
                            // vrow1 colour. Accounts get vrow0.
                            if (!this.itemList[this.itemix].IsTypeAccount())
                                return Colr.vrow1;
                            else
                                return Colr.vrow0;
                        }
                    }
                }
            }
        }
        else
        {
            // Writes the last search terms back into the form. A null value, meaning no filter was
            // given, is shown as empty.
            if (param.Equals("anum"))
                return this.sanum ?? "";
            else
            {
                if (param.Equals("aname"))
                    return this.saname ?? "";
                else
                    return "";
            }
        }
        return "";
    }

    //====
    private void ShowAll()
    {
        Tclog.D(TAG + "/ShowAll", "v");
        this.sanum = "";
        this.saname = "";
        this.itemList.Clear();
        // Uses the active company's account set the first time, when no set has been assigned yet.
        if (this.GetCurrset() == null) this.SetCurrset(CompanySet.GetActiveCompany().GetAccountSet());
        foreach (IDataob datax in this.GetCurrset().GetList())
        {
            this.itemList.Add((Account)datax);
        }
        return;
    }

    //====
    public override bool Search(HttpReq httpReq, HttpResp httpResp)
    {
        string TAG2 = TAG + "/Search";
        Tclog.D(TAG2, "v");
        this.itemList.Clear();
        this.sanum = httpReq.GetFieldValue("anum");
        this.saname = httpReq.GetFieldValue("aname");
        Tclog.D(TAG2, "sanum=" + this.sanum + " saname=" + this.saname);
        // Empty fields become null, so they do not filter. If both are null, the full list is
        // shown.
        if (Tcstr.IsEmpty(this.sanum)) this.sanum = null;
        if (Tcstr.IsEmpty(this.saname)) this.saname = null;
        // The name is lowercased here and each account name is lowercased below, so name matching
        // ignores case. Number matching does not.
        if (this.saname != null) this.saname = this.saname.ToLower();
        if (this.sanum != null || this.saname != null)
        {
            foreach (IDataob datax in this.GetCurrset().GetList())
            {
                Account account = (Account)datax;
                // Unlike ShowAll, search keeps only entries where IsTypeAccount is true. Both
                // filters are prefix matches: "12" matches "1200" but not "2120".
                bool b = account.IsTypeAccount();
                if (b)
                {
                    if (this.sanum != null && !account.GetAnum().StartsWith(this.sanum)) b = false;
                    if (this.saname != null && !account.GetAname().ToLower().StartsWith(this.saname)) b = false;
                    if (b)
                    {
                        this.itemList.Add(account);
                    }
                }
            }
            Tclog.D(TAG2, "itemList.Count=" + this.itemList.Count.ToString());
        }
        else
        {
            this.ShowAll();
        }
        SetResponse(httpResp, this);
        return true;
    }
}
