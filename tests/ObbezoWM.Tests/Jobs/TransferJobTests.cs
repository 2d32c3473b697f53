/*
 * Drives despatch and receipt of stock transfers, hire transfers, and bin and dynamic stocktakes
 * through Run commands, then checks bin quantities and transfer state on the server. The
 * constructor seeds extra lines, allocations and transit rows for ST-0001 and ST-1301, plus
 * barcodes for two drill serials. InBin sums an item's quantity in one bin across all warehouses.
 * SignedTransferJobTests appends a SignAtStockTransferDespatch setting and reuses the Toaster
 * barcode.
 */
using Xunit;

namespace ObbezoWM.Tests.Jobs;

/// <summary>Stock transfers between warehouses, hire transfers and stocktakes, from the main menu of the started program.</summary>
public class TransferJobTests : JobTest
{
    /// <summary>
    /// Internal, so SignedTransferJobTests can scan the same toaster barcode.
    /// </summary>
    internal const string Toaster = "5012345613010", Mug = "5012345613027";

    // ST-0001 also takes a drill, SN-1003 from B-01-01, and 2 blenders from A-01-02 (all in PAL-0001); ST-1301 also brings drills SN-1311 and SN-1312 and 3 paint of LOT-B.
    public TransferJobTests() : base(seed: data =>
    {
        AddRow(data, "docLines", """{"id": 1310, "_doc": "ST", "_hid": 1, "siid": 3, "q": 1, "_qd": 0}""");
        AddRow(data, "allocations", """{"AllocationID": 1310, "Quantity": 1, "Reference": "ST-0001", "AllocationType": 0, "_biid": 7, "_lid": 1310, "_tbiid": 3}""");
        AddRow(data, "docLines", """{"id": 1313, "_doc": "ST", "_hid": 1, "siid": 1, "q": 2, "_qd": 0}""");
        AddRow(data, "allocations", """{"AllocationID": 1313, "Quantity": 2, "Reference": "ST-0001", "AllocationType": 0, "_biid": 2, "_lid": 1313}""");
        AddRow(data, "docLines", """{"id": 1311, "_doc": "ST", "_hid": 1301, "siid": 3, "q": 2, "_qd": 2}""");
        AddRow(data, "docLines", """{"id": 1312, "_doc": "ST", "_hid": 1301, "siid": 4, "q": 3, "_qd": 3}""");
        AddRow(data, "transit", """{"id": 1311, "_stid": 1301, "_lid": 1311, "siid": 3, "q": 1, "sn": "SN-1311", "tiid": 1311}""");
        AddRow(data, "transit", """{"id": 1312, "_stid": 1301, "_lid": 1311, "siid": 3, "q": 1, "sn": "SN-1312", "tiid": 1312}""");
        AddRow(data, "transit", """{"id": 1313, "_stid": 1301, "_lid": 1312, "siid": 4, "q": 3, "sn": "LOT-B", "tiid": 5, "ubd": "2026-12-31T00:00:00"}""");
        // "SN-1311"[3..] gives "1311", used as the barcode row's number. With $$, only doubled
        // braces are holes, so the single JSON braces stay literal.
        foreach (var sn in new[] { "SN-1311", "SN-1312" })
            AddRow(data, "barcodes", $$"""{"i": {{sn[3..]}}, "v": "{{sn}}", "d": "{{sn}}", "db": false, "t": 2, "ft": null, "f": {{sn[3..]}}}""");
    }) { }

    /// <summary>
    /// Summing, rather than taking one match, means a missing bin gives 0 and repeated rows are
    /// added together.
    /// </summary>
    decimal InBin(string item, string bin) =>
        Server.Get($"WABStockItem/GetBinItems?stockItemID={item}").AsArray().Where(b => (string)b["n"] == bin).Sum(b => (decimal)b["qis"]);

