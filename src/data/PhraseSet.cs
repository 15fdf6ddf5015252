/*
 * Rebuilds the phrase table from three sources in a fixed order. First, strings.xml in the ini
 * directory gives each key and its English value. Next, the fields of S set povalue, capitalized.
 * Last, translations for the current language from the company set's TphraseSet set puvalue. The
 * last two steps only update phrases the first step created, so a key missing from strings.xml is
 * never added.
 */
using System;
using System.Collections.Generic;

using draterel.activity;
using draterel.util;

namespace draterel.data
{
    public class PhraseSet : BaseDataobSet, IDataobSet{
        private const string TAG = "PhraseSet";

		/* constructor */
		public PhraseSet() : base(BaseDataob.DOTYPE_PHRASE, null)
        {
		}

		/**
		 * get a copy of myself and all phrases
		 */
		public PhraseSet GetCopy()
        {
			return GetCopy(GetParentCompany());
		}

		public PhraseSet GetCopy(Company company)
        {
			// Copies every phrase into a new set, which, like this one, has no company.
			return (PhraseSet)GetCopy(company, this, new PhraseSet());
		}

    /**
     * create for sync copy previous one wipes out all
     */
    public void Create()
    {
        string TAG = "PhraseSet/create";
        Tclog.D(TAG, "x");

        /* strings.xml */
        char ds = Tcp.DS;
        string filename = AppConfig.iniDirStr + ds + "strings.xml";
        string buf;

        List<string> lines = Tcfile.ReadLines(filename);

        foreach (string line in lines)
        {
            buf = line.Trim();
            // Only lines that start with a string element are read. An element whose closing tag
            // sits on another line fails the index check below and is skipped.
            if (!buf.StartsWith("<string"))
            {
                continue;
            }
            if (buf.IndexOf("translatable=\"false\"") >= 0)
            {
                // ignore
            }
            else
            {
                // The key is the first quoted attribute value. For `<string
                // name="ok">OK</string>`, strs[1] is "ok" and the value is "OK", the text between
                // the first '>' and the closing tag.
                string[] strs = Tcstr.Splitc(buf, '"');
                if (strs.Length > 2)
                {
                    string pkey = strs[1];
                    int i = buf.IndexOf('>');
                    int j = buf.IndexOf("</string>");
                    if (i > 0 && j > 0)
                    {
                        string pevalue = buf.Substring(i + 1, j - i - 1);
                        Phrase phrase = new Phrase();
                        phrase.SetPkey(pkey);
                        phrase.SetPevalue(pevalue);
                        PutPop(phrase);
                    }
                }
            }
        }
        /* original words in S */
        try
        {
            /* original words in S */
            foreach (S.Field field in S.GetFields())
            {
                string name = field.GetName();
                // A field of S with no phrase from strings.xml is ignored.
                Phrase phrase = (Phrase)Get(name);
                if (phrase != null)
                {
                    string value = field.GetValue();
                    // Capitalises the first letter; an empty value stays empty.
                    phrase.SetPovalue(value.Length == 0 ? value : value.Substring(0, 1).ToUpper() + value.Substring(1));
                }
            }
        }
        catch (Exception e)
        {
            // A failure is logged and loading carries on, so some phrases may be left with an
            // empty povalue.
            Tclog.E(TAG, "e1", e);
        }
        // Sorting must follow the povalue step because the sort key starts with povalue. The
        // translations set next do not affect the order.
        Sort();

        /* translated */
        string currlang = CompanySet.GetInstance().GetSettings().GetSlc();
        Tclog.D(TAG, "currlang=" + currlang);
        TphraseSet tphraseSet = CompanySet.GetInstance().GetTphraseSet();
        Tclog.D(TAG, "tsize=" + tphraseSet.GetSize());
        List<IDataob> list = tphraseSet.GetList();
        foreach (Tphrase tphrase in list)
        {
            // Only translations for the current language are applied, and only to keys already
            // present.
            if (tphrase.IsLang(currlang))
            {
                Phrase phrase = (Phrase)Get(Phrase.GetMapKey(tphrase.GetTkey()));
                if (phrase != null)
                {
                    phrase.SetPuvalue(tphrase.GetTvalue());
                    Tclog.D(TAG, "set " + phrase.GetMapKey() + " " + phrase.GetPuvalue());
                }
            }
        }

        /* logging */
        ToLog();
        Tclog.D(TAG, "- size=" + GetSize());
    }

		/**
		 * insert one phrase with activity
		 * @param phrase
		 */
		public void Insert(Phrase phrase)
        {
			Tclog.D("PhraseSet/insert", "x");
			// After the put, the set is sorted again so the new phrase takes its place by povalue.
			PutActivityNoError(phrase);
			Sort();
		}

		/**
		 * not used
		 */
		public override void Renumber()
        {
		}

		public override void SetDerivedFields()
        {
		}
	}
}
