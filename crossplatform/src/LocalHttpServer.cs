using System;
using System.Net;
using System.Net.Sockets;
using syrinex.logger;
using syrinex.util.common;

/// <summary>
/// The loopback end of the web sign-in's redirect: listens on a free port of 127.0.0.1 until one request carrying a
/// "code" arrives, hands the code and the callback to the handler, and answers with what the handler returns.
/// </summary>
internal class LocalHttpServer
{
    private readonly HttpListener listener = new HttpListener();
    private readonly Func<string, Action<string>, (string, byte[])> handler;
    private readonly Action<string> callback;

    internal LocalHttpServer(Func<string, Action<string>, (string, byte[])> handler, Action<string> callback)
    {
        this.handler = handler;
        this.callback = callback;
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
        listener.Start();
        ThreadUtils.StartBackgroundThread("LocalHttpServer", Serve);
    }

    internal int Port { get; }

    private void Serve()
    {
        try
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string code = WebHelpers.ParseQueryString(context.Request.Url.ToString())["code"];
                if (code == null)
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    continue;
                }
                (string contentType, byte[] body) = handler(code, callback);
                context.Response.ContentType = contentType;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
                break;
            }
        }
        catch (Exception e)
        {
            Logger.Info2(Logger.GetLogPrefix(), "local redirect server failed", e);
        }
        finally
        {
            listener.Close();
        }
    }
}
