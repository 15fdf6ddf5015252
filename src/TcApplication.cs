using System;
using System.Threading;
using draterel.data;

namespace draterel
{
  /// <summary>
  /// Entry point and console status "form": CompanySet.Init does the start-up and starts the
  /// server threads; Main then waits until Closing (Tcsystem.Exit) and ends the process.
  /// </summary>
  public class TcApplication
  {
    private const string TAG = "TcApplication";

    public static TcApplication? form;

    private readonly ManualResetEventSlim closed = new ManualResetEventSlim(false);
    private int closing = 0;

    public static void Main(string[] args)
    {
      TcApplication app = new TcApplication();
      form = app;
      CompanySet.Init();
      app.closed.Wait();
      // worker threads (populate, backups) must not keep the process alive
      Environment.Exit(0);
    }

    /// <summary>
    /// Called first thing in start-up, before AppConfig and Tclog are initialized.
    /// </summary>
    public void SetStatus(string status)
    {
      Console.WriteLine(status);
    }

    public void SetPort(string port)
    {
      Console.WriteLine("Port: " + port);
    }

    /// <summary>
    /// Stops the server, flushes the log and releases Main. Further calls do nothing.
    /// </summary>
    public void Closing()
    {
      string x = TAG + "/Closing";
      if (Interlocked.Exchange(ref closing, 1) == 1)
      {
        return;
      }
      Tclog.D(x, "v");
      try
      {
        Netapp.GetHttpServer()?.Stop();
      }
      catch (Exception e)
      {
        Tclog.E(x, "server stop failed", e);
      }
      Tclog.D(x, "-");
      Tclog.Flush();
      closed.Set();
    }
  }
}
