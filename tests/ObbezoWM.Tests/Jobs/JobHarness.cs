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
    public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
    readonly Process process;
    readonly string data = Directory.CreateTempSubdirectory("wab-data").FullName;
    public string Url { get; }

    /// <param name="seed">changes the copy of the seed data before the server reads it</param>
    public Server(string options = "", Action<string> seed = null)
    {
        foreach (var f in Directory.GetFiles(Path.Combine(Root, "stubs/WabServer/data"))) File.Copy(f, Path.Combine(data, Path.GetFileName(f)));
        seed?.Invoke(data);
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}/api/";
        var dll = Path.Combine(Root, "stubs/WabServer/bin/Debug/net10.0/WabServer.dll");
        process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://127.0.0.1:{port} --data \"{data}\" {options}")
        { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false });
        using var listening = new ManualResetEventSlim();
        process.OutputDataReceived += (_, e) => { if (e.Data?.Contains("Now listening on") == true) listening.Set(); };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        Assert.True(listening.Wait(TimeSpan.FromSeconds(30)), "WabServer did not start");
    }

    /// <summary>GET a route as a user, to see what the server holds.</summary>
    public JsonNode Get(string route, string user = "demo", string password = "demo")
    {
        using var http = new HttpClient();
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.Latin1.GetBytes(user + ":" + password)));
        var reply = http.GetAsync(Url + route + (route.Contains('?') ? "&" : "?") + "companyID=1").Result;
        return JsonNode.Parse(reply.Content.ReadAsStringAsync().Result);
    }

    /// <summary>POST to a route as a user (a change made elsewhere, e.g. on another device); the reply's status.</summary>
    public HttpStatusCode Post(string route, string json = "", string user = "demo", string password = "demo")
    {
        using var http = new HttpClient();
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.Latin1.GetBytes(user + ":" + password)));
        return http.PostAsync(Url + route + (route.Contains('?') ? "&" : "?") + "companyID=1", new StringContent(json, Encoding.UTF8, "application/json")).Result.StatusCode;
    }

    public void Dispose()
    {
        try { process.Kill(true); } catch (InvalidOperationException) { }
        Directory.Delete(data, true);
    }
}

/// <summary>
/// The program started by stubs/DeviceHost in a process of its own (MainActivity on the Android stand-in), on a fresh
/// data folder, against a fresh server; the test types the device's commands and reads its screens.
/// </summary>
public abstract class JobTest : IDisposable
{
    const string End = "<<end of screen>>";
    protected readonly Server Server;
    readonly string data = Directory.CreateTempSubdirectory("device").FullName;
    /// <summary>The device's data folder (its preferences and SQLite file).</summary>
    protected string DeviceData => data;
    readonly Process device;
    protected string Screen;

    /// <param name="deviceOptions">more DeviceHost options, e.g. "--timeout 3"</param>
    /// <param name="culture">the device's locale (LC_ALL), e.g. "de_DE.UTF-8"; else the machine's</param>
    protected JobTest(string serverOptions = "", Action<string> seed = null, string deviceOptions = "", string culture = null)
    {
        Server = new Server(serverOptions, seed);
        var dll = Path.Combine(Server.Root, "stubs/DeviceHost/bin/Debug/net10.0/DeviceHost.dll");
        var start = new ProcessStartInfo("dotnet", $"\"{dll}\" --data \"{data}\" --end \"{End}\" {deviceOptions}")
        { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
        if (culture != null) start.Environment["LC_ALL"] = culture;
        device = Process.Start(start);
        device.ErrorDataReceived += (_, _) => { };
        device.BeginErrorReadLine();
        Screen = Read();
    }

    string Read()
    {
        var screen = new StringBuilder();
        for (var line = device.StandardOutput.ReadLine(); line != End; line = device.StandardOutput.ReadLine())
        {
            Assert.True(line != null, "DeviceHost ended: " + screen);
            if (!line.StartsWith("> ")) screen.AppendLine(line);
        }
        return screen.ToString();
    }

    /// <summary>Runs each command on the device and returns the last screen; a command the device refuses fails the test.</summary>
    protected string Run(params string[] commands)
    {
        foreach (var c in commands)
        {
            device.StandardInput.WriteLine(c);
            Screen = Read();
            Assert.False(Screen.StartsWith("error:"), c + " -> " + Screen);
        }
        return Screen;
    }

    /// <summary>Runs the commands on a second handheld (DeviceHost on a data folder of its own) and returns all it printed.</summary>
    protected string OtherDevice(params string[] commands)
    {
        var folder = Directory.CreateTempSubdirectory("device").FullName;
        var dll = Path.Combine(Server.Root, "stubs/DeviceHost/bin/Debug/net10.0/DeviceHost.dll");
        using var other = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --data \"{folder}\"") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false });
        other.StandardInput.Write(string.Join("\n", commands.Append("quit")) + "\n");
        var output = other.StandardOutput.ReadToEnd();
        other.WaitForExit();
        Directory.Delete(folder, true);
        return output;
    }

    /// <summary>Quantity on hand of an item in a bin of the user's warehouse, as the server holds it.</summary>
    protected decimal InBin(int item, string bin) => Server.Get($"WABStockItem/GetBinItems?stockitemID={item}").AsArray()
        .Where(b => (string)b["n"] == bin).Sum(b => (decimal)b["qis"]);

    /// <summary>Adds a row (JSON) to a table of the seed copy in folder data.</summary>
    protected static void AddRow(string data, string table, string row)
    {
        var file = Path.Combine(data, table + ".json");
        var rows = JsonNode.Parse(File.ReadAllText(file)).AsArray();
        rows.Add(JsonNode.Parse(row));
        File.WriteAllText(file, rows.ToJsonString());
    }

    /// <summary>Replaces text in a table of the seed copy in folder data.</summary>
    protected static void Edit(string data, string table, string text, string by)
    {
        var file = Path.Combine(data, table + ".json");
        File.WriteAllText(file, File.ReadAllText(file).Replace(text, by));
    }

    /// <summary>Sets the server on the login page, then logs in (Enter in the password logs in).</summary>
    protected string LogIn(string user = "demo", string password = "demo")
    {
        Run("tap Server", $"type 2 {Server.Url}", "type 3 1", "tap OK");
        return Run($"type 2 {user}", $"type 3 {password}");
    }

    public void Dispose()
    {
        device.StandardInput.WriteLine("quit");
        if (!device.WaitForExit(10000)) device.Kill(true);
        Server.Dispose();
        Directory.Delete(data, true);
    }
}
