/*
 * Lets the user pick a company from the company set, optionally leaving one out, and hands the
 * choice back to the calling activity. The "s" action stores the key to leave out from the
 * caller's pass fields. Rendering "rowlist" builds itemList and expands the item template once per
 * entry, and the per-item template calls move itemix forward. A later "row-N" action indexes that
 * same itemList, so it only matches what the user saw if it comes after a render and before
 * RePopulate clears the list.
 */
using draterel.data;
using draterel.http;
using draterel.util;
using System.Collections.Generic;
using System.Text;


namespace draterel.activity
{
  /// <summary>
  /// Activity class to handle choice of company
  /// </summary>
  public class ActivitySearchCompany : ActivityBase, IActivityob, ITplCall
  {

    public const string ID = "acscompany";
    public const string ITEMID = ID + "-item";
    private static readonly string TAG = "ActivitySearchCompany";

    private List<Company>  itemList;
    /// <summary>
    /// Index of the item being rendered. It is -1 before the first item template runs, and only the
    /// "item-vrowno" call advances it.
    /// </summary>
    private int            itemix;
    /// <summary>
    /// Map key of a company to leave out of the list; null shows all companies. It is kept across
    /// requests until the next "s" action that is not "offsync".
    /// </summary>
    private string excludekey=null;


    /// <summary>
    /// Constructor
    /// </summary>
    public
    ActivitySearchCompany()
      : base(ID, "accompany", "company")
    {
      SetActivity(this);
      RePopulate();
    }


    /// <summary>
    /// RePopulate the activity with new data from db. Clear any cache.
    /// </summary>
    public void
    RePopulate()
    {
      Tclog.D(TAG+"/RePopulate", "v");
      SetCurrob(CompanySet.GetActiveCompany());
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

      if(IsAcS())
      {
        Tclog.D(meth, "s found");

        // An "offsync" start keeps the exclusion from the previous call. Any other start replaces
        // it with the caller's pass field, which may be null.
        if(!ac.Equals("offsync"))
        {
          excludekey = httpResp.PopPassFieldValue("excludekey");
          if(excludekey!=null)
            Tclog.D(meth, "excludekey="+excludekey);
        }

        SetResponse(httpResp, this);
        return true;
      }

      if(ac.StartsWith("row-"))
      {
        Tclog.D(meth, "found "+ac);

        // Example: ac "row-3" splits into "row" and "3" and selects itemList[3], the fourth row of
        // the last rendered list.
        int rowno = int.Parse(ac.Split('-')[1]);
        Company  ob = itemList[rowno];
        httpResp.AddPassField("action", "rowclick");
        httpResp.AddPassField("company", ob.GetMapKey());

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
      Tclog.D(TAG+"/TplCall", "param="+param);

      string res;
      if(TplCallBase(param, out res))
        return res;

      if(param.Equals("cid"))
        return CompanySet.GetActiveCompany().GetHedStr();

      if(param.Equals("title"))
        return S.GetMessage("#search", "#company");

      if(param.Equals("rowlist"))
      {
        itemList = new List<Company>();
        // Starts at -1 so that the first "item-vrowno" call in the item template moves to index 0.
        itemix   = -1;

        foreach(Company company in CompanySet.GetInstance().GetList())
        {
          if(excludekey==null || !excludekey.Equals(company.GetMapKey()))
            itemList.Add(company);
        }

        StringBuilder sb = new StringBuilder();

        for(int ix=0; ix<itemList.Count; ix++)
          sb.Append(ActivityManager.tplManager.GetTemplateResp(ITEMID+".html", this));

        return sb.ToString();
      }

      if(param.StartsWith("item-"))
      {
        if(param.Equals("item-vrowno"))
        {
          // The item template must call this before "item-rowno" and "item-cid", because this is
          // the only place that moves to the next row. Indexes 0, 1, 2 give "0", "1", "0".
          itemix++;
          return itemix%2!=0? "1": "0";
        }

        if(param.Equals("item-rowno"))
          return itemix.ToString();

        if(param.Equals("item-cid"))
        {
          Company company = itemList[itemix];
          // The active company, compared by map key, gets a check mark appended.
          return company.GetMapKey().Equals(CompanySet.GetActiveCompany().GetMapKey())?
            company.GetHedStr()+" &#10003;": company.GetHedStr();
        }
      }

      return "";
    }
  }
}
