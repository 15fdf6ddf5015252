/*
 * Accumulates raw bytes from a connection as text, decides when enough has arrived to act on, and
 * then builds an HttpReq from it. Add appends each chunk. IsReady splits the text into lines and
 * reports ready on the first GET line or on any non-Referer line holding rq=eof, setting IsTcreq
 * for file paths and rq=eof lines. GetHttpReq then rescans the lines and parses the matching one.
 */
using System.Text;

namespace draterel.http
{
    public class TcpReq
    {
        private static readonly string TAG = "TcpReq";

        private readonly StringBuilder reqBuilder;
        /// <summary>
        /// Set by IsReady and never cleared; GetHttpReq returns an error request while it is false.
        /// </summary>
        public bool IsTcreq;
        /// <summary>
        /// Marks that a request's parameters are complete; a line holding it counts as the
        /// parameter line.
        /// </summary>
        public const string RQEOF = "rq=eof";
        public const string REFERER = "Referer: ";

        public TcpReq()
        {
            string tag = TAG + "/HttpReq";
            Tclog.D(tag, "v");
            reqBuilder = new StringBuilder();
            IsTcreq = false;
            Tclog.D(tag, "-");
        }

        public void Add(byte[] buffer)
        {
            string tag = TAG + "/Add";
            Tclog.D(tag, "v");
            // Client passes only the bytes it read, so no unused zero bytes are decoded.
            string str = Encoding.Default.GetString(buffer);
            Tclog.T(tag, "s=" + str);
            reqBuilder.Append(str);
            Tclog.D(tag, "-");
        }

        // if false, call again
        // if true, call TcpServer.IsMyReq

        public bool IsReady()
        {
            string tag = TAG + "/IsTcreq";
            bool ret = false;
            Tclog.D(tag, "v");
            // Splits on Tcp.NL and on a lone CR or LF, so mixed line endings still separate lines.
            string[] lines = reqBuilder.ToString().Split(new string[] { Tcp.NL, "\r", "\n" }, StringSplitOptions.None);
            foreach (string line in lines)
            {
                Tclog.T(tag, "line=" + line);
                if (line.StartsWith("GET "))
                {
                    // req not complete until \r\n seen, but we just need the GET line ...
                    Tclog.D(tag, "got get line=" + line + Tcp.NL);
                    // A GET line always ends the scan and reports ready, but only file paths or
                    // rq=eof mark it for parsing; other GETs leave IsTcreq false.
                    if (line.StartsWith("GET /favicon.ico") ||
                        line.StartsWith("GET /img/") ||
                        line.StartsWith("GET /tpl/") ||
                        line.Contains(RQEOF))
                    {
                        Tclog.D(tag, "got tcreq");
                        IsTcreq = true;
                    }
                    ret = true;
                    break;
                }
                else if (line.StartsWith("POST "))
                {
                    // req not complete until \r\n seen and gets more head lines ... 
                    Tclog.D(tag, "got post line=" + line);
                    Tclog.D(tag, "");
                }
                // Reached for every line that is not a GET, so a body line with rq=eof completes
                // the request whether or not a POST line was seen.
                if (IsParamLine(line))
                {
                    Tclog.D(tag, "tcreq post complete");
                    IsTcreq = true;
                    ret = true;
                    break;
                }
            }
            Tclog.D(tag, "- ret=" + ret.ToString() + " IsTcreq=" + IsTcreq.ToString());
            return ret;
        }

        public string GetReqString()
        {
            return reqBuilder.ToString();
        }

        public HttpReq GetHttpReq()
        {
            string tag = TAG + "/GetHttpReq";
            Tclog.D(tag, "v");
            // A null line makes HttpReq mark itself TYPE_ERROR.
            if (!IsTcreq)
            {
                return new HttpReq(null, HttpReq.METHOD_GET);
            }
            // http request is GET/POST line and header line
            // multiple header lines possible: "\r\n"
            // header lines are key-value: "key: value"
            string[] lines = reqBuilder.ToString().Split(new string[] { Tcp.NL, "\r", "\n" }, StringSplitOptions.None);
            Tclog.T(tag, "lines.len=" + lines.Length.ToString());
            HttpReq httpReq = null;
            // Each matching line replaces the previous result, so the last GET or rq=eof line
            // wins; the result is null only if no line matches.
            foreach (string item in lines)
            {
                // remove cr lf null ...
                string item2 = item.TrimEnd(new char[] { '\r', '\n', '\0' });
                Tclog.T(tag, "line=" + item2);
                if (item.StartsWith("GET "))
                {
                    Tclog.D(tag, "got get line=" + item2);
                    httpReq = new HttpReq(item2, HttpReq.METHOD_GET);
                }
                else if (IsParamLine(item))
                {
                    Tclog.D(tag, "got post line=" + item2);
                    Tclog.D(tag, "");
                    httpReq = new HttpReq(item2, HttpReq.METHOD_POST);
                }
            }
            Tclog.D(tag, "-");
            return httpReq;
        }

        /// <summary>
        /// A Referer header line never counts, even if it holds rq=eof; the prefix is matched
        /// without regard to case.
        /// </summary>
        private bool IsParamLine(string line)
        {
            return !line.StartsWith(REFERER, StringComparison.InvariantCultureIgnoreCase)
					&& line.Contains(RQEOF);
        }
    }
}
