/*
 * Serves one accepted connection with a single HTTP response and then closes it. Do gathers
 * received bytes into a TcpReq until it reports a complete request, then ProcessReq routes the
 * parsed request by type: control requests are rendered through the HTTP server's response object,
 * image requests are read from the configured image folder, and other resources come from the
 * template manager. Every failure path goes through ProcessReqError, which sends a fixed 401 HTML
 * page. Both response writers send Connection: close and dispose the stream, so each connection
 * carries one request and one answer.
 */
using System.Text;
using System.Net.Sockets;
using draterel.activity;
using draterel.data;
using draterel.util;

namespace draterel.http;
internal class Client
{
  private static readonly String TAG = "TcpServer.Client";

  /// <summary>
  /// Number of clients currently inside Do; it is changed only through Interlocked so concurrent
  /// clients keep it consistent.
  /// </summary>
  private static int clientCounter = 0;
  /// <summary>
  /// Last id handed out. Each constructor takes the next value, so the first client is 1; the id
  /// only tags log lines.
  /// </summary>
  private static int clientIdCounter = 0;
  private int clientId;
  private readonly NetworkStream networkStream;
  private readonly TcpReq tcpReq;
  private readonly String serverName = "DrateRelHttpServer";
  #region "Ctor,Do,ReqError,ProcessReq"
  public Client(Socket socket)
  {
    var myname = TAG+"/Client";
    clientId = ++clientIdCounter;
    Tclog.D(myname, "v id="+clientId.ToString());
   
    // Passing true makes the stream own the socket, so disposing the stream also closes the
    // connection.
    networkStream = new NetworkStream(socket,true);
    tcpReq = new TcpReq();
    Tclog.D(myname, "- id="+clientId.ToString());
  }
  public async Task Do()
  {
    var myname = TAG+"/Do";
    Interlocked.Increment(ref clientCounter);
    Tclog.D(myname, "v id="+clientId.ToString()+" count="+clientCounter.ToString());
      
    // The buffer is reused on every read; the range below copies only the filled part, so bytes
    // left over from an earlier, longer read never reach TcpReq.
    var buffer = new byte[8192]; // 8k
    var connectionClosed = false;
    // Reads until TcpReq reports a complete request. A read of zero bytes means the peer closed
    // first, and then nothing is answered and the stream is disposed.
    do
    {
      var bytesRead = await networkStream.ReadAsync(buffer);
      if(bytesRead == 0)
      {
        Tclog.D(myname, "bytesRead==0");
        connectionClosed = true;
        break;
      }
      tcpReq.Add(buffer[..bytesRead]);
    }
    while(!tcpReq.IsReady());
    if(!connectionClosed)
    {
      // Exceptions are logged and swallowed so that the dispose and the counter decrement below
      // still run.
      try 
      {
        await ProcessReq();
      }
      catch(Exception ex)
      {
        Tclog.E(myname, "ProcessReq failed", ex);
      }
    }
    // Reached on every path: peer closed, response sent or processing failed, so the socket is
    // always released here.
    networkStream.Dispose();

    Interlocked.Decrement(ref clientCounter);
    Tclog.D(myname, "- id="+clientId.ToString()
      +" count="+clientCounter.ToString());
  }
  /// <summary>
  /// Builds a fixed 401 page, writes header then body, flushes and closes. Content-Length is the
  /// UTF-8 byte count of the body, and the extra Tcp.NL after the last field ends the header block.
  /// </summary>
  private async Task ProcessReqError()
  {
    var myname = TAG+"/ProcessReqError";
    Tclog.D(myname, "v id="+clientId.ToString());
    var status = "401 Unauthorized";
    var contentType = "text/html";
    var cacheControl = "no-cache"; 
    var errorMessage = "Unauthorized";
    var responseFormat = "<html><body>"+errorMessage+"</body></html>";
    var contentBytes = Encoding.UTF8.GetBytes(responseFormat);

    var header = String.Format(
        "HTTP/1.1 {0}"+Tcp.NL+
        "Server: {1}"+Tcp.NL+
        "Content-Length: {2}"+Tcp.NL+
        "Content-Type: {3}"+Tcp.NL+
        "Connection: close"+Tcp.NL+
        "Cache-Control: {4}"+Tcp.NL+
        Tcp.NL, status, serverName, contentBytes.Length, contentType, cacheControl);

    var headerBytes = Encoding.UTF8.GetBytes(header);

    await networkStream.WriteAsync(headerBytes);
    await networkStream.WriteAsync(contentBytes);

    await networkStream.FlushAsync();
    networkStream.Dispose();

    Tclog.D(myname, "- id="+clientId.ToString());
  }
  /// <summary>
  /// Dispatches on the request type. NOP and ERROR get the error page; CTRL yields a no-cache HTML
  /// page; IMG and other resources get a one-day private cache. Any missing content falls back to
  /// ProcessReqError.
  /// </summary>
  private async Task ProcessReq()
  {
    var myname = TAG+"/ProcessReq";
      
    Tclog.D(myname, "v id="+clientId.ToString());
    Tclog.T(myname, "req="+tcpReq.GetReqString());
    var httpReq = tcpReq.GetHttpReq();

    // buraya 0 gelmemeli
    if(httpReq.GetReqType() == HttpReq.TYPE_NOP) // nop
    {
      Tclog.D(myname, "nop found");
      await ProcessReqError();
    }
    else if(httpReq.GetReqType() == HttpReq.TYPE_ERROR) // error
    {
      await ProcessReqError();
      return;
    }
    else // tpl || res
    {
      var status = "200 OK";
      var contentType = httpReq.GetRespContentType();
      byte[] contentBytes = null;  
      String cacheControl;
    
      if(httpReq.GetReqType() == HttpReq.TYPE_CTRL) // tpl
      {
        Tclog.D(myname, "tpl found");   
        cacheControl = "no-cache";
        var tplString = Netapp.GetHttpServer().GetHttpResp(httpReq)
            .GetResponse();
        // The check is case-sensitive and exact, so a reply starting with "<HTML>" or with leading
        // whitespace is wrapped again.
        if(!tplString.StartsWith("<html>"))
        {
          tplString = "<html><body>"+tplString+"</body></html>";
        } 
        contentBytes = Encoding.UTF8.GetBytes(tplString);
      }
      else
      {
        Tclog.D(myname, "res found");
        // max-age is in seconds; 86400 is one day.
        cacheControl = "private, max-age=86400";
       
        if(httpReq.GetReqType() == HttpReq.TYPE_IMG) // image resource
        {
          try
          {
            // Both paths are resolved to full form with the same trailing Tcp.DS, so the prefix
            // test compares like with like; a file name such as "../x.png" that resolves outside
            // the folder fails it and is refused.
            var imgDir = Path.GetFullPath(AppConfig.imgDirStr+Tcp.DS);
            var fileName = Path.GetFullPath(AppConfig.imgDirStr+Tcp.DS+httpReq.GetFileName()); 
            if(!fileName.StartsWith(imgDir, StringComparison.OrdinalIgnoreCase))
            {
              Tclog.E(myname, "img outside image folder "+fileName);
              await ProcessReqError();
              return;
            }
            if(File.Exists(fileName))
            {
              contentBytes = File.ReadAllBytes(fileName);
              Tclog.D(myname, "img ok "+fileName+" size="
                +contentBytes.Length.ToString());
            }
            else
            {
              Tclog.E(myname, "img not found "+fileName);
              await ProcessReqError();              
              return;
            }
          }
          catch(Exception ex)
          {
            Tclog.D(myname, "img read failed "+ex.Message);
            await ProcessReqError();            
            return;
          }
        }
        else
        {
          // A null result means the template manager has no such resource.
          var responseString = ActivityManager.tplManager
            .GetResourceTemplateResp(httpReq);
          if(responseString == null)
          {
            Tclog.D(myname, "not content "+httpReq.GetFileName());
            await ProcessReqError();
            return;
          }
          Tclog.T(myname, "res content="+responseString);
          contentBytes = Encoding.UTF8.GetBytes(responseString);
          Tclog.D(myname, "res ok "+httpReq.GetFileName()+" size="
                +contentBytes.Length.ToString());
        }
      }
      // Catches any branch above that finished without setting the body.
      if(contentBytes == null)
      {
        Tclog.D(myname, "no content");
        await ProcessReqError();
        return;
      }
      // Same header layout as the error page; Content-Length is the body's byte count, so for
      // example "é" counts as 2 bytes, not 1.
      var header = String.Format(
          "HTTP/1.1 {0}"+Tcp.NL+
          "Server: {1}"+Tcp.NL+
          "Content-Length: {2}"+Tcp.NL+
          "Content-Type: {3}"+Tcp.NL+
          "Connection: close"+Tcp.NL+
          "Cache-Control: {4}"+Tcp.NL+
          Tcp.NL, 
          status, serverName, contentBytes.Length, contentType, cacheControl);
  
      var headerBytes = Encoding.UTF8.GetBytes(header);

      await networkStream.WriteAsync(headerBytes);
      await networkStream.WriteAsync(contentBytes);

      await networkStream.FlushAsync();
      networkStream.Dispose();
    }
    Tclog.D(myname, "- id="+clientId.ToString());
  }
  #endregion
}
