using System.Diagnostics;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using ServerMonitoring.Common;

namespace ServerMonitoring.Tests;

/// <summary>
/// The web API started as the README starts it, on a free port of 127.0.0.1, in the tests' folder
/// so that it shares their settings and database file.
/// </summary>
public sealed class WebApi : IDisposable
{
    private readonly Process process;
    public HttpClient Client { get; }

    public WebApi() : this(RecordingListener.FreePort())
    {
    }

    /// <summary>On a port of the caller's choice.</summary>
    internal WebApi(int port)
    {
        Database.Clear();
        var url = $"http://127.0.0.1:{port}";
        var start = new ProcessStartInfo("dotnet", $"ServerMonitoring.WebApiCore.dll --urls {url}") { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true };
        start.Environment["Logging__LogLevel__Default"] = "Warning";
        process = Process.Start(start)!;
        process.OutputDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        Client = new HttpClient { BaseAddress = new Uri(url + "/api/") };
        for (int i = 0; i < 100; i++)
        {
            try { Client.GetAsync("Process/GetProcesses").Result.EnsureSuccessStatusCode(); return; }
            catch (Exception) { Thread.Sleep(100); }
        }
        throw new TimeoutException("the web API did not start");
    }

    /// <summary>An agent's key pair, as the agent makes it.</summary>
    public static X509Certificate2 NewCertificate()
    {
        using var rsa = RSA.Create(2048);
        var created = new CertificateRequest("CN=" + Guid.NewGuid(), rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));
        return X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pkcs12), null);
    }

    /// <summary>Joins as an agent does and returns the server id that the API gives back.</summary>
    public short Join(X509Certificate2 certificate, string machine = "web01")
    {
        var request = new JoinRequest { AgentName = certificate.Subject[3..], Certificate = certificate.GetRawCertDataString(), MachineName = machine, Uri = "203.0.113.5", Os = OsEnum.Linux };
        Client.PostAsJsonAsync("Join/Join/", request).Result.EnsureSuccessStatusCode();
        var answer = Client.PostAsJsonAsync("Server/GetServerByAgentName", request.AgentName).Result;
        return JsonConvert.DeserializeObject<ServerDto>(answer.Content.ReadAsStringAsync().Result)!.Id;
    }

    /// <summary>Posts data signed with the certificate, as the agent's PostToBroker does.</summary>
    public HttpResponseMessage Post(string path, object data, X509Certificate2 certificate)
    {
        var message = new SignedMessage { Message = JsonConvert.SerializeObject(data) };
        message.Signature = new Signing(certificate, message.Message).GetSignature();
        return Client.PostAsJsonAsync(path, message).Result;
    }

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
    }
}
