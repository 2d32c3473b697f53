/*
 * Drives the started program through sales work: tilted-wave and van picking, tote and van
 * packing, despatching packages, loading, and building waves. Each test logs in, sends command
 * strings through Run, and checks the rendered Screen text. Server.Get and Server.Post then
 * confirm what the server holds after each step. xUnit builds a new instance for every fact, so
 * the constructor's seed edits are applied before each test. The seed adds a closed box for
 * SO-1214, a container in the same bin, and a tote number on SO-1007.
 */
using Xunit;

namespace ObbezoWM.Tests.Jobs;

/// <summary>Tilted and van picking, tote pack, packages and loading, from the main menu of the started program.</summary>
public class SalesWaveJobTests : JobTest
{
    // SO-1214's closed box (the kettle packed for it) and a container in the same bin; kept out of the shared seed, whose
    // container numbers other jobs count on.
    public SalesWaveJobTests() : base(seed: data =>
    {
        // The two container rows and the box-item row exist only for this class, so the package
        // and loading tests have a closed box and a container to scan.
        AddRow(data, "shippingContainers", """{"pid": 1214, "n": "BOX-1214", "d": "BOX-1214", "sc": 1, "cb": "Packed:SOP", "ic": true, "soid": 1214, "_wid": 1}""");
        AddRow(data, "shippingContainers", """{"pid": 1215, "n": "CON-1215", "d": "CON-1215", "sc": 3, "cb": "Packed:SOP", "ic": true, "_wid": 1}""");
        AddRow(data, "boxItems", """{"id": 1214, "_pid": 1214, "_biid": 1214, "q": 1}""");
        // These barcode values equal the container numbers, which is what lets "scan BOX-1214" and
        // "scan CON-1215" resolve in the despatch and loading tests.
        AddRow(data, "barcodes", """{"i": 1214, "v": "BOX-1214", "d": "BOX-1214", "t": 6, "f": 1214}""");
        AddRow(data, "barcodes", """{"i": 1215, "v": "CON-1215", "d": "CON-1215", "t": 8, "f": 1215}""");
        // SO-1007, on tilted wave PD-0001, in a tote
        Edit(data, "salesOrders", "\"no\": \"SO-1007\",", "\"no\": \"SO-1007\", \"_tote\": \"TOTE-07\",");
    }) { }

    /// <summary>
    /// Walks one wave from a bin that needs nothing, through a refused extra scan, to a completed
    /// pick, then starts a second wave and checks its contents on the server.
    /// </summary>
    [Fact]
    public void PickATiltedWaveAndStartAnother()
    {
        LogIn();
        // B-01-01 is scanned first so the "nothing needed here" alert appears before the real pick
        // bin.
        Run("tap Tilted Wave Pick", "tap PD-0001", "scan B-01-01");
        Assert.Contains("No Items in this bin are required.", Screen);
        // The kettle barcode is scanned three times, and the screen that follows carries the "not
        // required" alert; "answer" dismisses it before the pick is confirmed.
        Run("answer", "scan A-01-02", "scan 5012345678917", "scan 5012345678917", "scan 5012345678917");
        Assert.Contains("The scanned item is not required.", Screen);
        Run("answer", "tap 7");
        Assert.Contains("Item ACS/KETTLE Picked", Screen);
        // After the pick, InBin reports 13 kettles left in A-01-02.
        Assert.Equal(13, InBin(2, "A-01-02"));
        // SO-1005 already belongs to WV-0001, so it is refused and only SO-1003 and SO-1004 join
        // the new wave.
        Run("back", "tap StopTapButton", "scan SO-1003", "answer", "scan SO-1005");
        Assert.Contains("Sales order SO-1005 is already in WV-0001.", Screen);
        Run("answer", "scan SO-1004", "back");
        // Order numbers from every returned wave are flattened and joined with ", ", so the
        // substring matches only if SO-1003 and SO-1004 come back adjacent and in that order.
        Assert.Contains("SO-1003, SO-1004", string.Join(", ", Server.Get("WABSOP/GetPDPicksToDespatch").AsArray().SelectMany(w => w["SOPs"].AsArray()).Select(s => (string)s["no"])));
    }

