/*
 * Tests the Settings screens against four seeds: the default data, data whose print service is
 * stopped and whose zone picking is restricted, and a device culture that writes decimals with a
 * comma. Each test logs in, opens Settings, drives a page through Run commands and checks the
 * screen, and where settings are saved it reads them back from the server. The barcode tests show
 * that the device searches a local copy of the barcode table, which is only refreshed on request.
 * The zone fixture edits the seed files directly instead of through Edit.
 */
using Xunit;

namespace ObbezoWM.Tests.Jobs;

/// <summary>The Settings screens, from the main menu of the started program.</summary>
public class SettingsJobTests : JobTest
{
    [Fact]
    public void RefreshApplicationDataShowsABarcodeAddedOnTheServer()
    {
        LogIn();
        // The barcode is created only on the server, so the device's local table does not hold it
        // yet.
        Assert.Equal(System.Net.HttpStatusCode.OK, Server.Post("WABPick/CreateStockBarcode?ItemID=2&barcode=KETTLE-9"));
        Run("tap Settings", "tap Barcode Search", "scan KETTLE-9");
        // Before a refresh, the local search does not find it.
        Assert.Contains("No items to display.", Screen);
        Run("back", "tap Refresh Application Data");
        // The refresh returns to the main menu.
        Assert.StartsWith("== Demo Ltd - Main Warehouse ==", Screen);
        Run("tap Settings", "tap Barcode Search", "scan KETTLE-9");
        // After the refresh, the new barcode is found with its stock item.
        Assert.Contains("Barcode: KETTLE-9 | Display name: ACS/KETTLE | Type: StockItem", Screen);
    }

    [Fact]
    public void BarcodeSearchFindsBarcodesByValueOrNameInTheLocalTable()
    {
        LogIn();
        // A serial number is found as a TraceableItem barcode.
        Run("tap Settings", "tap Barcode Search", "scan SN-1002");
        Assert.Contains("Barcode: SN-1002 | Display name: SN-1002 | Type: TraceableItem", Screen);
        // Searching by display name ignores case: acs/kettle finds ACS/KETTLE.
        Assert.Contains("1 item(s)", Run("scan acs/kettle"));
        Assert.Contains("Barcode: 5012345678917 | Display name: ACS/KETTLE", Screen);
        Assert.Contains("No items to display.", Run("scan NOPE-1"));
    }

    [Fact]
    public void DefaultPrintersAreSavedOnTheServerAndShownAgain()
    {
        LogIn();
        // Fields 2, 3 and 5 are the label, packing list and courier label printers, as the saved
        // keys below show.
        Run("tap Settings", "tap Default Printer Settings", "pick 2 HP-Office", "pick 3 Zebra-Despatch", "pick 5 Zebra-GoodsIn", "tap Save");
        Run("tap Default Printer Settings");
        Assert.Contains("picker (Select label printer): HP-Office", Screen);
        Assert.Contains("picker (Select courier label printer): Zebra-GoodsIn", Screen);
        // Choosing the None entry clears the label printer.
        Run("pick 2 None - Remove Default Printer", "tap Save");
        // ToDictionary throws if the server returns a key twice.
        var settings = Server.Get("WAB/GetSettings").AsArray().ToDictionary(s => (string)s["Key"], s => (string)s["Value"]);
        // A cleared printer is saved as an empty string, not removed.
        Assert.Equal("", settings["DefaultUserLabelPrinter"]);
        Assert.Equal("Zebra-Despatch", settings["DefaultUserPackingListPrinter"]);
        Assert.Equal("Zebra-GoodsIn", settings["DefaultUserCourierLabelPrinter"]);
    }

