/*
 * Searches the vouchers of the current company year and returns the chosen voucher to the calling
 * activity. itemList holds Voucher and other row objects built by ActivityVoucher2.RebuildItemList
 * from the current set and currFilter, and every rebuild makes the set's first object current.
 * Year navigation swaps in another company record through SetYear, and the filter actions replace
 * currFilter. The "vlist" template call renders itemList with the current voucher marked. The row
 * actions "lrow-N" and "lpls-N" index the list as last built and return to the caller with a
 * voucher key or with the object itself.
 */
using draterel.data;
using draterel.http;
using draterel.util;
using System;
using System.Collections.Generic;
using System.Text;


namespace draterel.activity
{
  /// <summary>
  /// Activity class to handle search in vouches
  /// </summary>
  public class ActivitySearchVoucher2 : ActivityBase, IActivityob, ITplCall
  {
    public const  string   ID = "acsvoucher2";
    private static readonly string TAG = "ActivitySearchVoucher2";

    /// <summary>
    /// Rows of the last rebuild. The N in "lrow-N" and "lpls-N" is an index into this list, so the
    /// list must not change between rendering and the click.
    /// </summary>
    List<IDataob>  itemList;
    /// <summary>
    /// Filter applied on every rebuild. It starts empty and is reset with Set(null) when jumping by
    /// month.
    /// </summary>
    ActivityVoucher2.Filter currFilter = new ActivityVoucher2.Filter();


    /// <summary>
    /// Constructor
    /// </summary>
    public
    ActivitySearchVoucher2()
      : base(ID, "acvoucher2", "voucher")
    {
      SetActivity(this);
      itemList = new List<IDataob>();
      RePopulate();
    }


    /// <summary>
    /// RePopulate the activity with new data from db. Clear any cache.
    /// </summary>
    public void
    RePopulate()
    {
      Tclog.D(TAG+"/RePopulate", "v");

      if(itemList!=null) itemList.Clear();
    }


    /// <summary>
    /// Control activity. Handles standard process requests.
    /// </summary>
    /// <param name="callerid"></param>
    /// <param name="httpReq">includes submit button name</param>
    /// <param name="httpResp"></param>
    /// <param name="ac">action command</param>
    /// <returns>true</returns>
    public override bool
    ProcessReq(string callerid, HttpReq httpReq, HttpResp httpResp, string ac)
    {
      string meth = TAG + "/ProcessReq";
      this.ac = ac;
      Tclog.D(meth, "ac="+ac);

      if(base.ProcessReq(callerid, httpReq, httpResp, ac))
        return true;

      if(IsAcS()) // after database search resultset
      {
        Tclog.D(meth, "s found");
        RebuildItemList();
        SetResponse(httpResp, this);
        return true;
      }

      if(ac.Equals("ybwd"))
      {
        // Bwd gives the company record before the current set's parent company. A null result
        // leaves the year unchanged and shows "#nodata".
        Company co = (Company)CompanySet.GetInstance().Bwd(GetCurrset().GetParentCompany().GetMapKey());
        if(co==null)
          AddInfo("#nodata");
        else
          SetYear(co);
        
        SetResponse(httpResp, this);
        return true;
      }

      if(ac.Equals("yfwd"))
      {
        Company co = (Company)CompanySet.GetInstance().Fwd(GetCurrset().GetParentCompany().GetMapKey());
        if(co==null)
          AddInfo("#nodata");
        else
          SetYear(co);
        
        SetResponse(httpResp, this);
        return true;
      }

      if(ac.Equals("fgo"))
      {
        // The new filter is read from the form fields together with the year of the company being
        // shown.
        ActivityVoucher2.Filter newFilter = new ActivityVoucher2.Filter(httpReq, GetCurrset().GetParentCompany().GetCyear() ); 
        // The comparison runs before Set overwrites currFilter. An unchanged filter keeps both the
        // list and the current voucher as they are.
        bool reBuildList = currFilter.IsModified(newFilter);

        currFilter.Set(newFilter);

        if(reBuildList)
          RebuildItemList();

        SetResponse(httpResp, this);
        return true;
      }

      if(ac.Equals("fbwd") || ac.Equals("ffwd"))
      {
        currFilter.Set(null);
        // The list is shown without the filter again; the rebuild makes the first voucher
        // current, so the voucher to jump from is kept.
        IDataob fromob = GetCurrob();
        RebuildItemList();
        SetCurrob(fromob);

        // JUMPBWD or JUMPFWD moves from the kept voucher to one in a neighbouring month. A null
        // result means there is none, and the restored current object stays.
        Voucher vo = (Voucher)((VoucherSet)GetCurrset()).JumpMonth((Voucher)GetCurrob(), ac.Equals("fbwd")?
          VoucherSet.JUMPBWD: VoucherSet.JUMPFWD);
          
        if(vo==null)
          AddInfo("#nodata");
        else
          SetCurrob(vo);

        SetResponse(httpResp, this);
        return true;
      }

      if(ac.StartsWith("lrow-"))
      {
        // Example: "lrow-12" takes the text after the five-character prefix, 12, and selects
        // itemList[12].
        int rowix = Tcint.GetInt(ac.Substring(5));
        Tclog.D(meth, "row "+rowix+" click");

        IDataob ob = itemList[rowix];

        httpResp.AddPassField("action", "rowclick");
        // A row that is not a voucher answers with the key of its voucher, so the caller always
        // receives a voucher key.
        if(ob is Voucher)
        {
          httpResp.AddPassField("voucher", ob.GetMapKey());
        }
        else
        {
          Entry en = (Entry) ob;
          httpResp.AddPassField("voucher", en.GetMapKeyVoucher());
        }
        ActivityManager.Return(ID, httpReq, httpResp);
        return true;
      }

      if(ac.StartsWith("lpls-"))
      {
        int ix = Tcint.GetInt(ac.Substring(5));
        Tclog.D(meth, "row "+ix+"copy click");

        IDataob ob = itemList[ix];

        httpResp.AddPassField("action", "copyclick");
        // The whole row object is passed rather than a key, and it may be an Entry as well as a
        // Voucher.
        httpResp.AddPassObject("voucher", ob);
        ActivityManager.Return(ID, httpReq, httpResp);
        return true;
      }

      return AcNotFound(httpResp);
    }


