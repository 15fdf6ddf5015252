/*
 * Lists stored backups and lets the user restore or delete one. RePopulate binds this activity to
 * the backstore set. Action "s" (IsAcS) reloads that set and may read a pass field that hides one
 * backup. "rowlist" rebuilds itemList from the set and renders a header before the first entry and
 * another at the first cloud entry. The "res-N" and "del-N" actions index the itemList built by
 * the last render.
 */
using System.Collections.Generic;
using System.Text;
using draterel.data;
using draterel.http;
using draterel.util;

namespace draterel.activity;

public class ActivitySearchBackstore : ActivityBase, IActivityob, ITplCall
{
    public const string ID = "acsbackstore";
    private static readonly string TAG = "ActivitySearchBackstore";

    public const string ITEMID1 = "acsbackstore-hed-item";
    public const string ITEMID2 = "acsbackstore-data-item";
    private List<Backstore> itemList;
    private int itemix;
    private bool isCloud;

    /// <summary>
    /// Map key of a backup to leave out of the list. It is read from a pass field and kept until
    /// the next "s" action that is not "offsync".
    /// </summary>
    private string excludekey;

    //====
    public ActivitySearchBackstore() : base(ID, "acmaintenance", "backup")
    {
        SetActivity(this);
        this.RePopulate();
    }

    //====
    public void RePopulate()
    {
        Tclog.D(TAG + "/RePopulate", "v");
        SetCurrset(CompanySet.GetInstance().GetBackstoreSet());
        SetCurrob(CompanySet.GetInstance().GetBackstoreSet().Fst());
        if (itemList != null) itemList.Clear();
    }

    //====
    public override bool ProcessReq(string callerid, HttpReq httpReq, HttpResp httpResp, string ac)
    {
        string TAG2 = TAG + "/ProcessReq";
        this.ac = ac;
        Tclog.D(TAG2, "ac=" + ac);

        // first check base.ProcessReq for ac handling in baseclass
        if (!ac.Equals("tbrefresh") && base.ProcessReq(callerid, httpReq, httpResp, ac)) return true;
        else if (IsAcS())
        {
            Tclog.D(TAG2, "s found");
            // "offsync" keeps the excludekey from the previous request instead of reading a new
            // one.
            if (!ac.Equals("offsync"))
            {
                excludekey = httpResp.PopPassFieldValue("excludekey");
                if (excludekey != null) Tclog.D(TAG2, "excludekey=" + excludekey);
            }
            BackstoreSet bss = (BackstoreSet)GetCurrset();
            // Reloads the set from storage before the page renders, so rowlist sees the current
            // backups.
            bss.Populate();
            bss.LogAll();
            SetResponse(httpResp, this);
            return true;
        }
        else if (ac.StartsWith("res-"))
        {
            Tclog.D(TAG2, "found " + ac);
            string[] str = ac.Split('-');
            int ix = int.Parse(str[1]);
            Backstore backstore = itemList[ix];

            // Restores from a local or a cloud location depending on where the backup is stored. A
            // non-null result counts as success and adds an info message. On a null result no
            // message is added here.
            if (CompanySet.GetInstance().GetBackstoreSet().Restore(this, backstore.IsLocal() ? BackstoreSet.RESTORE_LOCAL : BackstoreSet.RESTORE_CLOUD,
                backstore.GetFilePath(), false) != null)
            {
                Tclog.D(TAG2, "restore ok");
                AddInfo(new string[] { "#restore", "#ok", backstore.GetBid() });
            }

            SetResponse(httpResp, this);
            return true;
        }
        else if (ac.StartsWith("del-"))
        {
            Tclog.D(TAG2, "found " + ac);
            string[] str = ac.Split('-');
            int ix = int.Parse(str[1]);
            Backstore backstore = itemList[ix];

            // After the delete, itemList still holds the removed entry until the next rowlist
            // rebuilds it.
            CompanySet.GetInstance().GetBackstoreSet().Del(backstore.GetMapKey());
            AddInfo(new string[] { "#deleted", backstore.GetMapKey() });

            SetResponse(httpResp, this);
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
        if (!param.StartsWith("item-") && !param.StartsWith("vis-"))
            Tclog.D(TAG2, "param=" + param);
        string result;

        if (TplCallBase(param, out result)) return result;
        else if (param.Equals("cid"))
        {
            return CompanySet.GetActiveCompany().GetHedStr();
        }
        else if (param.Equals("title"))
        {
            return S.GetMessage(["#search", "#company"]);
        }
        else if (param.Equals("rowlist"))
        {
            Tclog.D(TAG2, "generating rowlist");
            // Rebuilt on every render in the set's order, leaving out the entry whose key equals
            // excludekey.
            itemList = [];
            this.itemix = -1;
            foreach (Backstore backstore in CompanySet.GetInstance().GetBackstoreSet().GetList())
            {
                if (excludekey == null || !excludekey.Equals(backstore.GetMapKey()))
                    itemList.Add(backstore);
            }
            StringBuilder sb = new StringBuilder();
            Tclog.D(TAG2, "generating items");
            // The first header renders with isCloud false. The flag turns on once, at the first
            // cloud entry. A local entry listed after that entry would fall under the cloud
            // header.
            isCloud = false;
            sb.Append(ActivityManager.tplManager.GetTemplateResp(ITEMID1 + ".html", this));
            for (int i = 0; i < this.itemList.Count; i++)
            {
                if (itemList[i].IsCloud() && !isCloud) { isCloud = true; sb.Append(ActivityManager.tplManager.GetTemplateResp(ITEMID1 + ".html", this)); }
                sb.Append(ActivityManager.tplManager.GetTemplateResp(ITEMID2 + ".html", this));
            }
            return sb.ToString();
        }
        else if (param.StartsWith("item-"))
        {
            if (param.Equals("item-vrowno"))
            {
                // Advancing happens here, so each data row's template must ask for item-vrowno
                // before item-rowno, item-bid or item-bsize. With itemix starting at -1, the first
                // row gets 0 and shading "0".
                itemix = itemix + 1;
                if (itemix % 2 != 0)
                    return "1";
                else
                    return "0";
            }
            else if (param.Equals("item-rowno"))
            {
                return this.itemix.ToString();
            }
            else if (param.Equals("item-bid"))
            {
                return this.itemList[this.itemix].GetViewBid();
            }
            else if (param.Equals("item-bsize"))
            {
                return this.itemList[this.itemix].GetViewBsize();
            }
            else if (param.Equals("item-hed"))
            {
                // The first header renders before any cloud entry (device), the later one at the
                // first cloud entry (cloud).
                if (isCloud)
                    return S.GetMessage(["#cloud", "#backup"]);
                else
                    return S.GetMessage(["#device", "#backup"]);
            }
        }
        else if (param.Equals("vis-b"))
        {
            // Hides the "b" element for entries where IsTotal is true.
            if (!itemList[itemix].IsTotal())
                return "";
            else
                return DisplayNone();
        }
        return "";
    }
}
