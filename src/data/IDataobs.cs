/*
 * Declares two contracts with no implementation here: IDataob for one record, with members for
 * copying, comparison with another record, index-based view fields, error messages and text lines
 * in save, CSV, update and restore forms, and IDataobSet for a keyed collection of IDataob values
 * with first, last, forward and backward lookup by key.
 */
using System.Collections.Generic;

namespace draterel.data;

public interface IDataob
{
    IDataob GetCopy();
    IDataob GetCopy(Company company);
    void SetFrom(IDataob dataob);
    string GetSortKey();
    string GetMapKey();
    bool IsOld();
    /// <summary>
    /// The int vi is the one index shared by the view value, label and data members, and
    /// SetViewValue reports a bool result.
    /// </summary>
    string GetViewValue(int vi);
    string GetViewLabel(int vi);
    bool SetViewValue(int vi, string value);
    string GetDataValueVi(int vi);
    bool IsModified(IDataob otherob);
    bool IsOk();
    List<string> ErrorGetMessages();
    string GetErrorMessages();
    void ToLog();
    string[] GetFieldNames();
    Company GetParentCompany();
    string[] GetViewFieldNames();
    string[] GetSaveValues();
    string[] GetCsvValues();
    string GetCsvLine();
    string GetSaveLine();
    string GetUpdateLine();
    string GetRestoreLine();
    void ParseDataLine(string line);
    void ToLog(IDataob ob, string mess);
    void ToLog(IDataob ob, string mess, bool d);
    int GetIndex();
    void SetIndex(int index);
    void SetParentCompany(Company company);
    string GetViewFieldNo( IDataob dataob, string fieldname);

    void SaveCopyToDb();
    void SetValueByName(string fieldName, string value);
}
public interface IDataobSet
{
    void PutActivity(IDataob dataob);
    void PutActivityNoError(IDataob dataob);
    
    void PutPop(IDataob dataob);
    IDataob Get(string key);
    List<IDataob> GetList();
    void ToLog();
    IDataob Fst();
    IDataob Lst();
    /// <summary>
    /// Lookup takes a key string rather than an IDataob, and each direction has a separate noloop
    /// member beside it.
    /// </summary>
    IDataob Fwd(string key);
    IDataob Fwdnoloop(string key);
    IDataob Bwd(string key);
    IDataob Bwdnoloop(string key);
    bool IsFirst(IDataob dataob);
    bool IsLast(IDataob dataob);
    bool IsEmpty();
    Company GetParentCompany();
    bool IsReverseOrder();
}
