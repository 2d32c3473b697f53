using Xunit;

namespace ObbezoWM.Tests.Jobs;

/// <summary>Scanner input of the Android head: broadcast intents, the keyboard wedge, focus and the activity's lifecycle.</summary>
public class ScannerTests : JobTest
{
    /// <summary>Scans a code and answers the login page's "not a login code" alert; returns the screen after the scan.</summary>
    string Scan(string command)
    {
        var screen = Run(command);
        if (screen.Contains("alert: Error")) Run("answer");
        return screen;
    }

    [Fact]
    public void EachScannerActionDeliversTheCodeFromItsExtra()
    {
        var actions = new[] { "com.se4500.onDecodeComplete", "com.android.server.scannerservice.broadcast", "com.obbezo.barcoding", "obbezo",
            "com.datalogic.decodewedge.decode_action", "unitech.scanservice.data", "scan.rcv.message" };
        foreach (var action in actions)
        {
            var screen = Scan($"scan CODE-{action.Length} {action}");
            Assert.True(screen.Contains($"-- toast: Scanned Code CODE-{action.Length}"), action + ":\n" + screen);
        }
        Assert.Contains("Please scan a Login QR Code", Scan("scan ABC123"));
        // A registered action that the receiver has no extra for, and an action nothing registered.
        Assert.Contains("Scanned Code Intent com.scan.onEndScan unknown. Setup configurations incorrect.", Scan("scan ABC123 com.scan.onEndScan"));
        Assert.DoesNotContain("Scanned Code", Scan("scan ABC123 com.example.scan"));
    }

    [Fact]
    public void AScanIsNotDeliveredWhileAFieldHasFocusOrTheAppIsPaused()
    {
        Run("tap 2");
        Assert.DoesNotContain("Scanned Code", Scan("scan FOCUS1"));
        Run("back");
        Assert.Contains("Scanned Code FOCUS2", Scan("scan FOCUS2"));

        Run("pause");
        Assert.DoesNotContain("Scanned Code", Scan("scan PAUSED1"));
        Run("resume");
        Assert.Contains("Scanned Code PAUSED2", Scan("scan PAUSED2"));
    }

    [Fact]
    public void TheKeyboardWedgeBuffersKeysUntilEnter()
    {
        Assert.Contains("-- toast: Scanned Code ABC123", Scan("wedge ABC123"));
        Assert.Contains("-- toast: Scanned Code xyz9", Scan("wedge xyz9"));
        Run("tap 2", "wedge demo");
        Assert.Contains("entry (Username): demo", Screen);
        Assert.DoesNotContain("Scanned Code", Screen);
    }
}
