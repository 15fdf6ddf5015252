/*
 * Declares IReportob with no implementation here: Run, an integer format with setter and getter,
 * writers for print, view and CSV output that return strings, plus access to rows, Rparam, a
 * VoucherSet and money formatting of a long.
 */
using System.Collections.Generic;
using draterel.data;

namespace draterel.report;

public interface IReportob
{
    void Run();
    void SetRformat(int rformat);
    int GetRformat();
    string WritePrintFile(bool openPrintDialog);
    string WriteViewFile(http.HttpResp httpResp);
    string WriteCsvFile();
    string GetHtmlFpath();
    string GetRepFolder();
    string GetContent();
    string GetCsvFpath();
    string GetSaveFpath();
    string GetSaveMimeType();
    string GetBaseFileName();
    void CopyToClipboard();

    bool IsCsv();
    bool IsPrint();
    bool IsView();
    List<ReportRow> GetRows();
    Rparam GetRparam();
    void InitCompany(Rparam rparam);
    void ResetDateRange();
    int Nextindex();
    bool IsEven();
    string GetMoney(long x);
    VoucherSet GetVoucherSet();
}
