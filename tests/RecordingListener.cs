/*
 * Serves HTTP on the loopback address for tests and records what arrives. The constructor picks a
 * port, starts an HttpListener and runs Loop in the background. Loop logs each request and then
 * replies through the Answer callback, which tests may replace.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ServerMonitoring.Tests;

/// <summary>
/// An HTTP listener on 127.0.0.1 that records each request's path and body and answers with the
/// status and body that the test gives for the path.
/// </summary>
public sealed class RecordingListener : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    public List<(string Path, string Body)> Requests { get; } = new();
    /// <summary>
    /// By default every path gets status 200 with an empty body.
    /// </summary>
    public Func<string, (int Status, string Body)> Answer { get; set; } = _ => (200, "");
    public int Port { get; }
    public string Url => $"http://127.0.0.1:{Port}";

    public RecordingListener(int port = 0)
    {
        // A port of 0 means any free port.
        Port = port == 0 ? FreePort() : port;
        listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
        listener.Start();
        _ = Task.Run(Loop);
    }

    /// <summary>
    /// Binding to port 0 makes the operating system choose a free loopback port. The socket is
    /// closed again so that the caller can bind that port.
    /// </summary>
    public static int FreePort()
    {
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        var port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        return port;
    }

    private async Task Loop()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            // GetContextAsync throws once Dispose closes the listener, and the loop ends there.
            try { context = await listener.GetContextAsync(); } catch { return; }
            var body = new StreamReader(context.Request.InputStream).ReadToEnd();
            var path = context.Request.Url!.AbsolutePath;
            // The loop runs on a pool thread while tests read Requests, so writes happen under a
            // lock on the list.
            lock (Requests) Requests.Add((path, body));
            var (status, answer) = Answer(path);
            context.Response.StatusCode = status;
            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
    }

    public void Dispose() => listener.Close();
}