    [Fact]
    public void DisplaySettingsKeepTheDatePickerStyle()
    {
        LogIn();
        Run("tap Settings", "tap Display Settings");
        // The default style is Calendar.
        Assert.Contains("picker (Calendar style): Calendar", Screen);
        Run("pick 1 Sliders", "tap 2");
        // Choosing Sliders shows sliders in the date dialog.
        Assert.Contains("| slider: ", Screen);
        Run("answer 15 March 2024");
        Assert.Contains("date (Calendar style): 2024-03-15", Screen);
        // the month slider keeps the day within the month: 31 January moved to April is 30 April
        Run("tap 2", "answer 31 January 2024", "tap 2", "answer 31 April 2024");
        // 31 April does not exist, so the day is clamped to 30.
        Assert.Contains("date (Calendar style): 2024-04-30", Screen);
        // the day slider's 31, then May, is 31 May
        Run("tap 2", "answer 31 May 2024");
        Assert.Contains("date (Calendar style): 2024-05-31", Screen);
        // Reopening the page shows that the saved style persists.
        Run("tap Save", "tap Display Settings");
        Assert.Contains("picker (Calendar style): Sliders", Screen);
        // typed text is read day first, as the dd/MM/yy mask shows it
        Run("pick 1 Keyboard", "tap 2", "answer 15/03/24");
        // 15/03/24 is read as 15 March, day first.
        Assert.Contains("date (Calendar style): 2024-03-15", Screen);
    }

    [Fact]
    public void WeighingScaleSettingsAreSavedAndReadingsShowLive()
    {
        LogIn();
        // The fields set are the baud rate, Manual mode, an interval of 100 and a mask.
        Run("tap Settings", "tap Weighing Scales Settings", "pick 1 9600", "pick 2 Manual", "type 3 100", "type 4 Net * kg", "tap Save");
        Assert.Contains("12.50", Run("scale Gross Wt 12.50 kg"));
        // a new reading is shown, not the older one still held; a negative one is not taken as a weight
        Assert.Contains("7.25", Run("scale Gross Wt 7.25 kg"));
        // A negative reading is not shown as a weight.
        Assert.DoesNotContain("2.00", Run("scale Gross Wt -2.00 kg"));
        // The raw data view shows the scale's line as it was sent.
        Run("tap Show Raw Data:", "wait 2", "scale Gross Wt 3.20 kg");
        Assert.Contains("Gross Wt 3.20 kg", Screen);
        Run("tap Close", "tap Weighing Scales Settings");
        Assert.Contains("picker (Baud rate): 9600", Screen);
        Assert.Contains("picker (Continuous / Manual): Manual", Screen);
        // The label's own spelling, Inteval, is matched as it stands.
        Assert.Contains("entry (Continuous Read Inteval): 100", Screen);
        Assert.Contains("entry (Optional Mask Format): Net * kg", Screen);
        // a scale unplugged is reported on Save
        Run("usb detach", "tap Save");
        // After the USB device is detached, Save reports that it cannot open it.
        Assert.Contains("Failed to open device", Screen);
    }

    [Fact]
    public void TheNfcTagWrittenInSetupLogsTheUserIn()
    {
        LogIn();
        // A blank tag is written for the logged-in user.
        Run("tap Settings", "tap NFC Setup", "nfc blank");
        Assert.Contains("NFC tag updated for demo", Screen);
        Run("back", "back", "tap Log Out", "answer Yes");
        Assert.StartsWith("== Login ==", Screen);
        // On the login page, the written tag logs that user straight back in.
        Assert.StartsWith("== Demo Ltd - Main Warehouse ==", Run("nfc"));
    }

    [Fact]
    public void CheckForAppUpdatesOffersNoRelease()
    {
        LogIn();
        Run("tap Settings", "tap Check For App Updates");
        Assert.StartsWith("== Demo Ltd - Main Warehouse > Settings ==", Screen);
        // No "+--" text on the screen shows that nothing was offered.
        Assert.DoesNotContain("+--", Screen);
    }

    /// <summary>The page grades each scanned code; a scanner intent reaches the page on top.</summary>
    [Fact]
    public void BarcodeScanTestsGradeTheScannedCodes()
    {
        LogIn();
        Run("tap Barcode Scan Tests");
        Assert.Contains("Please scan barcode 00000123456", Screen);
        Run("scan 00000123456");
        // A code that matches is graded Passed, and the page moves on to the next expected code.
        Assert.Contains("1 | Expected: | 00000123456 | Passed | Scanned: | 00000123456", Screen);
        Assert.Contains("Please scan barcode (00)350303411511734290", Screen);
        Run("scan (00)350303411511734291");
        // A code one digit off is graded Failed, with both the expected and the scanned values
        // shown.
        Assert.Contains("2 | Expected: | (00)350303411511734290 | Failed | Scanned: | (00)350303411511734291", Screen);
    }
}

