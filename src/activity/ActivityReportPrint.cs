/*
 * Handles the output actions for a report supplied through SetReport: printing, saving to the
 * report folder, CSV export and copying to the clipboard. Template calls are answered first by the
 * base class, then by ActivityReportCommon, and otherwise by "content", which returns the report's
 * content. Unlike the ledger and trial balance activities, ProcessReq here does not pass actions
 * to arc.ProcessReq.
 */
using draterel.data;
using draterel.http;
using draterel.report;
using draterel.util;

namespace draterel.activity;

public class ActivityReportPrint : ActivityBase, IActivityob, ITplCall
{
    public const string ID = "acrprint";
    private static readonly string TAG = "ActivityReportPrint";

    private readonly ActivityReportCommon arc;

    /// <summary>
    /// Reads through arc, so SetReport must have been called before any action or template call
    /// uses it.
    /// </summary>
    private IReportob Reportob { get { return arc.Reportob; } }

    //====
    public ActivityReportPrint() : base(ID, "acreport", "report")
    {
        SetActivity(this);
        arc = new ActivityReportCommon(this);
        this.RePopulate();
    }

    //====
    public void RePopulate()
    {
        Tclog.D(TAG + "/RePopulate", "v");
    }

    //====
    public override IDataob GetDbDataob()
    {
        return CompanySet.GetInstance().Get(GetCurrob().GetMapKey());
    }

    //====
    public override bool ProcessReq(string callerid, HttpReq httpReq, HttpResp httpResp, string ac)
    {
        string TAG2 = TAG + "/ProcessReq";
        this.ac = ac;
        Tclog.D(TAG2, "ac=" + ac);

        // first check base.ProcessReq for ac handling in baseclass
        if (base.ProcessReq(callerid, httpReq, httpResp, ac)) return true;

        if (IsAcS())
        {
            SetResponse(httpResp, this);
            return true;
        }

        if (ac.Equals("bprint"))
        {
            // The true argument and the false argument in "bsave" make the two WritePrintFile
            // calls differ. The returned path is opened with Tcsystem.StartByAssoc.
            Tcsystem.StartByAssoc(Reportob.WritePrintFile(true));
            SetResponse(httpResp, this);
            return true;
        }

        if (ac.Equals("bsave"))
        {
            string filename = Reportob.WritePrintFile(false);
            // Opens the report directory from AppConfig, passing the name of the file just
            // written.
            Tcsystem.OpenFolder(AppConfig.repDirStr, filename);
            SetResponse(httpResp, this);
            return true;
        }

        if (ac.Equals("bcsv"))
        {
            Tcsystem.StartByAssoc(Reportob.WriteCsvFile());
            SetResponse(httpResp, this);
            return true;
        }

        if (ac.Equals("bclbrd"))
        {
            Reportob.CopyToClipboard();
            // Adds an info message built from these keys so the user sees the copy was done.
            AddInfo(new string[] { "csv", "#copytocb" });
            SetResponse(httpResp, this);
            return true;
        }

        return AcNotFound(httpResp);
    }

    //====
    public string TplCall(string param)
    {
        Tclog.T(TAG + "/TplCall", "param=" + param);
        string result;

        if (TplCallBase(param, out result)) return result;

        result = arc.TplCall(param);
        if (result != null) return result;

        if (param.Equals("content")) return Reportob.GetContent();

        return "";
    }

    //====
    public void SetReport(IReportob ob)
    {
        string TAG2 = TAG + "/SetReport";
        // Stores the report in the shared common object and then logs its file name. This assumes
        // ob has an Rparam.
        arc.SetReport(ob);
        Tclog.D(TAG2, "report=" + Reportob.GetRparam().GetFilename());
    }

    //====
    public override bool Help(HttpReq httpReq, HttpResp httpResp)
    {
        Tclog.D(TAG + "/Help", "v");
        base.Help(httpReq, httpResp);
        return true;
    }

    //====
    public override bool Refresh(HttpReq httpReq, HttpResp httpResp)
    {
        Tclog.D(TAG + "/Refresh", "v");
        base.Refresh(httpReq, httpResp);
        return true;
    }
}
