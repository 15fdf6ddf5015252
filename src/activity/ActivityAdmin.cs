/*
 * Serves an admin page whose request handler picks a maintenance job over the string resources
 * from S.GetFieldMap and the strings XML files, based on the action string. An export and import
 * pair works through the clipboard. bgtinput puts every string value on its own line and records
 * each line's key in fnMap by position. bgtoutput or bgtoutputapp later reads the clipboard back
 * and pairs each line with its key, so bgtinput must run first on the same instance. Other actions
 * list keys not referenced in source or templates, rebuild each translation in the English key
 * order, and rewrite entries whose text changes under Tcstr.ReplaceRiskyCharsText.
 */
using draterel.data;
using draterel.http;
using draterel.report;
using draterel.tpl;
using draterel.util;
namespace draterel.activity;
public class ActivityAdmin: ActivityBase, IActivityob, ITplCall
{
    public const string ID="acadmin";
    private static readonly string TAG=	"ActivityAdmin";
    /// <summary>
    /// Maps a clipboard line position to a string key; it stays null until Gtinput runs, and until
    /// then both output actions log an error and write nothing.
    /// </summary>
    private Dictionary<int,String>	fnMap;
	/// <summary>
	/// Registers itself as the activity, then loads the company set and active company as the
	/// current set and object.
	/// </summary>
	public ActivityAdmin(): base(ActivityAdmin.ID,null,"index")
	{
				this.SetActivity(this);
				RePopulate();
    }
	
	public void RePopulate()
	{
		Tclog.D(TAG+"/RePopulate","v");
		SetCurrset(CompanySet.GetInstance());
		SetCurrob(CompanySet.GetActiveCompany());

	}
	
    public override bool ProcessReq(String callerid, HttpReq httpReq,HttpResp httpResp,String ac
    )
    {
		string tg		=TAG+"/ProcessReq";
		this.ac			=ac;
		Tclog.D(tg,"ac="+ac);
		// The base handler gets the action first, and the admin actions are tried only when it
		// declines; ac is stored on the instance before that call.
		if (base.ProcessReq(callerid,httpReq, httpResp, ac)) return true;
		if (IsAcS())
		{
			Tclog.D(tg,"s found"); 
			base.SetResponse(httpResp,this);
			return true;
		}
		if (ac.Equals("bstrings"))
		{
			Tclog.D(tg,"processing strings..."); 
			StringsUnusedKeys();
			base.SetResponse(httpResp,this);
			return true;
		}
		else if (ac.Equals("btranslate"))
		{
			Tclog.D(tg,"processing translate..."); 
			Translate();
			base.SetResponse(httpResp,this);
			return true;
		}
		else if (ac.Equals("bgtinput"))
		{
			Tclog.D(tg,"processing bgtinput..."); 
			Gtinput();
			base.SetResponse(httpResp,this);
			return true;
		}
		else if (ac.Equals("bgtoutput"))
		{
			Tclog.D(tg,"processing bgtoutput..."); 

			// An empty lang skips the write but the page is still rendered.
			String lang		=httpReq.GetFieldValue("lang");
			Tclog.D(tg,"lang="+lang); 
			if (Tcstr.IsNotEmpty(lang))
				Gtoutput(lang);

			base.SetResponse(httpResp,this);
			return true;
		}
		else if (ac.Equals("bgtoutputapp"))
		{
			Tclog.D(tg,"processing bgtoutputapp..."); 

			String lang		=httpReq.GetFieldValue("langapp");
			Tclog.D(tg,"lang="+lang); 
			if (Tcstr.IsNotEmpty(lang))
				GtoutputAppend(lang);

			base.SetResponse(httpResp,this);
			return true;
		}
		else if (ac.Equals("bgtconv"))
		{
			Tclog.D(tg,"processing bgtconv..."); 
			Gtconv();
			base.SetResponse(httpResp,this);
			return true;
		}
        // Any action not matched above falls through to AcNotFound.
        return this.AcNotFound(httpResp);
    }

    public String TplCall(String param)
    {
		Tclog.D(TAG+"/TplCall","param="+param);
		// Base template values take precedence; only title is added here, and any other name
		// yields an empty string.
		if (TplCallBase(param,out String r)) return r;
		else if (param.Equals("title")) return "Admin functions";
		return "";
	}
	private void Gtinput()
	{
		string tg		=TAG+"/Gtinput";
		Tclog.D(tg,"v");

		var fieldMap	=S.GetFieldMap();
		fnMap			=new Dictionary<int, String>();
		var sbFnames	=new System.Text.StringBuilder();
		// Key and value share the index keyon, so clipboard line i holds the value whose key is
		// fnMap[i], in the map's enumeration order.
		int keyon=0;
		foreach (var k in fieldMap)
		{
			fnMap.Add(keyon,k.Key);
			sbFnames.Append(k.Value).Append('\n');
			keyon++;
		}
		Tclog.D(tg,"fnMap.Count="+fnMap.Count);
		Tcstr.CopyToClipboard(null,sbFnames.ToString());
		
		Tclog.D(tg,"-");
	}

