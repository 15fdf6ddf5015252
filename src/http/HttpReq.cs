/*
 * Parses one HTTP request line into either a static file request or a control request that carries
 * key-value fields. The constructor stores the method and hands the line to Parse. For GETs under
 * /img/, /tpl/ or /favicon.ico, Parse checks the line against a pattern, strips the directory and
 * derives the file name and type. For other requests it takes fields from the query string, or
 * from the URL-decoded wf parameter of a POST line. Callers then read the type, file details,
 * content type or fields through the getters.
 */
using System.Net;
using System.Text.RegularExpressions;
using draterel.util;

namespace draterel.http
{
	public class HttpReq
	{
		private static readonly string TAG = "HttpReq";

		/// <summary>
		/// Holds METHOD_GET or METHOD_POST; IsGet and IsPost test only these two values.
		/// </summary>
		private readonly int reqMethod;
		public const int METHOD_GET = 0;
		public const int METHOD_POST = 1;

		/// <summary>
		/// Stays TYPE_NOP when a file or control line fails a check, and is TYPE_ERROR only when
		/// the constructor gets a null line.
		/// </summary>
		private int reqType;
		/// <summary>
		/// Set by Parse for this request.
		/// </summary>
		public bool isFileReq;
		public const int TYPE_NOP = 0;
		public const int TYPE_CTRL = 1;
		public const int TYPE_IMG = 2;
		public const int TYPE_JS = 3;
		public const int TYPE_CSS = 4;
		public const int TYPE_ERROR = 9;

		/// <summary>
		/// Created only on the control path of Parse, so it stays null for file requests and for a
		/// null request line.
		/// </summary>
		private Dictionary<string, string> fields;
		private string subdir;
		private string fileName;
		private string fileType;

		public HttpReq(string reqstr, int reqMethod)
		{
			this.reqMethod = reqMethod;
			if (reqstr != null)
			{
				reqType = TYPE_NOP;
				Parse(reqstr);
			}
			else
			{
				reqType = TYPE_ERROR;
			}
		}

        private void Parse(string reqstr)
        {
			string tag = TAG + "/Parse";
			Tclog.D(tag, "v");
			// Any GET that does not start with /tcrq is handled as a file request; POSTs and /tcrq
			// GETs take the control path below.
			isFileReq = IsGet() && !reqstr.StartsWith("GET /tcrq");
            if (isFileReq)
			{
				// parse the get file request line
				// does POST ever get files? I think not.
				if (reqstr.StartsWith("GET /favicon.ico"))
				{
					// results in "GET /tpl/", hmmm...
					reqstr = reqstr.Replace("GET /", "GET /tpl/");
					// The rewrite above turns "GET /favicon.ico HTTP/1.1" into "GET
					// /tpl/favicon.ico HTTP/1.1", so the pattern check and the five-character
					// strip below work as for the tpl directory.
					subdir = "tpl";
				}
				else if (reqstr.StartsWith("GET /img/"))
				{
					subdir = "img";
				}
				else if (reqstr.StartsWith("GET /tpl/"))
				{
					subdir = "tpl";
				}
				else
				{
					subdir = null;
					reqType = TYPE_NOP;
					Tclog.E(tag, "file illegal-1: " + reqstr);
				}
				// Only lines that picked a directory are checked, and a failed check clears it, so
				// the parsing block below is skipped.
				if (subdir != null && !CheckGet(reqstr))
				{
                    subdir = null;
                    reqType = TYPE_NOP;
                    Tclog.E(tag, "file illegal-4: " + reqstr);
                }
				if (subdir != null)
				{
					Tclog.D(tag, "file req");
					// Expects exactly method, path and version separated by single spaces; any
					// other token count leaves the type at TYPE_NOP.
					string[] reqTokens = reqstr.Split(' ');
					if (reqTokens.Length != 3)
					{
                        reqType = TYPE_NOP;
                        Tclog.E(tag, "file illegal-2: " + reqstr);
					}
					else
					{
						// [5..] drops the five characters "/img/" or "/tpl/", e.g. "/img/logo.png"
						// gives "logo.png".
						fileName = reqTokens[1][5..];
						string[] tokens = fileName.Split('.');
						// Exactly one dot is required, so "a.b.png" or a name without an extension
						// is refused.
						if (tokens.Length != 2)
						{
                            reqType = TYPE_NOP;
                            Tclog.E(tag, "file illegal-3: " + reqstr);
						}
						else
						{
                            fileType = tokens[1];
                            // Anything other than js or css counts as an image, and
                            // GetRespContentType then answers "image/" plus the extension.
                            if (fileType.Equals("js"))
                            {
                                reqType = TYPE_JS;
                            }
                            else if (fileType.Equals("css"))
                            {
                                reqType = TYPE_CSS;
                            }
                            else
                            {
                                reqType = TYPE_IMG;
                            }
                            // tags.js-6-1 => tags.js
                            var ftoks = tokens[0].Split('-');
                            // A base name with exactly two hyphens is cut to its first part, e.g.
                            // "tags-6-1.js" becomes "tags.js"; any other hyphen count keeps the
                            // name as it is.
                            if (ftoks.Length == 3)
							{
                                fileName = ftoks[0] + "." + fileType;
                                Tclog.D(tag, "nover fileName=" + fileName);
                            }
                        }
						Tclog.D(tag, "fileName=" + fileName);
					}
				}
			}
			else
			{
				// control request, with fields as params
				// file requests do not take params ...
				Tclog.D(tag, "ctrl req");
                reqType = TYPE_CTRL;
                fields = new Dictionary<string, string>();
				if (IsPost())
				{
					int offset = reqstr.IndexOf("wf=");
					// Only the first wf= value is used, up to the next '&' or to the end of the
					// line; other parameters on the line are ignored.
					int offset2 = offset >= 0 ? reqstr.IndexOf('&', offset) : -1;
					if (offset >= 0)
					{
						if (offset2 > 0)
						{
							// about a 95% case
							reqstr = reqstr.Substring(offset + 3, offset2 - offset - 3);
						}
						else
						{
							// mainly tpl/commit-blank.html, rare
							reqstr = reqstr.Substring(offset + 3);
						}
						// The wf value is itself an encoded field list, e.g. "%26a%3D1%26rq%3Deof"
						// decodes to "&a=1&rq=eof" and yields a=1 and rq=eof.
						reqstr = WebUtility.UrlDecode(reqstr);
						AddFields(reqstr);
					}
					else
					{
                        reqType = TYPE_NOP;
                        Tclog.E(tag, "wf not found: " + reqstr);
					}
				}
				else // GET
				{
					int offset = reqstr.IndexOf('?');
					if (offset > 0)
					{
						// Everything after the first '?' becomes the field text, so the last value
						// also keeps whatever follows it on the line.
						reqstr = "&" + reqstr.Substring(offset + 1);
						AddFields(reqstr);
					}
					else
					{
                        reqType = TYPE_NOP;
                        Tclog.E(tag, "? not found in GET: " + reqstr);
					}
				}
			}
            Tclog.D(tag, "-");
        }

