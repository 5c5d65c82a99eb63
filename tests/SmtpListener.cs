/*
 * Plays the server side of SMTP on a loopback port chosen by the operating system. A background
 * loop handles one client at a time: it greets the client, answers each command with a fixed reply
 * and stores the text of each DATA section in Messages. Body then separates a stored message's
 * headers from its body for assertions.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ServerMonitoring.Tests;

/// <summary>
/// A minimal SMTP server on 127.0.0.1 that accepts every message and keeps its DATA text.
/// </summary>
public sealed class SmtpListener : IDisposable
{
    private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    public List<string> Messages { get; } = new();
    /// <summary>
    /// The port is read from the bound endpoint, because the listener was created with port 0.
    /// </summary>
    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public SmtpListener()
    {
        listener.Start();
        _ = Task.Run(Loop);
    }

    private async Task Loop()
    {
        while (true)
        {
            TcpClient client;
            // Accepting throws once Dispose stops the listener, and the loop returns.
            try { client = await listener.AcceptTcpClientAsync(); } catch { return; }
            using (client)
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                // SMTP lines end in CRLF, and AutoFlush sends each reply as soon as it is written.
                var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                writer.WriteLine("220 localhost");
                string? line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Only the first word of a line decides the reply, compared
                    // case-insensitively.
                    var command = line.Split(' ')[0].ToUpperInvariant();
                    if (command == "DATA")
                    {
                        writer.WriteLine("354 go on");
                        var data = new StringBuilder();
                        while ((line = reader.ReadLine()) != null && line != ".") data.AppendLine(line);
                        // Locked because tests read Messages from another thread.
                        lock (Messages) Messages.Add(data.ToString());
                        writer.WriteLine("250 queued");
                    }
                    else if (command == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        break;
                    }
                    else
                    {
                        // Every other command, such as EHLO, MAIL FROM or RCPT TO, is accepted
                        // with 250.
                        writer.WriteLine("250 ok");
                    }
                }
            }
        }
    }

    /// <summary>The text of a message's body, decoded where it is sent as Base64.</summary>
    public static string Body(string message)
    {
        // The headers end at the first blank line. Splitting into at most 2 parts keeps any blank
        // lines inside the body.
        var parts = message.Replace("\r\n", "\n").Split("\n\n", 2);
        // Newlines are removed before decoding because the Base64 body arrives in wrapped lines.
        return parts[0].Contains("Content-Transfer-Encoding: base64") ? Encoding.UTF8.GetString(Convert.FromBase64String(parts[1].Replace("\n", ""))) : parts[1];
    }

    public void Dispose() => listener.Stop();
}
