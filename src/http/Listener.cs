/*
 * Accepts TCP connections on one address and port and hands each to a new Client. The constructor
 * starts the listener and launches ListenLoop in the background; if starting fails it opens a help
 * page and calls Tcsystem.Abort. Stop clears running and then connects to its own endpoint once,
 * so the pending accept returns, the loop sees the flag and exits, and the listener is stopped in
 * its finally block.
 */
using System.Net;
using System.Net.Sockets;
using draterel.data;
using draterel.util;

namespace draterel.http;

/// <summary>
/// generic server
/// </summary>
internal class Listener
{
  private static readonly String TAG = "TcpServer.Listener";

  private readonly String host;
  private readonly Int32 port;
  private Boolean running;
  private readonly TcpListener tcpListener;

  public Listener(String host, Int32 port)
  {
    var myname = TAG+"/Listener";
    Tclog.D(myname, "v");

    this.host = host;
    this.port = port;
  
    // IPAddress.Parse accepts only a literal address; a host name throws here, before the try
    // below.
    var ipAddress = IPAddress.Parse(host);
    Tclog.D(myname, "ipAddress="+ipAddress.ToString()+" port="+this.port.ToString());
    
    tcpListener = new TcpListener(ipAddress,this.port);

    try
    { 
      tcpListener.Start();
      running = true;
      // The started task is not awaited, so the constructor returns while the loop waits for its
      // first connection.
      Task.Factory.StartNew(() => 
      {
        ListenLoop();
      });
    }
    catch(Exception ex)
    {
      Tclog.E(myname, "tcpListener.Start failed ", ex);
      
      var fpath = AppConfig.hlpDirStr+Tcp.DS+"porterror.html";
      Tclog.D(myname, "fpath="+fpath);
      
      Tcsystem.StartByAssoc(fpath);
      Tcsystem.Abort();  
    }
    Tclog.D(myname, myname+"-");
  }
  public void Stop()
  {
    var myname = TAG+"/Stop";
    Tclog.D(myname, "v");

    running = false;
    // The wake-up socket is IPv4, so it can reach only an IPv4 host.
    var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
    var endpoint = new IPEndPoint(IPAddress.Parse(host),port);
    socket.Connect(endpoint);
    socket.Close();
    
    Tclog.D(myname, "-");
  }
  private async void ListenLoop()
  {
    var myname = TAG+"/ListenLoop";
    Tclog.D(myname, "v");

    try
    {
      while (running)
      {
        Tclog.D(myname, "waiting for connection...");
        var socket = await tcpListener.AcceptSocketAsync();

        if (!running) // the Stop() resumed listener
        {
          Tclog.D(myname, "stopping");
          break;
        }
        Tclog.D(myname, "got req");

        // A null socket ends the loop instead of being handed to a Client.
        if (socket == null)
        {
          Tclog.D(myname, "socket==null");
          break;
        }
        var client = new Client(socket);
        Tclog.D(myname, "calling StartNew");

        // StartNew does not unwrap the Task that Do returns, so this task completes when Do reaches
        // its first pending await, not when the response has been sent.
        await Task.Factory.StartNew(client.Do);
        Tclog.D(myname, "StartNew returned");
      }
    }
    catch (Exception ex)
    {
      Tclog.D(myname, "got exception: "+ex.Message);
    }
    finally
    {
      // Runs on every exit, including an exception from an accept, so the port is released.
      tcpListener.Stop();
    }
    Tclog.D(myname, "-");
  }
}
