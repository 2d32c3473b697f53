/*
 * Drives the app through scripted steps (Run) and checks the current screen text and the server's
 * records. It covers scanning from each source, Bluetooth scanner reconnection, label printing and
 * photo uploads. The second class calls BarcodeService directly over an InMemoryRepository holding
 * one barcode and the format setting.
 */
using Obbezo.WM.Models.Coordinators;
using Obbezo.WM.Models.Infrastructure;
using Xunit;

namespace ObbezoWM.Tests.Jobs;

/// <summary>Scanning sources, label printing and photos, with a custom barcode format and document photos on.</summary>
public class DeviceJobTests : JobTest
{
    /// <summary>
    /// The seed puts the two Key/Value entries into the seeded settings.json by replacing the
    /// opening bracket of its JSON array, ahead of the seeded settings. StockCode@Quantity is what
    /// lets the third scan below, 5012345678917@5, resolve.
    /// </summary>
    public DeviceJobTests() : base(seed: data => File.WriteAllText(Path.Combine(data, "settings.json"), File.ReadAllText(Path.Combine(data, "settings.json"))
        .Replace("[", "[\n  { \"Key\": \"CustomBarcodeFormat\", \"Value\": \"StockCode@Quantity\" },\n  { \"Key\": \"IsDMSAvailable\", \"Value\": \"True\" },"))) { }

    /// <summary>Each source and each barcode form reaches the scanning page as the item; an unknown code is reported.</summary>
    [Fact]
    public void ScansFromEverySourceAreResolvedForTheScanningPage()
    {
        LogIn();
        Run("tap Stock Enquiry");
        // A GS1 scan, an HIBC code from the keyboard wedge and a custom-format code all name the
        // same item, so each must open ACS/KETTLE's Info tab. Back returns to Stock Enquiry for
        // the next scan.
        foreach (var scan in new[] { "scan (01)05012345678917(10)LOT1", "wedge +A12350123456789170", "scan 5012345678917@5" })
        {
            Assert.StartsWith("== Demo Ltd - Main Warehouse > Stock Enquiry > Item - ACS/KETTLE > Info ==", Run(scan));
            Run("back");
        }
        // the toolbar's camera button opens the scanner page, which reads the code
        Run("tap 1", "camera 5012345678917");
        Assert.StartsWith("== Demo Ltd - Main Warehouse > Stock Enquiry > Item - ACS/KETTLE > Info ==", Screen);
        // +A123NOPE0 is a well-formed HIBC code whose product, NOPE, is not held, so resolving it
        // ends in the not-recognised message.
        Run("back", "scan +A123NOPE0");
        Assert.Contains("Barcode not recognised", Screen);
    }

    [Fact]
    public void TheBluetoothScannerChosenInSettingsScansAndReconnectsOnResume()
    {
        LogIn();
        Run("tap Settings", "tap Bluetooth Devices Settings");
        Assert.Contains("BT Barcode Scanner", Screen);
        Run("tap BT Barcode Scanner", "wait 1", "back", "back", "tap Barcode Scan Tests", "bt 00000123456");
        Assert.Contains("1 | Expected: | 00000123456 | Passed", Screen);
        // Home and front send the app to the background and back. The second code, row 2, passes
        // only if the chosen scanner is connected again after the resume.
        Run("home", "front", "wait 1", "bt (00)350303411511734290");
        Assert.Contains("2 | Expected: | (00)350303411511734290 | Passed", Screen);
    }

    [Fact]
    public void PrintingAnItemsLabelsIsRecordedByTheServer()
    {
        LogIn();
        // the item's print button, then one more label
        Run("tap Stock Enquiry", "scan 5012345678917", "tap 13", "tap +", "tap Print");
        Assert.StartsWith("== Demo Ltd - Main Warehouse > Stock Enquiry > Item - ACS/KETTLE > Info ==", Screen);
        // Exactly one print must be logged; quantity 2 is the item's one label plus the tap on +.
        var print = Assert.Single(Server.Get("WABLog/Get?table=printLog").AsArray());
        Assert.Equal(("Zebra-GoodsIn", "Stock Label", 2, "ACS/KETTLE"), ((string)print["Printer"], (string)print["Label"], (int)print["Quantity"], (string)print["Reference"]));
    }