    [Fact]
    public void ANewTransferIsPickedPackedAndDespatched()
    {
        LogIn();
        // The new transfer is created to North Depot with 3 toasters and 2 mugs from C-13-01
        // before it is saved as ST-1302.
        Run("tap Despatch Stock Transfers", "tap 7", "tap North Depot", "type 5 Tools for North", "tap 2", "tap 4",
            "scan C-13-01", $"scan {Toaster}", "tap 5", "answer 3", "tap 7", "tap 5", "scan C-13-01", $"scan {Mug}", $"scan {Mug}", "tap 7");
        Assert.Contains("ACS/TOASTER | 3 | Toaster | C-13-01", Screen);
        Assert.Contains("ACS/MUG | 2 | Mug | C-13-01", Screen);
        Run("tap 7");
        Assert.Contains("Transfer - ST-1302 > Info", Screen);

        Run("tap 2", "tap 6", $"scan {Toaster}", $"scan {Toaster}", $"scan {Toaster}", "tap 7", "tap 6", $"scan {Toaster}");
        // A fourth toaster scan after the line is done is refused, and the screen names the mug as
        // the next item to pick.
        Assert.Contains("Item ACS/TOASTER is not currently being picked, please pick Item ACS/MUG", Screen);
        Run("answer Ok", $"scan {Mug}", $"scan {Mug}", "tap 7", "tap 3");
        Assert.Contains("ACS/MUG | Picked:ST | Mug | 2", Screen);
        Run("tap 8", "answer Pack All Picked Items", "answer Yes", "tap 4");
        Assert.Contains("ACS/TOASTER", Screen);
        Run("tap StopTapButton", "answer Despatch All Packed Items", "answer Yes");
        Assert.Contains("Stock Transfer ST-1302 Despatched", Screen);

        // The 3 toasters despatched take C-13-01 from 20 to 17.
        Assert.Equal(17m, InBin("1301", "C-13-01"));
        // The despatched transfer must now be waiting for receipt in warehouse 2.
        Assert.Contains(Server.Get("WABStockTransfer/GetStockTransfersToReceive?warehouseID=2").AsArray(), t => (string)t["Reference"] == "ST-1302");

        // ST-0001's drill alone: picked and packed, its serial scanned on the despatch tab, then despatched selected
        Run("tap ST-0001", "tap 2", "tap SER/DRILL", "scan SN-1003", "tap 8", "tap 3", "tap 7", "answer Pack All Picked Items", "answer Yes",
            "tap 4", "scan SN-1003", "tap StopTapButton", "answer Despatch Selected Items");
        Assert.Contains("Not all lines are fully packed, are you sure you want to part-despatch this transfer?", Screen);
        Run("answer Yes");
        Assert.Contains("Stock Transfer ST-0001 Despatched", Screen);
        var sent = Server.Get("WABStockTransfer/GetStockTransferLines?TransferReference=ST-0001").AsArray().Single();
        Assert.Equal("SN-1003", (string)sent["TraceableItems"].AsArray().Single()["id"]);
        Assert.Equal(15m, InBin("2", "A-01-02"));

        // ST-0001's blenders picked out of the pallet scanned
        Run("tap ST-0001", "tap 2", "tap ACS/BLENDER", "scan PAL-0001", "tap 4", "tap 4", "tap 4", "tap 8");
        Assert.Contains("Item ACS/BLENDER Picked", Screen);
        // Scanning the pallet draws the blenders from it, and the pallet's line for bin item 2 is
        // then read back with 4 selected.
        Assert.Equal(4m, (decimal)Server.Get("WABStockItem/GetShippingContainer?boxNumber=PAL-0001&binItemID=2")["its"][0]["QuantitySelected"]);
    }

