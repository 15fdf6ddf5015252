/*
 * Owns the TcpServer for a host and port, and turns parsed requests into responses by handing a
 * new HttpResp to ActivityManager.ProcessReq.
 */
using draterel.activity;

namespace draterel.http
{
	public class HttpServer
	{
		private static readonly string TAG = "HttpServer";

		private TcpServer tcpServer;
		private readonly string host;
		private readonly int port;

		public HttpServer(string host, int port)
		{
            this.host = host;
			this.port = port;
		}

		public void Start()
        {
			string tag = TAG + "/Start";
			Tclog.D(tag, "v");
			// Each Start builds a new TcpServer; the running state is only whether this reference
			// is set, and Stop clears it.
			tcpServer = new TcpServer(host, port);
			tcpServer.Start();
			Tclog.D(tag, "-");
		}

		public void Stop()
		{
			string tag = TAG + "/Stop";
			Tclog.D(tag, "v");
			if (tcpServer != null)
			{
				tcpServer.Stop();
				tcpServer = null;
			}
			Tclog.D(tag, "-");
		}

		// based on httpReq contents, determine httpResp

		public HttpResp GetHttpResp(HttpReq httpReq)
		{
			string tag = TAG + "/GetHttpResp";
			Tclog.D(tag, "v");
			HttpResp httpResp = new HttpResp();
			ActivityManager.ProcessReq(httpReq, httpResp);
			Tclog.D(tag, "-");
			return httpResp;
		}
		
		public bool IsRunning()
        {
			return tcpServer != null;
        }
	}
}