/// <summary>Settings against a company whose print service is stopped, with zone picking and document photos on.</summary>
public class SettingsWithZonesJobTests : JobTest
{
    public SettingsWithZonesJobTests() : base(seed: data =>
    {
        // String.Replace leaves the file as it was if the exact text is not found, so these
        // strings must match the seed files character for character.
        File.WriteAllText(Path.Combine(data, "services.json"), File.ReadAllText(Path.Combine(data, "services.json"))
            .Replace("\"Obbezo WebAPI Service 200c\": \"Running\"", "\"Obbezo WebAPI Service 200c\": \"Stopped\""));
        File.WriteAllText(Path.Combine(data, "settings.json"), File.ReadAllText(Path.Combine(data, "settings.json"))
            .Replace("\"EnableSOPZonePickingRestriction\", \"Value\": \"False\"", "\"EnableSOPZonePickingRestriction\", \"Value\": \"True\""));
    }) { }

    [Fact]
    public void PrintServiceStatusShowsTheServicesAndStartsThePrintService()
    {
        LogIn();
        Run("tap Settings", "tap Print Service Status");
        // Carriage returns are removed so that the expected text, written with \n, matches on any
        // line ending.
        Assert.Contains("Name: Obbezo WebAPI Service 200c\nStatus: Stopped\n", Screen.Replace("\r", ""));
        Assert.Contains("Name: Spooler\nStatus: Running\n", Screen.Replace("\r", ""));
        Assert.Contains("Name: Obbezo Updater Service\nStatus: Stopped\n", Screen.Replace("\r", ""));
        Run("tap Start Print Service");
        Assert.Contains("Name: Obbezo WebAPI Service 200c\nStatus: Running\n", Screen.Replace("\r", ""));
        // The server also reports the service as Running after the start.
        Assert.Equal("Running", (string)Server.Get("WAB/GetServiceStatus?ServiceName=Obbezo WebAPI Service 200c"));
    }

    [Fact]
    public void ChangePickingZonePostsTheUsersZones()
    {
        LogIn();
        Run("tap Settings", "tap Change Picking Zone");
        Assert.Contains("[3] Zone A", Screen);
        Run("scan 5012345678917");
        // A stock item barcode is refused on this page.
        Assert.Contains("Please scan a Zone to select it.", Screen);
        // the check boxes of Zone A and Bulk, then the confirm button
        Run("answer", "tap 4", "tap 8", "tap 10");
        Assert.StartsWith("== Demo Ltd - Main Warehouse > Settings ==", Screen);
        var zones = Server.Get("WABSOP/GetUsersCurrentZones").AsArray().Select(z => (string)z["nm"]);
        // The zones come back in the order they were ticked, Zone A then Bulk.
        Assert.Equal(["Zone A", "Bulk"], zones);
    }
}

/// <summary>The Settings screens on a device whose culture writes decimals with a comma.</summary>
public class SettingsInACommaCultureJobTests : JobTest
{
    /// <summary>
    /// de_DE writes decimals with a comma.
    /// </summary>
    public SettingsInACommaCultureJobTests() : base(culture: "de_DE.UTF-8") { }

    [Fact]
    public void AScaleReadingWithADecimalPointKeepsItsValue()
    {
        LogIn();
        Run("tap Settings", "tap Weighing Scales Settings", "pick 1 9600", "pick 2 Manual", "tap Save");
        Assert.Contains("12,50", Run("scale Gross Wt 12.50 kg"));
        // The absence of 1250 shows the point was read as a decimal point, not dropped as a group
        // separator.
        Assert.DoesNotContain("1250", Screen);
    }
}
