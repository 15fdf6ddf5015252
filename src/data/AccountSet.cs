/*
 * Holds a company's chart of accounts as one ordered list of group headers and accounts, and
 * derives structure and balances from that order. Structure comes first: Renumber assigns sort
 * numbers and SetDerivedFields carries section groups, levels and parent numbers down the list.
 * For reports, AddEntries attaches voucher entries to accounts, then CalcCbalances adds the
 * entries in the report's date range to the opening amounts, then CalcGroupBalances rolls account
 * totals up into the open group headers. Each step reads what the previous one wrote, so the calls
 * must come in that order. SetOpeningBalances runs the first two steps on an earlier company to
 * carry its closing balances forward, and ImportCsv builds and checks a whole replacement set
 * before swapping it in.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace draterel.data {
	public class AccountSet : BaseDataobSet, IDataobSet {
		public static readonly byte DT = 55;

		// constructors

		private const String TAG = "AccountSet";

		/// <summary>
		/// The base set is told it holds account dataobs and is owned by the given company.
		/// </summary>
		public AccountSet(Company company) : base(BaseDataob.DOTYPE_ACCOUNT, company) {
		}

		// setters and getters

		public AccountSet GetCopy() {
			// Copies into the same owning company as this set.
			return GetCopy(GetParentCompany());
		}

		public AccountSet GetCopy(Company company) {
			// A new empty set owned by the target company is passed in as the destination of the
			// copy.
			return (AccountSet) GetCopy(company, this, new AccountSet(company));
		}

		/// <summary>
		/// Callers in this class treat a null result as an unknown key.
		/// </summary>
		public Account GetAccount(string key) {
			return (Account) Get(key);
		}

		// methods

		public void Insert(Account account) {
			Tclog.D("AccountSet/insert", "x");
			PutActivity(account);
			// Sorting after each insert keeps list order, which the level and parent logic depends
			// on, correct.
			Sort();
		}

		public void Replace(AccountSet accountSet, Company pcompany) {
			Clear();
			// Clearing first means the result holds only the other set's accounts, attached to
			// pcompany.
			PutAll(accountSet, pcompany);
		}

		public void ResetToEmpty() {
			string tm = "AccountSet/resetToEmpty";
			Tclog.D(tm, "x");
			// The kept accounts are collected first because Clear empties the very list being
			// iterated.
			List<Account> savedAccounts = new List<Account>();
			foreach (Account account in GetList()) {
				// Only rows that carry a section group assignment survive, and the rest of the
				// chart is dropped.
				if (account.GetAsg() != Account.ASG_NONE) {
					savedAccounts.Add(account);
				}
			}
			Clear();
			foreach (var account in savedAccounts) {
				PutPop(account);
			}
			// Renumbering afterwards makes the survivors' sort numbers contiguous again.
			Renumber();
			Tclog.D(tm, "-");
		}

		public void ReformatAnum() {
			string tm = "AccountSet/ReformatAnum";
			Tclog.D(tm, "x");
			foreach (Account account in GetList()) {
				// Writing the value back through the setter reapplies the setter's anum formatting
				// to the current value.
				account.SetAnum(account.GetAnum()); // reformat the anum
			}
			Reset();
			Tclog.D(tm, "-");
		}

		/////////////// renumber

		public override void Renumber() {
			string tm = "AccountSet/renumber";
			Tclog.D(tm, "x");
			List<IDataob> dataobs = GetList(); // vector size is valid (!)
			// Sort numbers run 10, 20, 30, … in list order, so three rows get 10, 20 and 30,
			// leaving nine unused numbers between neighbours.
			var num = 10;
			for (var i = 0; i < dataobs.Count; i++) {
				var account = (Account) dataobs[i];
				account.SetAsnum(num);
				num += 10;
			}
			Tclog.D(tm, "-");
		}

		/////////////// setDerivedFields

		public override void SetDerivedFields() {
			string tm = "AccountSet/setDerivedFields";
			Tclog.D(tm, "x");
			List<IDataob> dataobs = GetList(); // vector size is valid (!)
			Account groupheaderAccount = null;
			// Indexed by level, this holds the sort number of the most recent group header seen at
			// each level.
			var groupheaderAsnums = new int[Account.MAXLEVEL + 1];
			int asg = 0;
			for (var i = 0; i < dataobs.Count; i++) {
				var account = (Account) dataobs[i];
				// A nonzero asg starts a new section, and every following row inherits it as csg
				// until the next nonzero asg. For example, a header with asg 2 followed by
				// accounts with asg 0 gives all of them csg 2.
				if (account.GetAsg() != 0) {
					asg = account.GetAsg();
				}
				account.SetCsg(asg);
				if (account.IsTypeGroupheader()) {
					groupheaderAccount = account;
					// groupheader asnums by level
					groupheaderAsnums[account.GetAlevel()] = account.GetAsnum();
				} else if (account.IsTypeAccount()) {
					// An account takes the most recently seen header as its parent and adopts that
					// header's level, so it expects a header somewhere before it in list order.
					account.SetPasnum(groupheaderAccount.GetAsnum());
					account.SetAlevel(groupheaderAccount.GetAlevel());
				} else {
					// Other rows get as parent the last header recorded at their own level.
					account.SetPasnum(groupheaderAsnums[account.GetAlevel()]);
				}
			}
			Tclog.D(tm, "-");
		}

		public String GetNextFreeAnum(Account currentAccount) {
			string tm = "AccountSet/getNextFreeAnum";
			// Charts without numeric account numbers get no suggestion.
			if (!currentAccount.GetParentCompany().IsCanumeric()) {
				return "";
			}
			Tclog.D(tm, "currentAccount=" + currentAccount.GetMapKey());
			if (currentAccount.IsTypeAccount()) {
				// On an account, the search starts just after its own number.
				return GetNextFreeAnum(draterel.util.Tcint.GetInt(currentAccount.GetAnum()));
			}
			// On a header or other row, the nearest account at or after it is used.
			var account = GetFwd(currentAccount, 'A');
			if (account == null) {
				return "";
			}
			if (account.IsTypeAccount()) {
				// return the first account before the found one
				return GetNextFreeAnum(draterel.util.Tcint.GetInt(account.GetAnum()) - 10);
			}
			// If no account follows, the nearest account at or before the current row is used
			// instead.
			account = GetBwd(currentAccount, 'A');
			return account.IsTypeAccount() ? GetNextFreeAnum(draterel.util.Tcint.GetInt(account.GetAnum())) : ("");
		}

		/// <summary>
		/// Tries the nine numbers after xanum, formatted for this company. For example, 1200 gives
		/// 1201 to 1209. It returns the first one not already a key in the set, or "" if all nine
		/// are taken.
		/// </summary>
		String GetNextFreeAnum(int xanum) {
			for (var i = 1; i < 10; i++) {
				var anumStr = draterel.util.Tcint.GetStr(xanum + i);
				var anum = Account.GetProperAnum(GetParentCompany(), 'A', anumStr);
				if (Get(anum) == null) {
					return anum;
				}
			}
			return "";
		}

		/// <summary>
		/// The walk starts with the given account itself, so a matching start is returned directly.
		/// It returns null once the first row is reached without a match.
		/// </summary>
		public Account GetBwd(Account account, char atype) {
			string tm = "AccountSet/getBwd";
			Tclog.D(tm, "x");
			Account currentAccount = account;
			while (true) {
				if (currentAccount.GetAtype() == atype) {
					Tclog.D(tm, "found " + currentAccount.GetMapKey());
					return currentAccount;
				}
				if (IsFirst(currentAccount)) {
					return null;
				}
				currentAccount = (Account) Bwd(currentAccount.GetMapKey());
				Tclog.D(tm, "next " + currentAccount.GetMapKey());
			}
		}

		/// <summary>
		/// Mirrors GetBwd toward the end of the list, starting with the given account and returning
		/// null at the last row.
		/// </summary>
		public Account GetFwd(Account account, char atype) {
			string tm = "AccountSet/getFwd";
			Tclog.D(tm, "x");
			Account currentAccount = account;
			while (true) {
				if (currentAccount.GetAtype() == atype) {
					Tclog.D(tm, "found " + currentAccount.GetMapKey());
					return currentAccount;
				}
				if (IsLast(currentAccount)) {
					return (null);
				}
				currentAccount = (Account) Fwd(currentAccount.GetMapKey());
				Tclog.D(tm, "next " + currentAccount.GetMapKey());
			}
		}

		/// <summary>
		/// Walks back from the account itself to the nearest group header at level tlevel or
		/// shallower. If the first row is reached, that row is returned without testing its type or
		/// level.
		/// </summary>
		public Account GetParent(Account account, int tlevel) {
			string tm = "AccountSet/getParent";
			Tclog.D(tm, "x");
			Account currentAccount = account;
			while (!IsFirst(currentAccount)) {
				if (currentAccount.GetAtype() == 'G' && currentAccount.GetAlevel() <= tlevel) {
					Tclog.D(tm, "found " + currentAccount.GetMapKey());
					return currentAccount;
				}
				currentAccount = (Account) Bwd(currentAccount.GetMapKey());
				Tclog.D(tm, "next " + currentAccount.GetMapKey());
			}
			return currentAccount;
		}

		public String GetAspec(int aspecType) {
			// Built on each call, so that it follows every change to the accounts.
			var aspecsAnums = new String[Account.aspec_dataoptions.Length];
			foreach (Account account in GetList()) {
				if (account.GetAspec() != Account.ASPEC_NOTHING) {
					aspecsAnums[account.GetAspec()] = account.GetAnum(); // probably has no harm
				}
			}
			return aspecsAnums[aspecType];
		}

		// actions when opening a new PC

		/// <summary>
		///   setOpeningBalances
		/// </summary>
		/// <param name="fromCompany"> null: from a new company </param>
		public void SetOpeningBalances(Company fromCompany) {
			string tm = "AccountSet/setOpeningBalances";
			Tclog.D(tm, "x current=" + GetParentCompany().GetMapKey() + " from=" + (fromCompany == null ? "null" : fromCompany.GetMapKey()));
			// reset all to 0
			foreach (Account account in GetList()) {
				account.SetAdebit(0);
				account.SetAcredit(0);
			}
			if (fromCompany == null) {
				Tclog.D(tm, "new id -> all zero");
				// leave all to 0, except earnings, which will be recalculated next year in any case
				return;
			}
			// The earlier company's trial-balance report parameters are reused, with their end
			// date moved to 31 December of that company's year, which changes fromCompany's stored
			// rparam.
			Rparam rparam = (Rparam) fromCompany.GetRparamSet().Get(Rparam.GetMapKey(Rparam.RID_TBALANCE));
			rparam.SetRedate(draterel.util.Tcdate.GetDateYMD(fromCompany.GetCyear(), 12, 31)); // end of financial year
			AccountSet fromAccountSet = fromCompany.GetAccountSet();
			// Entries must be attached before balances are computed, because CalcCbalances reads
			// each account's entry set.
			fromAccountSet.AddEntries(fromCompany.GetVoucherSet());
			fromAccountSet.CalcCbalances(rparam, fromCompany.GetVoucherSet());
			// update the incoming balances
			foreach (Account account in GetList()) {
				if (!account.IsTypeAccount()) {
					continue;
				}
				// Accounts are matched across companies by account number only.
				var fromAccount = fromAccountSet.GetAccount(account.GetAnum());
				if (fromAccount == null) {
					Tclog.D(tm, "cannot find " + account.GetMapKey() + " -> skipped");
					// can't find anum -> leave it as 0
				} else if (account.GetCsg() == Account.ASG_ASSET) {
					Tclog.D(tm, "asset " + account.GetAnum());
					// Assets carry their closing balance in as a debit.
					account.SetAdebit(fromAccount.GetCbalance());
					account.SetAcredit(0);
				} else if (account.GetCsg() == Account.ASG_LIABILITY) {
					Tclog.D(tm, "liability " + account.GetAnum());
					if (account.GetAspec() == Account.ASPEC_REARNINGS) {
						Tclog.D(tm, "rearnings");
						// now rearnings = earnings + rearnings, and earnings is (necessarily) 0 (until next voucher)
						var earningsAccount = fromAccountSet.GetAccount(fromAccountSet.GetAspec(Account.ASPEC_EARNINGS));
						if (earningsAccount != null) {
							// should always be TRUE
							account.SetAdebit(0);
							// Retained earnings absorb last year's earnings, negated into a
							// credit. For example, balances of -300 and -200 give a credit of 500.
							account.SetAcredit(-(fromAccount.GetCbalance() + earningsAccount.GetCbalance()));
						}
					} else if (account.GetAspec() == Account.ASPEC_EARNINGS) {
						Tclog.D(tm, "earnings");
						// now rearnings = earnings + rearnings, and earnings is (necessarily) 0 (until next voucher)
						account.SetAdebit(0);
						account.SetAcredit(0);
					} else {
						Tclog.D(tm, "normal");
						account.SetAdebit(0);
						// Other liabilities carry the negated closing balance as a credit, so a
						// balance of -700 becomes a credit of 700.
						account.SetAcredit(-fromAccount.GetCbalance());
					}
				} else {
					// income statement -> 0
					Tclog.D(tm, "incomest " + account.GetAnum());
					// Accounts in income-statement sections restart at zero.
					account.SetAdebit(0);
					account.SetAcredit(0);
				}
			}
			foreach (Account account in GetList()) {
				if (account.IsTypeAccount() && (account.GetAdebit() != 0 || account.GetAcredit() != 0)) {
					account.ToLog();
				}
			}
			Tclog.D(tm, "-");
		}

		/// <summary>
		/// Returns the first non-empty entry account number that is not a key in this set, or null
		/// if all are found. Vouchers without an entry set are skipped.
		/// </summary>
		public String CheckEntryAnums(VoucherSet fromset) {
			string tm = "AccountSet/checkAccounts";
			Tclog.D(tm, "x");
			foreach (Voucher voucher in fromset.GetList()) {
				if (voucher.GetEntrySet() != null) {
					foreach (Entry entry in voucher.GetEntrySet().GetList()) {
						var anum = entry.GetEanum();
						if (draterel.util.Tcstr.IsNotEmpty(anum) && Get(anum) == null) {
							Tclog.D(tm, "cannot find " + entry.GetEanum());
							return entry.GetEanum();
						}
					}
				}
			}
			Tclog.D(tm, "- ok");
			return null;
		}

		/// <summary>
		/// True only when group headers carry the four assignments balance sheet, asset, liability
		/// and income statement. Assignments on non-header rows are ignored.
		/// </summary>
		public bool CheckAsgs() {
			string tm = "AccountSet/CheckAsgs";
			Tclog.D(tm, "v");
			bool bs = false;
			bool asset = false;
			bool liability = false;
			bool ebt = false;
			foreach (Account account in GetList()) {
				if (account.IsTypeGroupheader()) {
					int asg = account.GetAsg();
					if (asg != Account.ASG_NONE) {
						if (asg == Account.ASG_BALANCESHEET) {
							bs = true;
						} else if (asg == Account.ASG_ASSET) {
							asset = true;
						} else if (asg == Account.ASG_LIABILITY) {
							liability = true;
						} else if (asg == Account.ASG_INCOMESTATEMENT) {
							ebt = true;
						}
					}
				}
			}
			var ret = bs && asset && liability && ebt;
			Tclog.D(tm, "ret=" + ret);
			return ret;
		}

		public void AddEntries(VoucherSet voucherSet) {
			string tm = "AccountSet/addEntries";
			Tclog.D(tm, "x");
			foreach (Account account in GetList()) {
				if (account.IsTypeAccount()) {
					// Clearing first prevents entries from being counted twice when this runs
					// again.
					account.ClearEntrySet();
				}
			}
			var count = 0;
			foreach (var dataob in voucherSet.GetList()) {
				foreach (Entry entry in ((Voucher) dataob).GetEntrySet().GetList()) {
					var account = GetAccount(entry.GetEanum());
					if (account != null) {
						account.AddEntry(entry);
						count++;
					} else {
						Tclog.D(tm, "cannot find anum=" + entry.GetEanum());
					}
				}
			}
			Tclog.D(tm, "added " + count + " entries");
		}

		/// <summary>
		///   calcCbalances: neutral (both le and bs)
		/// </summary>
		/// <param name="rparam"> </param>
		/// <param name="voucherSet"> </param>
		public void CalcCbalances(Rparam rparam, VoucherSet voucherSet) {
			string tm = "AccountSet/calcCbalances";
			Tclog.D(tm, GetParentCompany().GetMapKey() + " sdate=" + draterel.util.Tcdate.GetDateStr(rparam.GetRsdate())
			                                                       + " edate=" + draterel.util.Tcdate.GetDateStr(rparam.GetRedate()));
			foreach (Account account in GetList()) {
				// Current totals start from the opening amounts, and report lists are emptied so
				// entries from an earlier run don't linger.
				account.SetCdebit(account.GetAdebit());
				account.SetCcredit(account.GetAcredit());
				account.ClearReportLists();
			}
			DateTime sdate = rparam.GetRsdate(), edate = rparam.GetRedate();
			var n = 0;
			foreach (Account account in GetList()) {
				if (account.IsTypeAccount()) {
					var entrySet = account.GetEntrySet();
					if (entrySet != null) {
						foreach (Entry entry in entrySet.GetList()) {
							var voucher = entry.GetVoucher(voucherSet);
							bool cond = false;
							if (rparam.IsLedger()) {
								// Ledger mode takes only entries before the start date.
								cond = voucher.GetVdate().CompareTo(sdate) < 0;
							} else if (rparam.IsIncomest()) {
								// Income-statement mode takes entries from sdate to edate, both
								// ends included.
								cond = voucher.GetVdate().CompareTo(sdate) >= 0 && voucher.GetVdate().CompareTo(edate) <= 0;
							} else {
								// Any other mode, such as balance sheet or trial balance, takes
								// every entry up to and including edate.
								cond = voucher.GetVdate().CompareTo(edate) <= 0;
							}
							if (cond) {
								// A selected entry is listed for the report and its amounts are
								// added to the account's current totals.
								account.AddRepElist(entry);
								if (entry.GetEdebit() != 0) {
									account.AddCdebit(entry.GetEdebit());
								}
								if (entry.GetEcredit() != 0) {
									account.AddCcredit(entry.GetEcredit());
								}
								n++;
							}
						}
					}
				}
			}
			foreach (Account account in GetList()) {
				if (account.IsTypeAccount() && (account.GetCdebit() != 0 || account.GetCcredit() != 0)) {
					Tclog.D(tm, "anum=" + account.GetAnum() + " asnum=" + account.GetAsnum() + " cdebit=" + account.GetCdebit() + " ccredit=" + account.GetCcredit() + " balance=" + account.GetCbalance());
				}
			}
			Tclog.D(tm, "size=" + GetSize() + " n=" + n);
		}

		public void ClearReportLists() {
			Tclog.D("AccountSet/ClearReportLists", "v");
			foreach (Account account in GetList()) {
				account.ClearReportLists();
			}
		}

		public void CalcGroupBalances(Rparam rparam) {
			string tm = "AccountSet/calcGroupBalances";
			Tclog.D(tm, GetParentCompany().GetMapKey());
			var maxAlevel = Account.MAXLEVEL;
			// Each slot holds the currently open group header at that level.
			var ghAccounts = new Account[maxAlevel + 1]; // -1 <= alevel <= maxAlevel
			foreach (Account account in GetList()) {
				if (account.IsTypeGroupheader()) {
					if (account.GetAlevel() <= maxAlevel) {
						Tclog.D(tm, "G found " + account.GetAlevel() + " " + account.GetAname());
						ghAccounts[account.GetAlevel()] = account;
					}
					// A new header closes every deeper level, so later accounts are not added to
					// headers of a previous subtree. This happens even when the header itself is
					// deeper than maxAlevel and is not stored.
					for (var i = account.GetAlevel() + 1; i <= maxAlevel; i++) {
						ghAccounts[i] = null;
					}
				} else if (account.IsTypeAccount()) {
					// only accounts have debit and credit
					Tclog.D(tm, "A found " + account.GetAnum() + " " + account.GetCbalance());
					var tolevel = rparam.GetRtolevel();
					bool cprinted = false; // only one account at each level
					// Each account is added to every open header from the deepest level up to
					// level 1, so a slot at level 0 is never summed.
					for (var i = maxAlevel; i >= 1; i--) {
						var ghAccount = ghAccounts[i];
						if (ghAccount != null) {
							ghAccount.AddRepAlist(account);
							if (account.GetCdebit() != 0) {
								ghAccount.AddCdebit(account.GetCdebit());
							}
							if (account.GetCcredit() != 0) {
								ghAccount.AddCcredit(account.GetCcredit());
							}
							Tclog.D(tm, "added to level " + i + " " + ghAccount.GetCbalance());
							// Only the deepest open header at level tolevel or shallower is marked
							// for printing. For example, with headers open at levels 1 and 3 and
							// tolevel 2, both receive the totals but only the level-1 header is
							// marked.
							if (!cprinted && i <= tolevel) {
								ghAccount.SetCprint(true);
								cprinted = true;
								Tclog.D(tm, "cprint Set " + i + " " + ghAccount.GetAname());
							}
						}
					}
				} else if (account.GetAlevel() <= maxAlevel) {
					// set same line as above
					account.SetCdebit(ghAccounts[account.GetAlevel()].GetCdebit());
					account.SetCcredit(ghAccounts[account.GetAlevel()].GetCcredit());
				}
			}
			foreach (Account account in GetList()) {
				if (account.GetCdebit() != 0 || account.GetCcredit() != 0) {
					Tclog.D(tm, "anum=" + account.GetAnum() + " alevel=" + account.GetAlevelStr() + " aname=" + account.GetAname() + " asnum=" + account.GetAsnum() + " cdebit=" + account.GetCdebit()
					            + " ccredit=" + account.GetCcredit() + " balance=" + account.GetCbalance());
				}
			}
		}

		public void Pair(AccountSet compAccountSet) {
			string tm = "AccountSet/pair";
			Tclog.D(tm, "v");
			foreach (Account account in GetList()) {
				// Accounts are matched by map key, other rows by renumber key through a linear
				// search.
				var compAccount = account.IsTypeAccount() ? compAccountSet.GetAccount(account.GetMapKey()) : compAccountSet.GetAfterRenum(account.GetRenumKey());
				if (compAccount == null) {
					Tclog.D(tm, "cannot find comp for " + account.GetMapKey() + " level=" + account.GetAlevel() + " name=" + account.GetAname());
					// leave compasnum=0
				} else {
					// The partner's sort number links this row to its counterpart in the compared
					// set.
					account.SetCompasnum(compAccount.GetAsnum());
				}
			}
			Tclog.D(tm, "accountSet after pair:");
			foreach (Account account in GetList()) {
				Tclog.D(tm, account.GetAlevel() + " asnum=" + account.GetAsnum() + " index=" + account.GetIndex() + " anum=" + account.GetAnum() + " compasnum=" + account.GetCompasnum()
				            + " aname=" + account.GetAname() + " level=" + account.GetAlevel());
			}
		}

		public bool ImportCsv(draterel.activity.IActivityob activity, String fpath, VoucherSet voucherSet) {
			string tm = "AccountSet/importCsv";
			Tclog.D(tm, "x");
			List<string> lines = draterel.util.Tcfile.ReadLines(fpath);
			// Rows go into a separate set, so the company's current accounts stay untouched if any
			// check fails.
			AccountSet accountSet = new AccountSet(GetParentCompany());
			Tclog.D(tm, "processing " + lines.Count + " lines");
			var n = 0;
			foreach (var line in lines) {
				// n counts every line, including skipped ones, so the reported line numbers match
				// the file.
				n++;
				// Lines shorter than six characters and lines starting with # are skipped.
				if (line.Length >= 6 && !line.StartsWith("#")) {
					Tclog.D(tm, n + " " + line);
					var fields = draterel.util.Tcstr.Splitcsv(line);
					if (fields.Length != 7) {
						activity.AddError(new[] { "#line", n.ToString(), "#illegal" });
						Tclog.E(tm, "line " + n + " fields.Length=" + fields.Length + " line=" + line);
						return false;
					}
					// a indent(level) asg anum aname adebit acredit
					StringBuilder sb = new StringBuilder();
					sb.Append("a ");
					// Type A rows are encoded with their account number only, and other rows with
					// level and type. A group assignment of "0" is omitted. For example, the
					// fields 1,G,2,,Assets,0,0 begin "a l1|tG|g2|nAssets".
					if ("A".Equals(fields[1])) {
						sb.Append("tA|a").Append(fields[3]);
					} else {
						sb.Append("l").Append(fields[0]).Append("|t").Append(fields[1]);
					}
					if (!"0".Equals(fields[2])) {
						sb.Append("|g").Append(fields[2]);
					}
					sb.Append("|n").Append(fields[4]).Append("|d").Append(draterel.util.Tcmoney.GetLongFromView(GetParentCompany(), fields[5])).Append("|c").Append(draterel.util.Tcmoney.GetLongFromView(GetParentCompany(), fields[6]));
					Tclog.D(tm, "parseline=" + sb.ToString());
					Account account = new Account(GetParentCompany());
					account.ParseDataLine(sb.ToString());
					account.ToLog();
					if (account.IsError()) {
						// errormessages = {"line", ""+n, "errormessage"}
						activity.AddError(new[] { "#line", n.ToString(), account.GetErrorMessages() });
						return false;
					}
					// Rows are added unsorted, and the set is sorted once after all checks pass.
					accountSet.PutPop(account);
				}
			}
			if (!accountSet.CheckAsgs()) {
				activity.AddError(new[] { "#mandatory", "#header", "1-2", "#notfound" });
				return false;
			}
			// Every account number used by existing vouchers must exist in the imported chart.
			String missingEanum = accountSet.CheckEntryAnums(voucherSet);
			if (missingEanum != null) {
				activity.AddError(new[] { "#anum", missingEanum, "#notfound", "#fromvouchers" });
				return false;
			}
			accountSet.Sort();

			// Derived fields depend on list order, so they are set only after sorting.
			accountSet.SetDerivedFields();

			// replace companyAccountSet
			GetParentCompany().SetAccountSet(accountSet);
			// The new set replaces the company's set and is then saved.
			CompanySet.GetInstance().SaveAccounts(GetParentCompany());
			Tclog.D(tm, "-");
			return true;
		}

		/// <summary>
		/// Linear search that returns the first row with the given renumber key, or null.
		/// </summary>
		public Account GetAfterRenum(String targetKey) {
			string tm = "AccountSet/GetAfterRenum";
			foreach (Account account in GetList()) {
				if (account.GetRenumKey().Equals(targetKey)) {
					Tclog.D(tm, "found " + account.GetMapKey());
					return account;
				}
			}
			Tclog.D(tm, "not found");
			return null;
		}

		public int GetMaxAlevel() {
			string tm = "AccountSet/GetMaxAlevel";
			Tclog.D(tm, "v");
			var maxAlevel = 0;
			foreach (Account account in GetList()) {
				// Only group headers count, and the result is 0 when there are none or all their
				// levels are below 1.
				if (account.IsTypeGroupheader() && account.GetAlevel() > maxAlevel) {
					maxAlevel = account.GetAlevel();
				}
			}
			Tclog.D(tm, "ret=" + maxAlevel);
			return maxAlevel;
		}

		public int GetMaxAnumLen(bool anumeric) {
			string tm = "AccountSet/GetMaxAnumLen";
			Tclog.D(tm, "v");
			var maxAnumLen = 0;
			foreach (Account account in GetList()) {
				if (account.IsTypeAccount()) {
					// With anumeric set, leading zeros are stripped, so "0042" counts as length 2.
					var anum = (anumeric) ? (account.GetAnum().TrimStart('0')) : (account.GetAnum());
					if (anum.Length > maxAnumLen) {
						maxAnumLen = anum.Length;
					}
				}
			}
			Tclog.D(tm, "ret=" + maxAnumLen);
			return maxAnumLen;
		}

		public bool IsAllAnumsNumeric() {
			string tm = "AccountSet/IsAllAnumsNumeric";
			Tclog.D(tm, "v");
			var ret = true;
			foreach (Account account in GetList()) {
				int x;
				// int.TryParse accepts a sign, so "-5" counts as numeric, while a value beyond the
				// int range such as "99999999999" does not. An empty set gives true.
				if (account.IsTypeAccount() && !int.TryParse(account.GetAnum(), out x)) {
					Tclog.D(tm, "found non-numeric " + account.GetAnum());
					ret = false;
					break;
				}
			}
			Tclog.D(tm, "ret=" + ret);
			return ret;
		}
	}
}
