/*
 * Covers stock enquiry, transfer, inspection, add stock and server-side serial checks by driving
 * the program with Run commands and comparing Screen text and server queries. StockJobTest lets a
 * subclass pass a seed action, and its Settings helper builds one that rewrites values in the
 * copied settings.json before the program starts. StockJobTests runs on unchanged settings, while
 * SerialCaptureJobTests turns ShowSerialListOnPick off so each scanned serial is checked by the
 * server.
 */
using Obbezo.WM.Models.Coordinators;
using Obbezo.WM.Models.Infrastructure;
using Xunit;

namespace ObbezoWM.Tests.Jobs;

/// <summary>A job test on seed data whose company settings may be changed first.</summary>
public abstract class StockJobTest : JobTest
{
    /// <summary>
    /// The seed stays null unless a subclass passes one, such as an action built by Settings.
    /// </summary>
    protected StockJobTest(Action<string> seed = null) : base(seed: seed) { }

    /// <summary>Settings of the company changed in the copy of the seed data.</summary>
    protected static Action<string> Settings(params (string Key, string Value)[] values) => data =>
    {
        var file = Path.Combine(data, "settings.json");
        var text = File.ReadAllText(file);
        foreach (var (key, value) in values)
            text = System.Text.RegularExpressions.Regex.Replace(text, $"(\"Key\": \"{key}\", \"Value\": \")[^\"]*", "${1}" + value);
        File.WriteAllText(file, text);
    };
}

/// <summary>Stock enquiry, stock movement and add stock, from the main menu of the started program.</summary>
public class StockJobTests : StockJobTest
{
    [Fact]
    public void StockEnquiryShowsAnItemItsBatchesATraceableAndABin()
    {
        LogIn();
        Run("tap Stock Enquiry", "scan 5012345678931");
        Assert.Contains("Item - BAT/PAINT-5L > Info", Screen);
        Run("tap Batches");
        Assert.Contains("LOT-B | B-01-01 | 6", Screen);
        Run("back", "scan LOT-A");
        // The expected available and allocated figures are read from the server, so the screen is
        // compared against live values rather than fixed numbers.
        var lot = Server.Get("WABStockItem/GetTraceableItemsByIdentificationNo?IdentificationNo=LOT-A&warehouseID=1")[0];
        Assert.Contains($"Available | {lot["qav"]}", Screen);
        Assert.Contains($"Allocated | {lot["qa"]}", Screen);
        Run("back", "scan B-01-01");
        Assert.Contains("Bin Enquiry (B-01-01)", Screen);
        Assert.Contains("SER/DRILL | 3 | Cordless Drill", Screen);
        Run("back", "scan NOPE-1");
        Assert.Contains("Barcode not recognised", Screen);
    }

    [Fact]
    public void TransferStockMovesFreeStockToTheChosenBin()
    {
        LogIn();
        Run("tap Transfer Stock", "scan A-01-01", "tap 3");
        Assert.Contains("ACS/BLENDER | 4 | Kitchen Blender | SOP | SO-1001", Screen);
        Run("tap 3", "tap 3", "answer 5", "tap A-01-02", "tap 7", "answer Confirm Movement");
        Assert.Contains("ACS/BLENDER Put Away", Screen);
        var bins = Server.Get("WABStockItem/GetBinItems?stockitemID=1&warehouseID=1").AsArray();
        // ":0.#" renders 19.0 as "19"; moving 5 blenders leaves 19 in A-01-01 and raises A-01-02
        // to 11, and Take(2) relies on the server listing those two bins first.
        Assert.Equal(new[] { "A-01-01 19", "A-01-02 11" }, bins.Take(2).Select(b => $"{b["n"]} {(decimal)b["qis"]:0.#}"));
    }

    [Fact]
    public void InspectStockPassesToTheReceiptBinAndFailsToTheChosenBin()
    {
        LogIn();
        Run("tap Inspect Stock", "scan InspectionReq", "tap ACS/KETTLE", "tap 4", "answer 3", "tap Pass", "tap Confirm");
        Assert.Contains("Pass Inspection", Screen);
        Run("type 3 Good", "tap Confirm");
        Assert.Contains("Item ACS/KETTLE passed inspection", Screen);
        Run("tap ACS/KETTLE", "tap 4", "answer 1", "tap Fail", "type 3 Dented", "tap Confirm", "scan A-01-01");
        Assert.Contains("Item ACS/KETTLE failed inspection", Screen);
        // ToDictionary keyed by bin name throws if a name repeats. Of the 4 kettles, 3 passed to
        // Receiving, 1 failed into A-01-01, and InspectionReq drops to 0.
        var bins = Server.Get("WABStockItem/GetBinItems?stockitemID=2&warehouseID=1").AsArray().ToDictionary(b => (string)b["n"], b => (decimal)b["qis"]);
        Assert.Equal((0m, 1m, 3m), (bins["InspectionReq"], bins["A-01-01"], bins["Receiving"]));
    }

