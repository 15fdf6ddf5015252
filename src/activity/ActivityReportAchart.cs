/*
 * Shows a built chart-of-accounts report and lets a clicked row open its account. Shared report
 * actions and placeholders go to the ActivityReportCommon instance, which holds the report that
 * ActivityReport hands over before forwarding here. The rowlist placeholder walks the report rows,
 * setting achartRow for each and rendering the item template. The item- placeholders read that
 * field, so they only give row data during that loop.
 */
namespace draterel.activity
{
    using draterel.data;
    using draterel.http;
    using draterel.report;
    using draterel.util;

    public class ActivityReportAchart : ActivityBase, IActivityob, ITplCall
    {
        /// <summary>
        /// Owns the common report handling; the report is stored there and read back through
        /// Reportob.
        /// </summary>
        private readonly ActivityReportCommon arc;
        private int itemix;
        /// <summary>
        /// Row being rendered in the rowlist loop, or the row last clicked.
        /// </summary>
        private AchartRow achartRow;
        private IReportob Reportob { get => arc.Reportob; }

        private static readonly string TAG = "ActivityReportAchart";

        public const string ID = "acrachart";
        public const string ITEMID = "acrachart-item";

        public ActivityReportAchart() : base("acrachart", "acreport", "report")
        {
            SetActivity(this);
            this.arc = new ActivityReportCommon(this);
            RePopulate();
        }

        public void RePopulate()
        {
            Tclog.D(TAG + "/RePopulate", "v");
        }

        public override IDataob GetDbDataob()
        {
            Rparam rparam = (Rparam)GetCurrob();
            return CompanySet.GetInstance().Get(rparam.GetMapKey());
        }

        /// <summary>
        /// Order of handling: the base, then the shared report actions, then s, which only renders.
        /// </summary>
        public override bool ProcessReq(string callerid, HttpReq httpReq, HttpResp httpResp, string ac)
        {
            string TAGx = TAG + "/ProcessReq";
            this.ac = ac;
            Tclog.D(TAGx, "ac=" + ac);
            if (base.ProcessReq(callerid, httpReq, httpResp, ac))
            {
                return true;
            }
            if (arc.ProcessReq(callerid, httpReq, httpResp, ac))
            {
                return true;
            }
            if (IsAcS())
            {
                SetResponse(httpResp, this);
                return true;
            }

            // In row-N, N indexes the report rows. The row's account key is passed with action
            // rowclick to acaccount, which is entered with ret-asa and comes back with return.
            if (ac.StartsWith("row-"))
            {
                Tclog.D(TAGx, "found " + ac);
                int ix = int.Parse(ac.Split('-')[1]);
                this.achartRow = (AchartRow)this.Reportob.GetRows()[ix];
                var account = achartRow.GetAccount();
                httpResp.AddPassField("action", "rowclick");
                httpResp.AddPassField("account", account.GetMapKey());
                ActivityManager.Forward(ID, httpReq, httpResp, new ActivityManager.Caller("acaccount", "ret-asa", "return"));
                return true;
            }
            return AcNotFound(httpResp);
        }

        public string? TplCall(string param)
        {
            string TAGx = TAG + "/TplCall";
            Tclog.T(TAGx, "param=" + param);
            if (TplCallBase(param, out string? str))
                return str;

            str = arc.TplCall(param);
            if (str != null)
                return str;
            if (param.Equals("rowlist"))
            {
                var sb = new System.Text.StringBuilder();
                itemix = 0;
                for (; itemix < Reportob.GetRows().Count; ++itemix)
                {
                    Tclog.D(TAGx, "itemix=" + itemix);
                    achartRow = (AchartRow)Reportob.GetRows()[itemix];
                    sb.Append(ActivityManager.tplManager.GetTemplateResp(ActivityReportAchart.ITEMID + ".html", this));
                }
                return sb.ToString();
            }
            // With no current row this falls through and ends as an empty string.
            if (param.Equals("item-rowno"))
            {
                if (achartRow != null)
                    return Tcint.GetStr(achartRow.GetIndex());
            }
            // Returns 0 for even rows and 1 for odd rows.
            if (param.Equals("item-vrowno"))
            {
                if (achartRow.IsEven())
                {
                    return "0";
                }
                return "1";
            }
            if (param.Equals("item-aname"))
            {
                return achartRow.GetPrintName();
            }
            if (param.Equals("item-pl"))
            {
                return achartRow.GetMargin() + "";
            }
            return "";
        }

        public override ActivityReportCommon? GetArc()
        {
            return this.arc;
        }

        public override bool Help(HttpReq httpReq, HttpResp httpResp)
        {
            Tclog.D(TAG + "/Help", "v");
            base.Help(httpReq, httpResp);
            return true;
        }

        public override bool Refresh(HttpReq httpReq, HttpResp httpResp)
        {
            Tclog.D(TAG + "/Refresh", "v");
            base.Refresh(httpReq, httpResp);
            return true;
        }
    }
}