    [Fact]
    public void ATransferIsReceivedIntoTheBinScanned()
    {
        LogIn();
        Run("tap Receive Stock Transfers", "tap ST-1301", "tap 2", $"scan {Toaster}", $"scan {Toaster}", "scan 5012345678917");
        // A kettle is not on ST-1301, so it is refused without changing the counted toasters.
        Assert.Contains("Stock Item 'ACS/KETTLE' not found on this transfer.", Screen);
        Run("answer OK", $"scan {Toaster}", $"scan {Toaster}", $"scan {Mug}", $"scan {Mug}", "scan SN-1311", "scan SN-1311");
        Assert.Contains("Serial number 'SN-1311' is already selected.", Screen);
        // the paint's quantity typed opens its batch window, where LOT-B's is typed
        Run("answer OK", "scan SN-1312", "tap 18", "answer 3", "tap 4", "answer 3", "tap OK");
        Assert.Contains("SER/DRILL | Cordless Drill | SN-1311, SN-1312 | 2 | 2 | 2 of 2 identified", Screen);
        Assert.Contains("BAT/PAINT-5L | Paint 5L White | LOT-B | 3 | 3 | 3 of 3 identified", Screen);
        Run("tap 19", "answer Confirm Receipt (Direct to Bin)", "answer Yes", "scan C-13-01");
        Assert.Contains("Transfer ST-1301 Received", Screen);

        // Four toaster scans take C-13-01 from 20 to 24, and two mugs take it from 12 to 14.
        Assert.Equal(24m, InBin("1301", "C-13-01"));
        Assert.Equal(14m, InBin("1302", "C-13-01"));
        Assert.Equal(2m, InBin("3", "C-13-01"));
        // Each received serial is looked up on its own and must now sit in C-13-01.
        Assert.All(new[] { "SN-1311", "SN-1312" }, sn => Assert.Equal("C-13-01", (string)Server.Get("WABStockItem/GetTraceableItemsByIdentificationNo?IdentificationNo=" + sn)[0]["cb"]["n"]));
        Assert.Contains(Server.Get("WABStockItem/GetTraceableItems?BinName=C-13-01&StockItemID=4").AsArray(), t => (string)t["id"] == "LOT-B" && (decimal)t["qav"] == 3);
        Assert.DoesNotContain(Server.Get("WABStockTransfer/GetStockTransfersToReceive").AsArray(), t => (string)t["Reference"] == "ST-1301");
    }

    [Fact]
    public void HireTransfersAreDespatchedAndReceivedByScanningTheirAssets()
    {
        LogIn();
        Run("tap Despatch Hire Transfers", "tap HT-0001", "scan FA-001", "scan FA-002", "scan 5012345678900");
        Assert.Contains("Please scan a Fixed Asset to select it.", Screen);
        Assert.Contains("[x] (FA-002)", Screen);
        Run("answer OK", "tap OK");
        Assert.Contains("No hire transfers to despatch.", Screen);
        Run("back", "tap Receive Hire Transfers", "tap HT-0002", "scan FA-004", "tap OK");

        var sent = Server.Get("WABHire/GetObbezoHMTransfersToReceive?warehouseID=2").AsArray().Single(t => (string)t["hrn"] == "HT-0001");
        // Every asset line of the despatched HT-0001 must have ds equal to rq.
        Assert.All(sent["ti"].AsArray(), i => Assert.Equal((long)i["rq"], (long)i["ds"]));
        var received = Server.Get("WABHire/GetObbezoHMTransfersToReceive").AsArray().Single(t => (string)t["hrn"] == "HT-0002");
        // HT-0002's lines come back with rc 0 and 4, in the server's order.
        Assert.Equal([0L, 4L], received["ti"].AsArray().Select(i => (long)i["rc"]));
    }

    [Fact]
    public void ABinIsCountedAndTheStockTakesTheCounts()
    {
        LogIn();
        Run("tap Stocktake", "tap Aisle C count", "scan C-13-01", $"scan {Toaster}", $"scan {Toaster}", "scan 5012345678917");
        // A kettle is not under count in C-13-01, so it is refused before the counts are typed.
        Assert.Contains("Item not under Stocktake in this location", Screen);
        Run("answer OK", "tap 5", "answer 18", "tap 9", "answer 13", "tap Confirm", "answer Yes");
        Assert.Contains("Bin Stocktake Complete - C-13-01", Screen);

        var counts = Server.Get("WABStocktake/GetStocktakeItems?StocktakeID=1301&BinName=C-13-01").AsArray();
        // Expected and counted pairs come back in order: toasters 20 counted 18, mugs 12 counted
        // 13.
        Assert.Equal([(20m, 18m), (12m, 13m)], counts.Select(c => ((decimal)c["QuantityExpected"], (decimal)c["QuantitySelected"])));
        // The stocktake writes the count, so the toasters in C-13-01 fall from 20 to 18 and the
        // stocktake leaves the active list.
        Assert.Equal(18m, InBin("1301", "C-13-01"));
        Assert.DoesNotContain(Server.Get("WABStocktake/GetActiveStocktakes").AsArray(), s => (long)s["StocktakeID"] == 1301);
    }