		private void AddFields(string reqstr)
		{
            string tag = TAG + "/AddFields";
			Tclog.D(tag, "v");
			// Splits on '&' and then on the first '=' of each piece, so values may contain '=';
			// pieces without '=' are skipped, such as the empty one from a leading '&', and a
			// repeated key keeps its last value.
			string[] tokens = reqstr.Split('&');
			foreach (string fstr in tokens)
			{
				Tclog.T(tag, "f1=" + fstr);
				int offset = fstr.IndexOf('=');
				if (offset >= 0)
				{
					string key = fstr.Substring(0, offset);
					string value = fstr.Substring(offset + 1);
					fields[key] = value;
					Tclog.D(tag, "key=" + key + " value=" + value);
				}
			}
			Tclog.D(tag, "- Count=" + fields.Count.ToString());
        }

        public void AddField(string key, string value)
		{
			fields[key] = value;
		}

		public string GetFieldValue(string key)
		{
			// Returns null for an absent key, so callers cannot tell a missing field from a null
			// set through AddField.
			if (fields.TryGetValue(key, out string value))
			{
				return value;
			}
			return null;
		}

		public int GetReqType()
		{
			return reqType;
		}

		public string GetSubdir()
		{
			return subdir;
		}
		
		public string GetFileName()
        {
			return fileName;
        }

		public string GetFileType()
		{
			return fileType;
		}

		/// <summary>
		/// Derived from reqType; control, NOP and error requests all get text/html.
		/// </summary>
		public string GetRespContentType()
        {
            if (reqType == TYPE_IMG)
            {
                return "image/" + fileType;
            }
            if (reqType == TYPE_JS)
            {
                return "application/javascript";
            }
            if (reqType == TYPE_CSS)
            {
                return "text/css";
            }
            return "text/html";
        }

		private bool IsGet()
		{
			return reqMethod == METHOD_GET;
		}

		private bool IsPost()
		{
			return reqMethod == METHOD_POST;
		}

		public Dictionary<string, string> GetFields()
		{
			return fields;
		}

        /// <summary>
        /// True only when the line has no ".." and matches GET, a slash, exactly three characters,
        /// a slash, then a name of letters, digits, dots, hyphens or underscores followed by a
        /// space and HTTP; "GET /img/a.png HTTP/1.1" passes, "GET /img/sub/a.png HTTP/1.1" does
        /// not.
        /// </summary>
        private bool CheckGet(string reqstr)
        {
			string tag = TAG + "/CheckGet";
			bool ret = false;
			if (!reqstr.Contains(".."))
            {
				// "GET /.../draterel-org.png HTTP"
				var regex = new Regex("^GET /.../[a-zA-Z0-9\\.\\-_]+ HTTP.*$");
				ret = regex.IsMatch(reqstr);
            }
			Tclog.D(tag, "ret=" + ret.ToString() + " reqstr=" + reqstr);
			return ret;
        }
    }
}
