using Xunit;

namespace ObbezoWM.Tests.Jobs;

/// <summary>Sales order picking and despatch, from the main menu of the started program.</summary>
public class SalesJobTests : JobTest
{
    // SO-1215 in wave WV-0001: 2 kettles from A-01-02, like SO-1005's one (one item for two orders), and its gift wrap picked.
    public SalesJobTests() : base(seed: data =>
    {
        AddRow(data, "salesOrders", """{"id": 1215, "no": "SO-1215", "cn": "Wave Traders", "cid": 1215, "acs": 6215, "_wid": 1}""");
        AddRow(data, "docLines", """{"id": 1215, "_doc": "SO", "_hid": 1215, "siid": 2, "q": 2, "_qd": 0}""");
        AddRow(data, "docLines", """{"id": 1216, "_doc": "SO", "_hid": 1215, "siid": 0, "q": 1, "_qd": 0, "d": "Gift wrap", "lt": 1, "_qp": 1}""");
        AddRow(data, "allocations", """{"AllocationID": 1215, "Quantity": 2, "Reference": "SO-1215", "AllocationType": 1, "_biid": 4, "_lid": 1215}""");
        Edit(data, "waves", "\"_orders\": [5, 6]", "\"_orders\": [5, 6, 1215]");
    }) { }

    [Fact]
    public void PickPackAndDespatchASalesOrder()
    {
        LogIn();
        Run("tap Sales Orders", "tap SO-1001");
        Assert.Contains("Do you want to create a wave?", Screen);
        Run("answer No", "tap 2", "scan B-01-01");
        Assert.Contains("No Items in this bin are required.", Screen);
        // the kettles by scanning their bin, then the item three times; the blenders by tapping the line and typing 4.
        Run("answer", "scan A-01-02", "scan 5012345678917", "scan 5012345678917", "scan 5012345678917");
        Assert.Contains("3 / 3", Screen);
        Run("tap 7", "tap ACS/BLENDER", "tap 5", "answer 4", "tap 8", "tap Gift wrap", "tap 5", "answer 1", "tap 7");
        Assert.Contains("No items to display.", Screen);
        Run("tap 3", "tap 9", "answer Pack All Picked Items", "answer Yes", "tap 4");
        Assert.Contains("ACS/BLENDER | Kitchen Blender | 4", Screen);
        Run("tap 9", "answer Despatch All Packed Items", "answer Yes");
        Assert.Contains("SOP SO-1001 Despatched", Screen);
        Assert.DoesNotContain("SO-1001 |", Screen);

        Assert.DoesNotContain(Server.Get("WABSOP/GetSalesOrdersToDespatch").AsArray(), s => (string)s["no"] == "SO-1001");
        Assert.Equal(20, InBin(1, "A-01-01"));
        Assert.Equal(12, InBin(2, "A-01-02"));
    }

    [Fact]
    public void AmendADespatchPutsWhatDidNotGoBackInItsBin()
    {
        LogIn();
        Run("tap Amend Despatch", "tap SO-1009", "tap 4", "answer 1", "tap 5");
        Assert.Contains("Would you like to amend despatch of these items?", Screen);
        Run("answer Yes");
        Assert.Contains("No SOPs with items to despatch.", Screen);
        Assert.Empty(Server.Get("WABSOP/GetAmendDespatchList").AsArray());
        Assert.Equal(25, InBin(1, "A-01-01"));
    }

    [Fact]
    public void AWeighingScaleDespatchTakesTheQuantityFromTheScale()
    {
        LogIn();
        Run("tap Weighing Scales Despatch");
        Assert.DoesNotContain("SO-1001 |", Screen);
        Run("tap SO-1201", "tap 2", "tap CW/CHEESE", "scale Gross Wt 1.200 kg");
        Assert.Contains("1.2 / 2.5", Screen);
        // the scale goes on sending its reading (continuous mode); a new one is taken once it has settled
        Run("scale Gross Wt 2.460 kg");
        for (var i = 0; i < 12 && !Screen.Contains("2.46 / 2.5"); i++) Run("wait 1");
        Assert.Contains("2.46 / 2.5", Screen);
        Run("tap 7", "answer Complete Pick", "tap 3", "tap StopTapButton", "answer Pack All Picked Items", "answer Yes",
            "tap 4", "tap StopTapButton", "answer Despatch All Packed Items");
        Assert.Contains("are you sure you want to part-despatch this order?", Screen);
        Run("answer Yes");
        Assert.Contains("SOP SO-1201 Despatched", Screen);
        Assert.Equal(47.54m, InBin(1201, "B-01-01"));
    }

    [Fact]
    public void TheWaveTabLinksAPackageToEachOrderInTurn()
    {
        LogIn();
        // a barcode the server doesn't hold is refused, and the order stays unlinked
        Run("tap Wave Pack", "tap WV-0001", "tap 3", "scan NOPE-9");
        Assert.Contains("alert: Error", Screen);
        Run("answer");
        Assert.DoesNotContain("NOPE-9", Screen);
        Assert.Contains("Scan Tote to link to sales order SO-1005", Screen);
        // a new bag is linked as a bag
        Run("tap StopTapButton", "tap 2", "answer Bag", "tap StopTapButton", "type 1 BAG-77", "tap Submit");
        Assert.DoesNotContain("alert: Error", Screen);
        Run("back");
        Assert.Contains("SO-1005 | Corner Shop | BAG-77", Screen);
        Assert.Contains("Scan Bag to link to sales order SO-1006", Screen);
    }