    [Fact]
    public void AddStockBooksTheQuantityIntoTheChosenBin()
    {
        LogIn();
        Run("tap Add Stock", "scan 5012345678917", "tap 5", "tap 5", "type 8 ADJ-1", "tap Select Location", "tap A-01-02");
        Assert.Contains("Stock Added - ACS/KETTLE (3)", Screen);
        // Adding 3 kettles brings A-01-02 to 18.
        Assert.Equal(18m, (decimal)Server.Get("WABStockItem/GetBinItems?stockitemID=2&warehouseID=1").AsArray().Single(b => (string)b["n"] == "A-01-02")["qis"]);
        // a built item asks whether to backflush its components; without, it is booked like any other
        Run("scan 5012345678962");
        Assert.Contains("Would you like to backflush components for this item?", Screen);
        Run("answer No", "tap Select Location", "tap K-14-01");
        Assert.Contains("Stock Added - ASM/CABINET (1)", Screen);
        Assert.Equal(3m, (decimal)Server.Get("WABStockItem/GetBinItems?stockitemID=7&warehouseID=1").AsArray().Single(b => (string)b["n"] == "K-14-01")["qis"]);
    }

    [Fact]
    public async Task AScanOfAKnownItemOrBinReachesTheCaseTheScreensSwitchOn()
    {
        // The in-memory repository holds one stock-item barcode and one location barcode, so
        // Resolve is checked without the program or server.
        var repo = new InMemoryRepository(new Barcode { Value = "ITEM-1", DisplayName = "ITEM-1", Type = BarcodeType.StockItem },
            new Barcode { Value = "BIN-1", DisplayName = "BIN-1", Type = BarcodeType.Location });
        var service = new BarcodeService(repo, new AppDataCoordinator(null, repo, null));
        Assert.Equal(BarcodeType.StockItem, (await service.Resolve("ITEM-1")).Type);
        Assert.Equal(BarcodeType.Location, (await service.Resolve("BIN-1")).Type);
    }
}

/// <summary>Serial capture with the server validating each serial (ShowSerialListOnPick off).</summary>
public class SerialCaptureJobTests : StockJobTest
{
    /// <summary>
    /// With the serial list hidden, each scanned serial goes to the server, which refuses allocated
    /// ones.
    /// </summary>
    public SerialCaptureJobTests() : base(Settings(("ShowSerialListOnPick", "False"))) { }

    [Fact]
    public void AnAllocatedSerialIsRefusedWithTheServersReasonAndAFreeOneMoves()
    {
        LogIn();
        Run("tap Transfer Stock", "scan B-01-01", "tap SER/DRILL", "tap 3", "tap 4");
        Assert.Contains("Scan Serial Numbers", Screen);
        Run("scan SN-1002");
        Assert.Contains("Serial Number Errors", Screen);
        // The refusal row carries the server's reason, so SN-1002 stays in B-01-01 while SN-1003
        // moves.
        Assert.Contains("SN-1002 | 1.0 | Allocated to -  SO-1002 - B-01-01 - 1", Screen);
        Run("tap OK", "scan SN-1003", "scan A-01-02", "answer Yes");
        Assert.Contains("1 of 1 identified", Screen);
        Run("tap 9", "answer Confirm Movement");
        Assert.Contains("SER/DRILL Put Away", Screen);
        var serials = Server.Get("WABStockItem/GetTraceableItems?StockItemID=3&warehouseID=1").AsArray();
        // Both serials are read back: only the free one moved to A-01-02.
        Assert.Equal("A-01-02", (string)serials.Single(s => (string)s["id"] == "SN-1003")["cb"]["n"]);
        Assert.Equal("B-01-01", (string)serials.Single(s => (string)s["id"] == "SN-1002")["cb"]["n"]);
    }
}
