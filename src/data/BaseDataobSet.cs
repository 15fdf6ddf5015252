/*
 * Holds the records of one kind for one parent company in a Tcset; most methods forward straight
 * to it, adding logging, validity checks or re-sorting. Save and Del keep the order by sorting
 * after a new key is added or a record is removed. Reset runs the subclass Renumber, resets and
 * re-sorts the set, then recomputes derived fields through SetDerivedFields once the order is
 * final. AddSaveLines and ExportCsv turn every record into save or CSV lines.
 */
using System;
using System.Collections.Generic;
using draterel.util;

namespace draterel.data
{
    public abstract class BaseDataobSet
    {
        private const string TAG = "BaseDataobSet";
        private readonly Tcset set;

        private readonly int dotype;
        private Company parentCompany;

        public BaseDataobSet(int dotype, Company company)
        {
            this.dotype = dotype;
            parentCompany = company;
            set = new Tcset();
        }

        public abstract void Renumber();
        public abstract void SetDerivedFields();

        public void SetReverseOrder(bool b)
        {
            set.SetReverseOrder(b);
        }

        ////////// Set methods

        public IDataobSet GetCopy(Company company, IDataobSet fromSet, IDataobSet toSet)
        {
            List<IDataob> list = fromSet.GetList();
            for (int i = 0; i < list.Count; i++)
            {
                toSet.PutPop(list[i].GetCopy(company));
            }
            return toSet;
        }

        /// <summary>
        /// put and update activity ptrs
        /// </summary>
        public void PutActivity(IDataob dataob)
        {
            if (dataob.IsOk())
            {
                set.PutActivity(dataob);
            }
            else
            {
                Tclog.E(TAG + "/put", "error in dataob ");
            }
        }

        /// <summary>
        /// Stores without the IsOk check, for records that must be kept even when invalid.
        /// </summary>
        public void PutActivityNoError(IDataob dataob)
        {
            set.PutActivity(dataob);
        }

        public void PutPop(IDataob dataob)
        {
            set.PutPop(dataob);
        }
        public IDataob Get(string key)
        {
            return set.Get(key);
        }
        /// <summary>
        /// Sorts only when something was removed; a missing key returns null with no re-sort.
        /// </summary>
        public virtual IDataob Del(string key)
        {
            IDataob deleted = set.Del(key);
            if (deleted != null)
            {
                Sort();
            }
            return deleted;
        }

        public void KeyChange(string oldKey)
        {
            set.KeyChange(oldKey);
        }

        public int GetSize()
        {
            return set.Size();
        }
        public List<IDataob> GetList()
        {
            return set.GetList();
        }
        /// <summary>
        /// Appends to the caller's list, one save line per record in the set's current order.
        /// </summary>
        public void AddSaveLines(List<string> lines)
        {
            string TAG = BaseDataobSet.TAG + "/addSaveLines";
            List<IDataob> list = set.GetList();
            for (int i = 0; i < list.Count; i++)
            {
                IDataob dataob = list[i];
                lines.Add(dataob.GetSaveLine());
            }
            Tclog.D(TAG, "added " + list.Count + " " + BaseDataob.GetDotypeName(dotype) + " lines");
        }
        /// <summary>
        /// A new key is put and then sorted into place; an existing key is replaced without
        /// re-sorting, since its position is assumed unchanged.
        /// </summary>
        public void Save(IDataob dataob)
        {
            if (Get(dataob.GetMapKey()) == null)
            {
                PutActivity(dataob);
                Sort();
            }
            else
            {
                PutActivity(dataob);
            }
        }

        public void Sort()
        {
            string TAG = BaseDataobSet.TAG + "/sort";
            set.Sort();
            Tclog.D(TAG, "sorted " + BaseDataob.GetDotypeName(dotype) + " " + set.Size() + " lines");
            set.ToLog();
        }
        /// <summary>
        /// Renumber and re-sort
        /// </summary>
        public void Reset()
        {
            Tclog.D(BaseDataobSet.TAG + "/reset", "x");
            string TAG = BaseDataobSet.TAG + "/reset";
            Renumber();
            set.Reset();
            set.Sort(); // assumes the field being changed is the sort ordering field
            SetDerivedFields();
            set.ToLog();
            Tclog.D(TAG, "-");

        }
        public void Clear()
        {
            set.Clear();
        }
        /// <summary>
        /// Copies the other set's records in, then sets the given company on every record now held,
        /// including records that were here before.
        /// </summary>
        public void PutAll(BaseDataobSet baseSet, Company pCompany)
        {
            this.set.PutAll(baseSet.set);
            this.parentCompany = pCompany;
            List<IDataob> list = set.GetList();
            for (int i = 0; i < list.Count; i++)
            {
                list[i].SetParentCompany(pCompany);
            }
        }

        /// <summary>
        /// Writes one CSV line per record to the report directory, opens that folder, and returns
        /// the full path.
        /// </summary>
        public virtual string ExportCsv(string fname)
        {
            string TAG = BaseDataobSet.TAG + "/ExportCsv";
            string fpath = AppConfig.repDirStr + Tcp.DS + fname;
            List<string> lines = new List<string>();
            foreach (IDataob dataob in GetList())
            {
                lines.Add(dataob.GetCsvLine());
            }
            Tcfile.WriteLines(fpath, lines, false);
            Tclog.D(TAG, "wrote " + fpath);
            Tcsystem.OpenFolder(AppConfig.repDirStr, fpath);
            return fpath;
        }

        public void ToLog()
        {
            set.ToLog();
        }
        public IDataob Fst()
        {
            return set.Fst();
        }
        public IDataob Lst()
        {
            return set.Lst();
        }
        public IDataob Fwd(string key)
        {
            return set.Fwd(key);
        }
        public IDataob Fwdnoloop(string key)
        {
            return set.Fwdnoloop(key);
        }

        public IDataob Bwd(string key)
        {
            return set.Bwd(key);
        }
        public IDataob Bwdnoloop(string key)
        {
            return set.Bwdnoloop(key);
        }

        public bool IsFirst(IDataob dataob)
        {
            return set.IsFirst(dataob);
        }
        public bool IsLast(IDataob dataob)
        {
            return set.IsLast(dataob);
        }

        public bool IsEmpty()
        {
            return set.Size() == 0;
        }
        public Company GetParentCompany()
        {
            return this.parentCompany;
        }

        public void SetLimitDebug(bool b)
        {
            set.SetLimitDebug(b);
        }

        // for debugging
        public bool IsReverseOrder()
        {
            return set.IsReverseOrder();
        }
    }

}
