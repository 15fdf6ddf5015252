/*
 * Wraps a Listener on a host and port: Start creates it only if none exists, Stop stops it and
 * drops the reference, and IsRunning reports whether one is held.
 */
namespace draterel.http
{
    public class TcpServer
    {
        private static readonly string TAG = "TcpServer";

		private readonly string host;
		private readonly int port;
		private Listener listener;

        public TcpServer(string host, int port)
        {
			this.host = host;
			this.port = port;
        }

		public void Start()
        {
			string tag = TAG + "/Start";
			Tclog.D(tag, "v");
			if (listener == null)
            {
				listener = new Listener(host, port);
			}
            Tclog.D(tag, "-");
		}
		
		public void Stop()
        {
			string tag = TAG + "/Stop";
			Tclog.D(tag, "v");
			listener.Stop();
			listener = null;
			Tclog.D(tag, "-");
		}

		public bool IsRunning()
        {
			return listener != null;
        }
    }
}