    [Fact]
    public void PackAndDespatchAToteByItsNumber()
    {
        LogIn();
        // A tote with no despatchable orders gives the empty-list alert; the test then goes on to
        // a real tote.
        Run("tap Tote Pack", "scan TOTE-99");
        Assert.Contains("No SOPs with items to despatch.", Screen);
        // the kettle's one-unit line: its pack page opens at 1/1 offering its confirm
        Run("scan TOTE-12", "tap SO-1212", "tap 3", "scan 5012345678917");
        Assert.Contains("> Pack Item ==", Screen);
        Assert.Contains("[ StopTapButton ]", Screen);
        // The order of steps matters: packing must be confirmed with "Pack All Picked Items"
        // before "tap 4" shows the packed lines that the next asserts read.
        Run("tap StopTapButton", "tap StopTapButton", "answer Pack All Picked Items", "answer Yes", "tap 4");
        Assert.Contains("ACS/BLENDER | Kitchen Blender | 2", Screen);
        Assert.Contains("ACS/KETTLE | Electric Kettle | 1", Screen);
        Run("tap StopTapButton", "answer Despatch All Packed Items", "answer Yes");
        Assert.Contains("SOP SO-1212 Despatched", Screen);
        Assert.Contains(Server.Get("WABSOP/GetAmendDespatchList").AsArray(), s => (string)s["no"] == "SO-1212");
        // Once despatched, item 1 has nothing left in Picked:SOP, so the despatch emptied the
        // picked bin.
        Assert.Equal(0, InBin(1, "Picked:SOP"));
        // TOTE-07 finds SO-1007 only because the constructor wrote that tote number onto the
        // order.
        Run("scan TOTE-07", "tap SO-1007");
        Assert.Contains("SO - SO-1007", Screen);
    }

    [Fact]
    public void VanPickTheNextOrderOfTheChosenZone()
    {
        LogIn();
        // Tapping the start button with no zone chosen gives the zone alert; "tap 4" then picks a
        // zone before the retry.
        Run("tap Van Picker", "tap 10");
        Assert.Contains("Zone selection is required.", Screen);
        Run("answer", "tap 4", "tap 10");
        Assert.Contains("ACS/BLENDER | A-01-01 | Kitchen Blender | 2 | SO-1008", Screen);
        Run("scan A-01-02");
        Assert.Contains("No Items in this bin are required.", Screen);
        Run("answer", "scan A-01-01", "scan 5012345678900", "scan 5012345678900", "tap 8");
        Assert.Contains("Item ACS/BLENDER Picked", Screen);
        // Two blenders picked out of A-01-01 leave 22 there, which matches 24 before (19 plus the
        // 5 moved in the transfer test elsewhere in this document).
        Assert.Equal(22, InBin(1, "A-01-01"));
        // Single() also asserts that exactly one current zone is recorded for the user.
        Assert.Equal("Zone A", (string)Server.Get("WABSOP/GetUsersCurrentZones").AsArray().Single()["nm"]);

        // Zone B's SO-1002: the paint's 5 of LOT-A keep their batch when its window is reopened and left with OK
        Run("back", "tap 4", "tap 6", "tap 10", "tap BAT/PAINT-5L", "tap 5", "answer 5", "tap 4", "answer 5", "tap OK", "tap LOT-A", "tap OK");
        Assert.Contains("LOT-A | 5", Screen);
        Assert.Contains("5 / 5", Screen);
        Run("tap 8");
        Assert.Contains("Item BAT/PAINT-5L Picked", Screen);
        // The LOT-A traceable must now sit in Picked:SOP with 5 allocated, so the batch chosen on
        // screen reached the server.
        Assert.Contains(Server.Get("WABStockItem/GetTraceableItemsByIdentificationNo?IdentificationNo=LOT-A").AsArray(), t => (string)t["cb"]["n"] == "Picked:SOP" && (decimal)t["qa"] == 5);
    }

    [Fact]
    public void VanPackAndDespatchThenTheVansNextOrderComes()
    {
        LogIn();
        // the van picker's handheld picked SO-1008's two blenders
        Assert.Equal(System.Net.HttpStatusCode.OK, Server.Post("WABPick/PickItem", "[{\"bin\":1,\"q\":2,\"aid\":13,\"fid\":13,\"t\":0}]"));
        Run("tap Van Packer", "tap VAN-1", "tap 3", "scan 5012345678917");
        Assert.Contains("Stock Item with barcode 5012345678917 is not on the list for packing.", Screen);
        // one blender scanned is one packed: the line still asks for the other
        Run("answer", "scan 5012345678900");
        Assert.Contains("ACS/BLENDER | Kitchen Blender | 1", Screen);
        Run("tap StopTapButton", "answer Pack All Picked Items", "answer Yes", "tap 4");
        // Splitting on the row text and subtracting one counts the occurrences: two one-blender
        // lines, because each scan packed a single unit.
        Assert.Equal(2, Screen.Split("ACS/BLENDER | Kitchen Blender | 1").Length - 1);
        Run("tap StopTapButton", "answer Despatch All Packed Items", "answer Yes");
        Assert.Contains("SOP SO-1008 Despatched", Screen);
        // After SO-1008 is despatched, the van's next order, SO-1002, is shown.
        Assert.Contains("SO - SO-1002", Screen);
        Assert.Contains(Server.Get("WABSOP/GetAmendDespatchList").AsArray(), s => (string)s["no"] == "SO-1008");
    }

