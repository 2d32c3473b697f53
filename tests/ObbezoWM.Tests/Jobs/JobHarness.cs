using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObbezoWM.Tests.Jobs;

/// <summary>
/// stubs/WabServer run as its own process on a free loopback port, on a fresh copy of its seed data.
/// </summary>
public sealed class Server : IDisposable
{
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
    readonly Process process;
    readonly string data = Directory.CreateTempSubdirectory("wab-data").FullName;
    public string Url { get; }

    public Server()
    {
        var seed = Path.Combine(Root, "stubs/WabServer/data");
        foreach (var f in Directory.GetFiles(seed)) File.Copy(f, Path.Combine(data, Path.GetFileName(f)));
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}/api/";
        var dll = Path.Combine(Root, "stubs/WabServer/bin/Debug/net10.0/WabServer.dll");
        process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://127.0.0.1:{port} --data \"{data}\"")
        { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false });
        process.ErrorDataReceived += (_, _) => { };
        process.BeginErrorReadLine();
        string line;
        while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("Now listening on")) { }
        process.BeginOutputReadLine();
    }

    /// <summary>GET a route as a user, to see what the server holds.</summary>
    public JsonNode Get(string route, string user = "demo", string password = "demo")
    {
        using var http = new HttpClient();
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.Latin1.GetBytes(user + ":" + password)));
        var reply = http.GetAsync(Url + route + (route.Contains('?') ? "&" : "?") + "companyID=1").Result;
        return JsonNode.Parse(reply.Content.ReadAsStringAsync().Result);
    }

    public void Dispose()
    {
        try { process.Kill(true); } catch (InvalidOperationException) { }
        Directory.Delete(data, true);
    }
}

/// <summary>
/// The program started as stubs/DeviceHost starts it (MainActivity on the Android stand-in), on a fresh data folder,
/// against a fresh server; the helpers log in the way a user does.
/// </summary>
public abstract class JobTest : IDisposable
{
    protected readonly Server Server = new();
    protected readonly DeviceHost.Device Device = new(Directory.CreateTempSubdirectory("device").FullName);
    protected string Screen;

    protected JobTest() => Screen = Device.Start();

    /// <summary>Runs each command on the device and returns the last screen; a command the device refuses fails the test.</summary>
    protected string Run(params string[] commands)
    {
        foreach (var c in commands)
        {
            Screen = Device.Run(c);
            Assert.False(Screen.StartsWith("error:"), c + " -> " + Screen);
        }
        return Screen;
    }

    /// <summary>Sets the server on the login page, then logs in.</summary>
    protected string LogIn(string user = "demo", string password = "demo")
    {
        Run("tap Server", $"type URL {Server.Url}", "type Company 1", "tap OK");
        return Run($"type Username {user}", $"type Password {password}", "tap Login");
    }

    public void Dispose()
    {
        Device.Dispose();
        Server.Dispose();
        Directory.Delete(Device.DataDir, true);
    }
}
