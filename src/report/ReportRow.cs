/*
 * Base row of a report, holding the account, voucher or entry it shows and the debit and credit
 * amounts that Sum or the report sets after construction.
 */
using draterel.data;

namespace draterel.report
{
    public abstract class ReportRow
    {
        private int index;
        private readonly IReportob reportob;
        public readonly int rowtype;
        private readonly Account account;
        private readonly Voucher voucher;
        private readonly Entry entry;
		/// <summary>
		/// even and index are read from the report at construction, so ToggleEven must run before a
		/// row is built for its shading to apply.
		/// </summary>
		private readonly bool even;
		private long debit;
        private long credit;

        public ReportRow(IReportob reportob, int rowtype, Account account, Voucher voucher, Entry entry)
        {
            this.reportob = reportob;
            this.rowtype = rowtype;
            this.account = account;
            this.voucher = voucher;
            this.entry = entry;
			even = reportob.IsEven();
			index = reportob.Nextindex();
        }

        /// <summary>
        /// After RowsEnd the index is the list position, so this is true for the first row in the
        /// list.
        /// </summary>
        public virtual bool IsFirstEntry()
        {
            return index == 0;
        }

        public virtual bool IsEven()
        {
            return even;
        }
		
		public virtual int GetIndex()
        {
			return index;
        }

        public virtual Account GetAccount()
        {
            return account;
        }

        public virtual Voucher GetVoucher()
        {
            return voucher;
        }

        public virtual Entry GetEntry()
        {
            return entry;
        }

        public virtual long GetDebit()
        {
            return debit;
        }

        public virtual long GetCredit()
        {
            return credit;
        }

        /// <summary>
        /// Debit minus credit, e.g. 130 and 40 give 90; a row with more credit than debit gives a
        /// negative value.
        /// </summary>
        public virtual long GetBalance()
        {
            return debit - credit;
        }

        public virtual void SetDebit(long debit)
        {
            this.debit = debit;
        }

        public virtual void SetCredit(long credit)
        {
            this.credit = credit;
        }

        public virtual IReportob GetReportob()
        {
            return reportob;
        }

        public void SetIndex(int index)
        {
            this.index = index;
        }
    }
}
