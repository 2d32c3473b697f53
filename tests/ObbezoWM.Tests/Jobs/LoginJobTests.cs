using Xunit;

namespace ObbezoWM.Tests.Jobs;

/// <summary>Log in, version, log out and auto log-out, from the login page of the started program.</summary>
public class LoginJobTests : JobTest
{
    [Fact]
    public void LogInShowsTheMenuOfTheWarehouseAndTheUsersPermissions()
    {
        Assert.Contains("== Demo Ltd - Main Warehouse ==", LogIn());
        Assert.Contains("Operations", Screen);
        // the password, and the token made from it, are not kept in the preferences
        var preferences = File.ReadAllText(Path.Combine(DeviceData, "Obbezo.WM", "preferences.json"));
        Assert.DoesNotContain("LastUserPassword", preferences);
        Assert.DoesNotContain(Convert.ToBase64String("demo:demo"u8), preferences);
        Run("tap Log Out", "answer Yes");

        // picker has two warehouses and no default, and fewer permissions.
        Assert.Contains("Login Warehouse", LogIn("picker", "pick123"));
        Run("tap North Depot");
        Assert.Contains("== Login Warehouse > Demo Ltd - North Depot ==", Screen);
        Assert.DoesNotContain("Operations", Screen);
    }

    [Fact]
    public void AWrongPasswordShowsTheServersMessage()
    {
        LogIn("demo", "wrong");
        Assert.Contains("alert: Login Failed", Screen);
        Assert.Contains("Invalid username or password.", Screen);
    }

    [Fact]
    public void ALoginHeldByAnotherDeviceIsTakenOverWhenTheUserAgrees()
    {
        Assert.Equal(63, (int)Server.Get("WAB/Login?deviceID=OTHER")["APIVersionNumber"]);
        LogIn();
        Assert.Contains("Already logged-in to device OTHER.", Screen);
        Run("answer Yes");
        Assert.Contains("== Demo Ltd - Main Warehouse ==", Screen);
        var mine = (string)Server.Get("WAB/Login?deviceID=OTHER");
        Assert.StartsWith("Already logged-in to device", mine);
        // a second handheld, with a data folder of its own, is another device and takes the login over in turn
        var other = OtherDevice("tap Server", $"type 2 {Server.Url}", "type 3 1", "tap OK", "type 2 demo", "type 3 demo", "answer Yes");
        Assert.Contains(mine, other);
        Assert.Contains("== Demo Ltd - Main Warehouse ==", other);
        Assert.NotEqual(mine, (string)Server.Get("WAB/Login?deviceID=OTHER"));
    }

    [Fact]
    public void TheVersionPageListsTheServersAssemblies()
    {
        // before a server is set, Version says so
        Run("tap Version");
        Assert.Contains("Server has not been configured for this device.", Screen);
        Run("answer", "tap Server", $"type 2 {Server.Url}", "type 3 1", "tap OK", "tap Version");
        Assert.Contains("Version 1.63.0", Screen);
        Assert.Contains("WabServer |", Screen);
    }

    [Fact]
    public void LogOutReturnsToTheLoginPageAndEndsTheLoginOnTheServer()
    {
        LogIn();
        Run("tap Log Out", "answer Yes");
        Assert.StartsWith("== Login ==", Screen);
        Assert.Equal(63, (int)Server.Get("WAB/Login?deviceID=OTHER")["APIVersionNumber"]);
    }

}

/// <summary>Auto log-out, with the company's AutoLogoutInterval set to one minute.</summary>
public class AutoLogoutTests : JobTest
{
    public AutoLogoutTests() : base(seed: data => File.WriteAllText(Path.Combine(data, "settings.json"),
        File.ReadAllText(Path.Combine(data, "settings.json")).Replace("\"AutoLogoutInterval\", \"Value\": \"5\"", "\"AutoLogoutInterval\", \"Value\": \"1\""))) { }

    [Fact]
    public void APauseLongerThanTheIntervalLogsOut()
    {
        LogIn();
        Run("home", "front");
        Assert.Contains("== Demo Ltd - Main Warehouse ==", Screen);
        Run("home", "wait 61", "front");
        Assert.StartsWith("== Login ==", Screen);
        Assert.Contains("Automatically logged-out due to inactivity", Screen);
    }
}

/// <summary>The login's version check against a server of another API version.</summary>
public class LoginVersionTests : JobTest
{
    public LoginVersionTests() : base("--apiVersion 62") { }

    [Fact]
    public void AServerOfALowerApiVersionIsRefused()
    {
        LogIn();
        Assert.Contains("confirm: Version Mismatch", Screen);
        Assert.Contains("higher than the Server API Version (62)", Screen);
        Run("answer Cancel");
        Assert.StartsWith("== Login ==", Screen);
    }
}