    [Fact]
    public void PickAWaveThenPackAndDespatchIt()
    {
        LogIn();
        // a handheld that posts the shared kettle line with both orders' allocations for one order is refused, and keeps nothing
        Assert.Equal(System.Net.HttpStatusCode.UnprocessableEntity, Server.Post("WABPick/PickItem",
            "[{\"bin\":4,\"q\":1,\"aid\":10,\"fid\":10,\"t\":0},{\"bin\":4,\"q\":3,\"aids\":[1215,6],\"fid\":1215,\"t\":0}]"));
        // the 3 kettles in two picks: SO-1005's 1, then SO-1215's 2
        Run("tap Wave Pick", "tap WV-0001", "scan A-01-02", "tap 5", "answer 1", "tap 7", "answer Yes", "scan A-01-02", "tap 5", "answer 2", "tap 7",
            "tap ACS/BLENDER", "tap 5", "answer 1", "tap 8");
        Assert.Contains("Item ACS/BLENDER Picked", Screen);
        Assert.Equal(12, InBin(2, "A-01-02"));
        // a toaster is on neither order: it opens no line (not the gift wrap, whose stock item has no code either)
        Run("back", "back", "tap Wave Pack", "tap WV-0001", "scan 5012345613010");
        Assert.Contains("Stock Item with barcode 5012345613010 is not on the list for packing.", Screen);
        Run("answer", "scan 5012345678917");
        Assert.Contains("1 / 3", Screen);
        // packing all takes the gift wrap off the Picked tab too
        Run("back", "tap StopTapButton", "answer Pack All Picked Items", "answer Yes");
        Assert.Contains("No items to display.", Screen);
        Run("tap 2", "tap StopTapButton", "answer Despatch All Packed Items", "answer Yes");
        Assert.Contains("SOP WV-0001 Despatched", Screen);
        var despatched = Server.Get("WABSOP/GetAmendDespatchList").AsArray().Select(s => (string)s["no"]).ToList();
        Assert.Contains("SO-1005", despatched);
        Assert.Contains("SO-1006", despatched);
        Assert.Contains("SO-1215", despatched);
    }
}

/// <summary>Sales order despatch with packing off: picked items are despatched from the Picked tab.</summary>
public class SalesWithoutPackingJobTests : JobTest
{
    public SalesWithoutPackingJobTests() : base(seed: data =>
    {
        Edit(data, "settings", "\"EnablePacking\", \"Value\": \"True\"", "\"EnablePacking\", \"Value\": \"False\"");
        AddRow(data, "barcodes", """{"i": 27, "v": "GL-01", "d": "GL-01", "t": 2, "f": 6}""");
    }) { }

    [Fact]
    public void DespatchSelectedItemsDespatchesThemWithTheCourierOptions()
    {
        LogIn();
        Run("tap Sales Orders", "tap SO-1001", "answer No", "tap 2", "scan A-01-02", "scan 5012345678917", "scan 5012345678917", "scan 5012345678917",
            "tap 7", "tap 3", "scan 5012345678917", "tap StopTapButton", "answer Despatch Selected Items", "type 1 1", "type 6 1", "type 7 30", "tap OK");
        Assert.Contains("are you sure you want to part-despatch this order?", Screen);
        Run("answer Yes");
        Assert.Contains("SOP SO-1001 Despatched", Screen);
        Assert.Contains(Server.Get("WABSOP/GetAmendDespatchList").AsArray(), s => (string)s["no"] == "SO-1001");
        // of the three kettles picked to Picked:SOP (which held one), the one selected has gone
        Assert.Equal(3, InBin(2, "Picked:SOP"));

        // SO-1003: its kettles and glue (batch GL-01) picked, one kettle despatched without the glue; GL-01, scanned on the
        // Picked tab and set to 0 there, stays to choose from and to scan again
        Run("tap SO-1003", "answer No", "tap 2", "scan A-01-02", "scan 5012345678917", "scan 5012345678917", "tap 7", "scan B-01-01", "scan 5012345678948",
            "scan GL-01", "tap 8", "tap 3", "scan GL-01", "tap BAT/GLUE", "tap 4", "answer 0", "tap OK");
        Assert.Contains("BAT/GLUE | Wood Glue 1L | GL-01", Screen);
        Run("scan GL-01");
        Assert.Contains("GL-01 (0) | 1 | 0/1", Screen);
        Run("tap BAT/GLUE", "tap 4", "answer 0", "tap OK", "scan 5012345678917", "tap StopTapButton", "answer Despatch Selected Items", "type 1 1", "type 6 1", "type 7 30", "tap OK");
        Assert.Contains("are you sure you want to part-despatch this order?", Screen);
        Run("answer Yes");
        Assert.Contains("SOP SO-1003 Despatched", Screen);
        Assert.Equal(4, InBin(2, "Picked:SOP"));
        Assert.Equal(1, InBin(5, "Picked:SOP"));
    }
}