    [Fact]
    public void DespatchAClosedPackage()
    {
        LogIn();
        // BOX-0001 is not closed, so it is refused before the seeded closed box is scanned.
        Run("tap Despatch Packages", "scan BOX-0001");
        Assert.Contains("The Box is not closed. Please close the Box first.", Screen);
        Run("answer", "scan BOX-1214");
        Assert.Contains("BOX-1214 | ACS/KETTLE (1)", Screen);
        Run("scan BOX-1214");
        Assert.Contains("The Box is already in the list.", Screen);
        // The occurrence count of 1 proves the duplicate scan was refused without adding a second
        // row.
        Assert.Equal(1, Screen.Split("BOX-1214 | ACS/KETTLE (1)").Length - 1);
        Run("answer");
        Run("tap StopTapButton", "answer Yes");
        Assert.Contains("Packages Despatched", Screen);
        Assert.Contains(Server.Get("WABSOP/GetAmendDespatchList").AsArray(), s => (string)s["no"] == "SO-1214");
        // The package counts as despatched only once it has a positive despatch id.
        Assert.True(Server.Get("WABStockItem/GetShippingContainer?boxNumber=BOX-1214")["drid"].GetValue<long>() > 0);
    }

    [Fact]
    public void LoadAPackageOntoAContainerInItsBin()
    {
        LogIn();
        // PAL-0001 is in a different bin from BOX-1214, so loading is refused until a package in
        // the same bin is scanned.
        Run("tap Sales Orders", "tap SO-1214", "tap Loading", "scan BOX-1214", "scan PAL-0001");
        Assert.Contains("Loading can only be done in the same bin location.", Screen);
        // the box button: a new package scanned on the box page is the one to load onto
        Run("answer", "tap 3", "scan PAL-0900", "back");
        Assert.Contains("Package: PAL-0900", Screen);
        Run("scan CON-1215");
        Assert.Contains("Container: CON-1215", Screen);
        Run("tap 4");
        Assert.Contains("Sales order | SO-1214", Screen);
        // Loading leaves the box itself in Packed:SOP.
        Assert.Equal("Packed:SOP", (string)Server.Get("WABStockItem/GetShippingContainer?boxNumber=BOX-1214")["cb"]);
    }

    /// <summary>
    /// Keeps only the waves whose number equals the argument and returns their order numbers in the
    /// server's order; an unknown wave gives an empty list.
    /// </summary>
    List<string> WaveOrders(string wave) => Server.Get("WABSOP/GetObbezoWABWavesToDespatch").AsArray().Where(w => (string)w["no"] == wave)
        .SelectMany(w => w["SOPs"].AsArray()).Select(s => (string)s["no"]).ToList();

    [Fact]
    public void CreateAWaveAndScanItsOrders()
    {
        LogIn();
        // "Auto Generate Number" gives the next number, WV-0004, and the duplicate SO-1005 is
        // refused as in the tilted-wave test.
        Run("tap Wave Pick", "tap StopTapButton", "tap Auto Generate Number", "scan SO-1003", "scan SO-1005");
        Assert.Contains("Sales order SO-1005 is already in WV-0001.", Screen);
        Run("answer", "scan SO-1004", "tap StopTapButton");
        Assert.Contains("Wave - WV-0004", Screen);
        Assert.Equal(["SO-1003", "SO-1004"], WaveOrders("WV-0004"));
    }

    [Fact]
    public void OrdersForOneAddressBecomeAWave()
    {
        LogIn();
        // Answering Yes on SO-1001 builds the wave from the orders for one address, so SO-1003
        // joins it, listed after SO-1001.
        Run("tap Sales Orders", "tap SO-1001", "answer Yes", "tap StopTapButton");
        Assert.Contains("Wave - WV-0004", Screen);
        Assert.Equal(["SO-1001", "SO-1003"], WaveOrders("WV-0004"));
    }
}