	private void Gtoutput(String lang)
	{
		string tg		=TAG+"/Gtoutput";
		if (fnMap==null)
		{
			Tclog.E(tg,"fnMap is null");
			return;
		}
		// Rejects a lang that would leave the init folder; for example, lang ../x gives
		// strings-../x.xml, whose file name part is x.xml, so the check fails.
		if (!IsPlainFileName("strings"+"-"+lang+".xml"))
		{
			Tclog.E(tg,"illegal lang="+lang);
			return;
		}
		var sb			=new System.Text.StringBuilder();
		Tcstr.CopyFromClipboard(sb);
		Tclog.D(tg,"sb.Length="+sb.Length);
		// Lines pair with keys by position. With fnMap {0:a,1:b} and clipboard A, an empty line,
		// B, index 0 writes a=A, the empty line is skipped, and index 2 has no key and is logged.
		// Trim also drops a carriage return left by splitting on newline.
		var fieldlist	=sb.ToString().Split('\n');
		Tclog.D(tg,"lines.Length="+fieldlist.Length);
		var sbdoc=new System.Text.StringBuilder();
		sbdoc.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>"+Tcp.NL+
			"<resources>"+Tcp.NL);
		int on=0;
		foreach(var s in fieldlist)
		{
			if (Tcstr.IsNotEmpty(s))
			{
				if (on>=0)
				{
					if (fnMap.TryGetValue(on,out string? field))
					{
						sbdoc.Append("\t<string name=\"").Append(field.Trim()).Append("\">")
							.Append(s.Trim()).Append("</string>"+Tcp.NL);
					}
					else
						Tclog.E(tg,on+" cannot find keyno="+on+" s="+s);
				}
				else
					Tclog.D(tg,on+" keyno not int s="+s);
			}
			else
				Tclog.D(tg,on+" s is illegal s="+s);
			// The index advances for skipped lines too, which keeps the later lines aligned with
			// fnMap.
			on++;
		}
		sbdoc.Append("</resources>");
		//write
		Tcfile.WriteString(AppConfig.VS_ASSETS+Tcp.DS+"init"+Tcp.DS+"strings"+"-"+lang+".xml",sbdoc.ToString(),false);
		Tclog.D(tg,"- wrote "+lang);
	}

	private void GtoutputAppend(String lang)
	{
		string tg		=TAG+"/Gtoutput";
		if (fnMap==null)
		{
			Tclog.E(tg,"fnMap is null");
			return;
		}
		var sb			=new System.Text.StringBuilder();
		Tcstr.CopyFromClipboard(sb);
		Tclog.D(tg,"sb.Length="+sb.Length);
		var fieldlist	=sb.ToString().Split('\n');
		Tclog.D(tg,"lines.Length="+fieldlist.Length);
		if (!IsPlainFileName("strings"+"-"+lang+".xml"))
		{
			Tclog.E(tg,"illegal lang="+lang);
			return;
		}
		//read
		var sbdoc		=new System.Text.StringBuilder();
		// Reads the current file from VS_ASSETS and strips its closing tag so new entries follow
		// the existing ones; if the file is missing, ReadAllText throws.
		String currtran	=System.IO.File.ReadAllText(AppConfig.VS_ASSETS+Tcp.DS+"init"+Tcp.DS+"strings"+"-"+lang+".xml")
			.Replace("</resources>"+Tcp.NL,"").Replace("</resources>","");
		sbdoc.Append(currtran);
		// Clipboard line i pairs with fnMap key 208+i rather than i.
		int on=208;
		foreach(var s in fieldlist)
		{
			if (Tcstr.IsNotEmpty(s))
			{
				if (on>=0)
				{
					if (fnMap.TryGetValue(on,out string? field))
					{
						sbdoc.Append("\t<string name=\"").Append(field.Trim()).Append("\">")
							.Append(s.Trim()).Append("</string>"+Tcp.NL);
					}
					else
						Tclog.E(tg,on+" cannot find keyno="+on+" s="+s);
				}
				else
					Tclog.D(tg,on+" keyno not int s="+s);
			}
			else
				Tclog.D(tg,on+" s is illegal s="+s);
			on++;
		}
		sbdoc.Append("</resources>");
		//write
		String dir	=Tcp.GetDrive()+Tcp.DS+"Temp"+Tcp.DS+"draterel"+Tcp.DS+"assets"+Tcp.DS+"init";
		Tcfile.WriteString(dir+Tcp.DS+"strings"+"-"+lang+".xml",sbdoc.ToString(),false);
		Tclog.D(tg,"- wrote "+lang);
	}

	private static bool IsPlainFileName(String name)
	{
		// True only for a non-empty name with no directory part and no character that is invalid
		// in file names.
		return name.Length>0 && Path.GetFileName(name)==name
			&& name.IndexOfAny(Path.GetInvalidFileNameChars())<0;
	}

	private void Gtconv()
	{
		string tg						=TAG+"/Gtconv";
		Tclog.D(tg,"v");
		// Scans only the top level of iniDirStr, and each file keeps its own changed flag.
		var files = Directory.GetFiles(AppConfig.iniDirStr, "strings*.xml");
		foreach (var file in files) 
		{
			String fn	=Path.GetFileName(file);
			List<string> lines=Tcfile.ReadLines(file);
			// linesnew starts as a copy, so the index on from lines addresses the same line when
			// it is replaced.
			List<string> linesnew=new List<string>(lines);
			int on=0;
			bool changed=false;
			foreach(var s in lines)
			{
				String s2	=s.Trim();
				if (s2.StartsWith("<string"))
				{
					// For <string name="a">x</string>, the second piece after splitting on the
					// quote is a, and the text between the first > and </string> is x; entries
					// whose closing tag sits on a later line are left alone.
					var arr	=Tcstr.Splitc(s2,'\"');
					if (arr.Length>2)
					{
						String key	=arr[1];
						int ix1		=s2.IndexOf('>');
						int ix2		=s2.IndexOf("</string>");
						if (ix1>0 && ix2>0)
						{
							String val	=s2.Substring(ix1+1,ix2-ix1-1);
							Tclog.D(tg,"key="+key+" value="+val);
							String newb	=Tcstr.ReplaceRiskyCharsText(val);
							// Only lines whose text changes are rebuilt, with a tab indent and
							// trimmed text; all other lines keep their original form.
							if (!newb.Equals(val))
							{
								var sb	=new System.Text.StringBuilder();
								sb.Append("\t<string name=\"").Append(key).Append("\">").Append(newb.Trim()).Append("</string>");
								linesnew[on]=sb.ToString();
								changed	=true;
							}
						}
					}
				}
				on++;
			}
			if (changed)
			{
				// Changed files are written under the same name into temp/tc on the drive; the
				// scanned files are not modified.
				Tcfile.WriteLines(Tcp.GetDrive()+Tcp.DS+"temp"+Tcp.DS+"tc"+Tcp.DS+fn,linesnew,false);
				Tclog.D(tg,"wrote "+fn);
			}
		}
		Tclog.D(tg,"-");
	}
	
	private void StringsUnusedKeys()
	{
		string tg						=TAG+"/StringsUnusedKeys";
		Tclog.D(tg,"v");
		

		// All lines of every file in the listed folders are loaded once and then searched for each
		// key.
		List<String> srcCs				=SrcGetCsFiles();
		List<String> srcHtml			=SrcGetHtmlFiles();
		var fieldlist					=S.GetFieldMap();
		foreach(var k in fieldlist)
		{
			bool found					=false;
			// A key counts as used in C# when it appears quoted, or quoted with a leading #;
			// otherwise the templates are searched for st.txt followed by the key.
			String lookfor				="\""+k.Key+"\"";
			String lookfor2				="\"#"+k.Key+"\"";
			foreach(var s in srcCs)
			{
				if ((s.IndexOf(lookfor)>=0) || (s.IndexOf(lookfor2)>=0))
				{
					Tclog.D(tg,k.Key+": "+s);
					found=true;
					break;
				}
			}
			if (!found)
			{
				String lookfor3			="st.txt."+k.Key;
				foreach(var s in srcHtml)
				{
					if (s.IndexOf(lookfor3)>=0)
					{
						Tclog.D(tg,k.Key+": "+s);
						found=true;
						break;
					}
				}
			}
			if (!found)
				Tclog.D(tg,"->"+k.Key);
		}
		Tclog.D(tg,"-");
	}

	private List<String> SrcGetCsFiles()
	{
		string tg						=TAG+"/SrcGetCsFiles";
		Tclog.D(tg,"v");
		List<String> srcList			=new List<string>();
		SrcGetCsDir(AppConfig.SRCROOT+Tcp.DS+"activity",srcList);
		SrcGetCsDir(AppConfig.SRCROOT+Tcp.DS+"data",srcList);
		SrcGetCsDir(AppConfig.SRCROOT+Tcp.DS+"http",srcList);
		SrcGetCsDir(AppConfig.SRCROOT+Tcp.DS+"report",srcList);
		SrcGetCsDir(AppConfig.SRCROOT+Tcp.DS+"tpl",srcList);
		SrcGetCsDir(AppConfig.SRCROOT+Tcp.DS+"util",srcList);
		Tclog.D(tg,"-");
		return srcList;
	}

	private void SrcGetCsDir(String root, List<string> srcList)
	{
		string tg						=TAG+"/SrcGetCsDir";
		Tclog.D(tg,"root="+root+" count="+srcList.Count);
		// Takes every file at the top level of root, whatever its extension, and appends its lines
		// to the shared list.
		var files = Directory.GetFiles(root);
		foreach (var file in files) 
		{
			srcList.AddRange(File.ReadAllLines(file));
		}
		Tclog.D(tg,"count="+srcList.Count);
	}

	private List<String> SrcGetHtmlFiles()
	{
		string tg						=TAG+"/SrcGetHtmlFiles";
		List<String> srcList			=new List<string>();
		String root						=AppConfig.SRCROOT+Tcp.DS+"assets"+Tcp.DS+"tpl";
		Tclog.D(tg,"root="+root);
		var files = Directory.GetFiles(root);
		foreach (var file in files) 
		{
			srcList.AddRange(File.ReadAllLines(file));
		}
		Tclog.D(tg,"count="+srcList.Count);
		return srcList;
	}
	private List<String> SrcGetStringsFiles()
	{
		string tg						=TAG+"/SrcGetStringsFiles";
		List<String> srcList			=new List<string>();
		String root						=AppConfig.SRCROOT+Tcp.DS+"assets"+Tcp.DS+"init";
		Tclog.D(tg,"root="+root);
		var files = Directory.GetFiles(root);
		foreach (var file in files) 
		{
			// The strings- prefix excludes the base strings.xml, so only translated files are
			// returned.
			if (Path.GetFileName(file).StartsWith("strings-"))
			{
				Tclog.D(tg,"added "+file);
				srcList.Add(file);
			}
		}
		Tclog.D(tg,"count="+srcList.Count);
		return srcList;
	}
	private void Translate()
	{
		Tclog.D(TAG+"/Translate","v");
        Dictionary<String, String> map=new Dictionary<string, string>();
        // The keys from strings.xml set both the order and the full key list for every translated
        // file.
        S.ReadFileToMap(AppConfig.SRCROOT+Tcp.DS+"assets"+Tcp.DS+"init"+Tcp.DS+"strings.xml",map,false);
		var srcList						=SrcGetStringsFiles();
		foreach (var fileName in srcList)
		{
			TranslateFile(fileName,map);
		}

	}
	
	private void TranslateFile(String fileName, Dictionary<String,String> engMap)
	{
		string tg						=TAG+"/TranslateFile";
		Tclog.D(tg,"v "+fileName);
		var tranMap						=new Dictionary<string,string>();
        S.ReadFileToMap(fileName,tranMap,false);
		Tclog.D(tg,"engMap.Count="+engMap.Count+" tranMap.Count="+tranMap.Count);
		var tranList					=new List<string>();
		tranList.Add("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
		tranList.Add("<resources>");
		foreach(var keyval in engMap)
		{
			// Keys missing from the translation are logged and dropped, and keys present only in
			// the translation are dropped as well, since the loop runs over engMap.
			if (!tranMap.TryGetValue(keyval.Key,out string? val))
			{
				Tclog.D(tg,"cannot find key="+keyval.Key);
				continue;
			}
			tranList.Add("    <string name=\""+keyval.Key+"\">"+val+"</string>");
		}
		tranList.Add("</resources>");
		// Three lines of the list are the header and the opening and closing tags, so Count-3 is
		// the number of entries.
		Tclog.D(tg,"tranList.Count="+(tranList.Count-3));
		// Every file's result is first written to this same temp path, so after several files it
		// holds the last one.
		Tcfile.WriteLines(Tcp.GetDrive()+Tcp.DS+"temp"+Tcp.DS+"strings-fi.xml",tranList,false);
		// The original is overwritten only when every English key was found; for example, 120
		// English keys with 2 missing give 118 entries and leave the file untouched.
		if (engMap.Count==tranList.Count-3)
		{
			Tclog.D(tg,"All keys found in tran");
			Tcfile.WriteLines(fileName,tranList,false);
		}
		else
		{
			Tclog.D(tg,"Error: count problem");
		}
	}
}
