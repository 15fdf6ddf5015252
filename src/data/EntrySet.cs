using System;
using System.Collections.Generic;


namespace draterel.data
{
    /// <summary>
    /// The collection of Entry objects for one company.
    /// </summary>
    public class EntrySet : BaseDataobSet, IDataobSet
    {
        private const string TAG = "EntrySet";

        public static readonly byte DT = (byte)92;


        /* constructor */
        public EntrySet(Company company) : base(BaseDataob.DOTYPE_ENTRY, company)
        {
        }



        /**
	     * get a copy of myself and all entries
	     */
        public EntrySet GetCopy()
        {
            return GetCopy(GetParentCompany());
        }

        public EntrySet GetCopy(Company company)
        {
            return (EntrySet)GetCopy(company, this, new EntrySet(company));
        }

        /**
	     * add entry and set flag for activity check
	     * @param entry
	     */
        public void Insert(Entry entry)
        {
            Tclog.D("EntrySet/insert", "x");
            // Sorts after every insert so the list order always follows the sort keys.
            PutActivityNoError(entry);
            Sort();
        }

        /**
         * reset the eonum and renumber for save
         */
        public override void Renumber()
        {
            String TAGG = "EntrySet/renumber";
            Tclog.D(TAGG, "x");

            List<IDataob> entryList = GetList();

            int i = 0;      /* entry number */

            foreach (IDataob dataob in entryList)
            {
                i++;
                Entry entry = (Entry)dataob;
                entry.SetEonum(i);
            }
            ToLog();
            Tclog.D(TAGG, "-");         /* logging */
        }

        public override void SetDerivedFields()
        {
        }
    }
}