    [Fact]
    public void PhotosAreStoredByTheServerAgainstTheItemAndTheReturn()
    {
        LogIn();
        Assert.Null(Server.Get("StockItemImages/GetDefaultImageByteArray?itemCode=ACS%2FKETTLE"));
        // the camera button of the item's Info tab
        Run("tap Stock Enquiry", "scan 5012345678917", "tap 12");
        Assert.Contains("(image image)", Screen);
        Assert.StartsWith("iVBORw0KGgo", (string)Server.Get("StockItemImages/GetDefaultImageByteArray?itemCode=ACS%2FKETTLE"));

        // the camera button of the return
        Run("back", "back", "tap SOP Returns", "tap SR-2001", "tap 8");
        Assert.Contains("SOP Return photo added", Screen);
        var upload = Assert.Single(Server.Get("WABLog/Get?table=uploads").AsArray());
        Assert.Equal(("SalesReturn", "20"), ((string)upload["Kind"], (string)upload["ForeignID"]));
    }
}

/// <summary>The custom barcode format (setting CustomBarcodeFormat) as BarcodeService resolves it, after the local table.</summary>
public class CustomBarcodeFormatTests
{
    /// <summary>
    /// BarcodeService reads the format from the Setting row held beside the barcode, so each case
    /// changes only that row's Value.
    /// </summary>
    static Task<Barcode> Resolve(string scan, string format)
    {
        var repo = new InMemoryRepository(
            new Barcode { Value = "5012345678900", DisplayName = "WIDGET", Type = BarcodeType.StockItem, ForeignID = 1 },
            new Setting { Key = "CustomBarcodeFormat", Value = format });
        return new BarcodeService(repo, new AppDataCoordinator(null, repo, null)).Resolve(scan);
    }

    /// <summary>
    /// The scan's @-separated fields follow the format's order, so LOT7@5012345678900@3 gives
    /// number LOT7, stock code 5012345678900 and quantity 3. A quantity that is not a number (x)
    /// gives 1, and a format without IDNumber leaves the number empty rather than null.
    /// </summary>
    [Theory]
    [InlineData("5012345678900@12", "StockCode@Quantity", 12.0, "")]
    [InlineData("LOT7@5012345678900@3", "IDNumber@StockCode@Quantity", 3.0, "LOT7")]
    [InlineData("5012345678900@x", "StockCode@Quantity", 1.0, "")]
    public async Task A_known_stock_code_in_the_format_gives_the_item_with_its_quantity_and_number(string scan, string format, double quantity, string number)
    {
        var barcode = await Resolve(scan, format);

        Assert.Equal((BarcodeType.Complex, 1L, "5012345678900"), (barcode.Type, barcode.ForeignID, barcode.BarCodeStockCode));
        Assert.Equal((decimal)quantity, barcode.BarCodeQuantity);
        Assert.Equal(number, barcode.BarCodeBatchSerialNumber);
    }

    /// <summary>
    /// With StockCode in the format, an unmatched code is Unknown. IDNumber@Quantity has no stock
    /// code to match, so SER9@4 still resolves as Complex.
    /// </summary>
    [Theory]
    [InlineData("5012345678999@12", "StockCode@Quantity", BarcodeType.Unknown)]
    [InlineData("SER9@4", "IDNumber@Quantity", BarcodeType.Complex)]
    public async Task An_unknown_stock_code_is_unknown_unless_the_format_has_only_a_number(string scan, string format, BarcodeType type)
    {
        var barcode = await Resolve(scan, format);

        Assert.Equal(type, barcode.Type);
    }
}