    /// <summary>
    /// Handle template calls
    /// </summary>
    /// <param name="param">"param" in #(param)#</param>
    /// <returns>replacement string</returns>
    public string
    TplCall(string param)
    {
      string meth = TAG + "/TplCall";
      Tclog.D(meth, "param="+param);

      string res;
      if(TplCallBase(param, out res))
        return res;

      if(param.Equals("cid"))
        return CompanySet.GetActiveCompany().GetHedStr();

      if(param.Equals("title"))
        return S.GetMessage("#search", "#voucher");

      if(param.Equals("year"))
        return GetCurrset().GetParentCompany().GetCyear().ToString();

      if(param.StartsWith("fv"))
      {
        if(param.Equals("fvnum"))
          return currFilter.fvnum;
        if(param.Equals("fvdate"))
          return currFilter.fvdatestr;
        if(param.Equals("fvnote"))
          return currFilter.fvnote;
        if(param.Equals("fvrecur"))
          return currFilter.fvrecur? "&#128472;": "-"; // recurringOnInFilter
      }

      if(param.Equals("vis-ybwd"))
      {
        int currentCid = GetCurrset().GetParentCompany().GetCid();
        // The noloop neighbours are used, so the arrow shows only when a record with the same cid
        // exists in that direction; otherwise "none" hides it.
        Company prevCompany = (Company) CompanySet.GetInstance().Bwdnoloop(GetCurrset().GetParentCompany().GetMapKey());

        return  prevCompany!=null && prevCompany.GetCid()==currentCid? "block": "none";
      }

      if(param.Equals("vis-yfwd"))
      {
        int currentCid = GetCurrset().GetParentCompany().GetCid();
        Company nextCompany = (Company) CompanySet.GetInstance().Fwdnoloop(GetCurrset().GetParentCompany().GetMapKey());
        
        Tclog.D(meth, "currentCid="+currentCid+ " nextCid="+(nextCompany!=null? nextCompany.GetCid().ToString(): "null"));
        return nextCompany!=null && nextCompany.GetCid()==currentCid? "block": "none";
      }

      if(param.Equals("vlist"))
      {
        Tclog.D(meth, "list start");

        // The current voucher number is read before any rebuild below, because a rebuild makes the
        // first object of the set current.
        int vnum = ((Voucher)GetCurrob()).GetVnum();
        StringBuilder sb = new StringBuilder();

        sb.Append(ActivityVoucher2.ViewListVoucher.GetStart(80));
        int rowix = 0;
        int currentVoucherRowix = 0;
        Voucher theVoucher = null;
        bool  isCurrentVoucher = false;

        // While a filter is on, the list is rebuilt on every render.
        if(currFilter.IsFilterOn())
          RebuildItemList();

        foreach(IDataob ob in itemList)
        {
          if(ob is Voucher)
          {
            theVoucher = (Voucher) ob;
            isCurrentVoucher = theVoucher.GetVnum()==vnum;
            if(isCurrentVoucher)
              currentVoucherRowix = rowix;

            sb.Append(ActivityVoucher2.ViewListVoucher.GetRow(rowix++, ob, isCurrentVoucher, theVoucher, IsStateOld(), true));
          }
          else
            sb.Append(ActivityVoucher2.ViewListVoucher.GetRow(rowix++, ob, isCurrentVoucher, theVoucher, IsStateOld(), true));
        }

        // The end part receives the row index of the current voucher, or 0 when no voucher
        // matched.
        sb.Append(ActivityVoucher2.ViewListVoucher.GetEnd(currentVoucherRowix, true));
        
        Tclog.D(meth, "list end");

        return sb.ToString();
      }

      return "";
    }



    /// <summary>
    /// Set year
    /// </summary>
    /// <param name="company"></param>
    private void
    SetYear(Company company)
    {
      string meth = TAG + "/SetYear";
      Tclog.D(meth, "v "+company.GetMapKey());

      // The company's data is loaded before its voucher set is taken, and the current set is then
      // replaced with that set.
      CompanySet.GetInstance().PopulateCompany(company);

      VoucherSet vouSet = (VoucherSet) GetCurrset();
      vouSet.Replace(company.GetVoucherSet(), company);

      RebuildItemList();

      Tclog.D(meth, "-");
    }



    /// <summary>
    /// Wraps the function with the same name in ActivityVoucher2.
    /// </summary>
    private void
    RebuildItemList()
    {
      string meth = TAG + "/RebuildItemList";
      Tclog.D(meth, "v");

      ActivityVoucher2.RebuildItemList(itemList, currFilter, GetCurrset());

      Tclog.D(meth, "back itemList.Count="+itemList.Count);

      // Every rebuild resets the current object to the first of the set, which is why callers that
      // need the previous one save and restore it.
      SetCurrob(GetCurrset().Fst());
    }
  }
}
