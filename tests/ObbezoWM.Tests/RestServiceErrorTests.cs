/*
 * Checks how RestService turns server answers into results or exceptions by pointing it at a local
 * HttpListener that replies with whatever status and body a test last set. ReplyServer is shared
 * across the test class as a class fixture. Each test sets Status and Body before its call and
 * reads LastPath afterwards, and xUnit runs the tests in one class one after another.
 * SignedInRestService replaces the stored-login lookup with a fixed login whose URL is the
 * server's. When the container is empty, the fixture registers a device id in AppContainer,
 * because the client hashes it into request headers.
 */
using Xunit;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Dependency;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.Models.Web;

namespace ObbezoWM.Tests;

/// <summary>
/// A server on a free loopback port that answers every request with the status and body set last.
/// </summary>
public sealed class ReplyServer : IDisposable
{
    readonly HttpListener listener = new();
    public string Url { get; }
    /// <summary>
    /// Until a test changes them, these defaults answer 200 with an empty JSON array.
    /// </summary>
    public int Status { get; set; } = 200;
    public string Body { get; set; } = "[]";
    /// <summary>
    /// Set from each request's absolute path, such as /api/WAB/GetSettings, so tests can check
    /// which route a call reached.
    /// </summary>
    public string LastPath { get; private set; }

    class Device : IDeviceInfo { public string GetDeviceID() => "test-device"; }

    public ReplyServer()
    {
        // Binding to port 0 lets the operating system pick a free port; the probe is stopped
        // before HttpListener binds that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // Url carries the /api/ suffix that the client builds routes on, while the listener prefix
        // is the root, so any path on the port is answered.
        Url = $"http://127.0.0.1:{port}/api/";
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Serve runs in the background for the life of the fixture, and the discarded task keeps
        // its errors inside it.
        _ = Task.Run(Serve);

        // The client hashes the device id into its headers; it finds the device through the app container.
        if (AppContainer.Container == null)
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(new Device()).As<IDeviceInfo>();
            AppContainer.Container = builder.Build();
        }
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            // Closing the listener in Dispose makes GetContextAsync throw, which ends the loop.
            try { ctx = await listener.GetContextAsync(); } catch { return; }
            LastPath = ctx.Request.Url.AbsolutePath;
            // Status and Body are read on each request, so a value set by a test applies to its
            // next call.
            var bytes = Encoding.UTF8.GetBytes(Body);
            ctx.Response.StatusCode = Status;
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = bytes.Length;
            await ctx.Response.OutputStream.WriteAsync(bytes);
            ctx.Response.Close();
        }
    }

    public void Dispose() => listener.Close();
}

/// <summary>
/// RestService signed in to the reply server (instead of the user stored on the device).
/// </summary>
public class SignedInRestService : RestService
{
    readonly UserLogin login;
    /// <summary>
    /// GetAuthToken comes from RestService; the login carries the server's URL, so every request
    /// goes to the reply server.
    /// </summary>
    public SignedInRestService(string url) => login = new UserLogin { ID = 1, WebAPIURL = url, CompanyID = 1, AuthToken = GetAuthToken("user", "pw") };
    /// <summary>
    /// The sync and async lookups return the same fixed login, so either code path in RestService
    /// uses it.
    /// </summary>
    protected override IObbezoWebCredential GetCurrentUserLoginSync() => login;
    protected override Task<IObbezoWebCredential> GetCurrentUserLogin() => Task.FromResult<IObbezoWebCredential>(login);
}

/// <summary>
/// How RestService turns the server's error answers into the exceptions the screens handle.
/// </summary>
[Collection("AppContainer")]
public class RestServiceErrorTests : IClassFixture<ReplyServer>
{
    readonly ReplyServer server;

    public RestServiceErrorTests(ReplyServer server) => this.server = server;

    /// <summary>
    /// Each case pairs a status and body with an exception type and a message fragment. For 422,
    /// ExceptionMessage wins over Message when both are present. For 404, the message names the
    /// route even when the body is empty. For 500, the result is a plain Exception carrying the
    /// server message and the status code.
    /// </summary>
    [Theory]
    [InlineData(422, "{\"Message\":\"Bin A01 is closed\"}", typeof(FriendlyWebException), "Bin A01 is closed (Server 422)")]
    [InlineData(422, "{\"ExceptionMessage\":\"Serial SN1 is allocated\",\"Message\":\"An error has occurred.\"}", typeof(FriendlyWebException), "Serial SN1 is allocated (Server 422)")]
    [InlineData(404, "{\"Message\":\"No such route\"}", typeof(NotFound404Exception), "WAB/GetSettings")]
    [InlineData(404, "", typeof(NotFound404Exception), "WAB/GetSettings")]
    [InlineData(500, "{\"Message\":\"Database offline\"}", typeof(Exception), "Database offline (Server 500)")]
    public async Task Error_status_and_body_map_to_exception(int status, string body, Type expected, string messagePart)
    {
        server.Status = status;
        server.Body = body;

        // ThrowsAnyAsync accepts subclasses, so IsType below checks the exact type; for 500 that
        // means exactly Exception.
        var ex = await Assert.ThrowsAnyAsync<Exception>(() => new SignedInRestService(server.Url).GetSettings());

        Assert.IsType(expected, ex);
        Assert.Contains(messagePart, ex.Message);
    }

    [Fact]
    public async Task Serial_selection_error_carries_the_failed_serials()
    {
        server.Status = 422;
        // Type SerialSelection in the body is expected to select the dedicated exception, and
        // Status 2 in the failure is expected to read as LeftSystem.
        server.Body = "{\"Type\":\"SerialSelection\",\"Message\":\"Serials not found\",\"ItemID\":42,\"BinName\":\"A01\"," +
                      "\"SerialSelectionFailures\":[{\"IdentificationNo\":\"SN1\",\"QuantityMissing\":1,\"Status\":2,\"ActualLocations\":[]}]}";

        // ThrowsAsync requires the exact type, not a subclass.
        var ex = await Assert.ThrowsAsync<SerialSelectionExceptionShared>(() =>
            new SignedInRestService(server.Url).ValidateSerial(new SerialValidationRequest { IdentificationNo = "SN1", Quantity = 1, StockItemID = 42 }));

        // The request is expected to reach the WABStockItem controller under the /api/ prefix.
        Assert.Equal("/api/WABStockItem/ValidateSerial", server.LastPath);
        Assert.Equal(42, ex.Details.ItemID);
        Assert.Equal("A01", ex.Details.BinName);
        var failure = Assert.Single(ex.Details.SerialSelectionFailures);
        Assert.Equal("SN1", failure.IdentificationNo);
        Assert.Equal(SerialSelectionExceptionDetails.SerialSelectionFailure.FailureReason.LeftSystem, failure.Status);
    }

    [Fact]
    public async Task Success_body_is_read_as_the_result()
    {
        server.Status = 200;
        server.Body = "[{\"Key\":\"ShowSerialListOnPick\",\"Value\":\"true\"}]";

        // ToList runs the result once, so the checks below work on a fixed list.
        var settings = (await new SignedInRestService(server.Url).GetSettings()).ToList();

        Assert.Equal("/api/WAB/GetSettings", server.LastPath);
        // Single with a predicate fails when no setting, or more than one setting, has this key.
        Assert.Equal("true", Assert.Single(settings, s => s.Key == "ShowSerialListOnPick").Value);
    }
}