    [Fact]
    public void ADynamicCountOfABinTakesFoundStock()
    {
        LogIn();
        Run("tap Dynamic Stocktake", "tap 3", "scan C-13-01", "answer Yes", "tap C-13-01", "tap 6", "answer 19", "tap 11", "answer 12",
            "tap Add Found Item", "scan 5012345678900", "scan 5012345678900", "tap Confirm");
        // The two blender scans add a found-item row with quantity 2.
        Assert.Contains("ACS/BLENDER | Each | 0 | Kitchen Blender | 2", Screen);
        Run("tap Confirm");
        // Confirming with nothing selected is refused; the later taps select the rows before the
        // confirm that completes the count.
        Assert.Contains("No stock items selected to confirm.", Screen);
        Run("answer OK", "tap 4", "tap 9", "tap 14", "tap Confirm", "answer Yes");
        Assert.Contains("Bin Stocktake Complete - C-13-01", Screen);

        // The dynamic count sets toasters to 19 and mugs to 12, and adds 2 blenders found in
        // C-13-01.
        Assert.Equal(19m, InBin("1301", "C-13-01"));
        Assert.Equal(12m, InBin("1302", "C-13-01"));
        Assert.Equal(2m, InBin("1", "C-13-01"));
    }
}

/// <summary>With SignAtStockTransferDespatch on, a new transfer is signed for and despatched as it is created.</summary>
public class SignedTransferJobTests : JobTest
{
    /// <summary>
    /// The closing ']' and trailing whitespace are stripped from settings.json, and a new entry
    /// plus ']' is appended. This needs the file to end in a non-empty JSON array.
    /// </summary>
    public SignedTransferJobTests() : base("", data => File.WriteAllText(Path.Combine(data, "settings.json"),
        File.ReadAllText(Path.Combine(data, "settings.json")).TrimEnd().TrimEnd(']') + ", { \"Key\": \"SignAtStockTransferDespatch\", \"Value\": \"True\" }]")) { }

    [Fact]
    public void ASignedNewTransferIsDespatchedAtOnce()
    {
        LogIn();
        Run("tap Despatch Stock Transfers", "tap 7", "tap North Depot", "type 5 Signed set", "tap 2", "tap 4",
            "scan C-13-01", $"scan {TransferJobTests.Toaster}", "tap 7", "tap 6", "answer No", "tap 6");
        Assert.Contains("Would you like to despatch this stock transfer?", Screen);
        Run("answer Yes");
        // Run returns the screen, so Submit is checked as disabled after a name is typed but
        // before signing.
        Assert.Contains("[ Submit ] (disabled)", Run("type 1 J Smith"));
        Run("sign", "tap Submit");
        // Signing and submitting creates and despatches ST-1302 in one step.
        Assert.Contains("Transfer ST-1302 Created/Despatched", Screen);

        var sent = Server.Get("WABStockTransfer/GetStockTransfersToReceive?warehouseID=2").AsArray().Single(t => (string)t["Reference"] == "ST-1302");
        Assert.Equal("J Smith", (string)sent["SignedBy"]);
        // After the one toaster is despatched, the item's quantity summed over all returned bins
        // is 19.
        Assert.Equal(19m, Server.Get("WABStockItem/GetBinItems?stockItemID=1301").AsArray().Sum(b => (decimal)b["qis"]));
    }
}
