/*
 * Tests production jobs end to end: each test logs in, drives the device screens through Run
 * commands (tap, scan, pick, type, answer), checks the rendered Screen text and then reads the
 * server's state back through Server.Get. The seed runs before each test and edits the shared
 * data. It turns on shipping containers for the user rows that have kitting off, moves the
 * assembled cabinet to product group 9, and adds one label for stock item 7 and one for group 9.
 * Qty and LastMovement give every test the same way to check bin stock and the movement log, and
 * Close deals with the batch page that may or may not still be open.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace ObbezoWM.Tests.Jobs;

/// <summary>
/// Write-offs, internal and job issues, kitting, works orders and operations.
/// </summary>
public class ProductionJobTests : JobTest
{
    // picker's own settings turn shipping containers on; the cabinet's works order labels are one for the item and one for its group (9)
    public ProductionJobTests() : base(seed: data =>
    {
        // The match text is kept in the replacement, so AccessKitting stays False and
        // EnableShippingContainers is added in front of it; the picker login in the write-off test
        // depends on this to treat a scanned pallet as a container.
        Edit(data, "users", "\"AccessKitting\": \"False\"", "\"EnableShippingContainers\": \"True\", \"AccessKitting\": \"False\"");
        // The search text carries the cabinet's description and other fields, so only the
        // cabinet's pgid changes from 2 to 9 and not some other row that also has a pgid of 2.
        Edit(data, "stockItems", "\"d\": \"Assembled paint cabinet\", \"tt\": 0, \"bit\": 5, \"pgid\": 2", "\"d\": \"Assembled paint cabinet\", \"tt\": 0, \"bit\": 5, \"pgid\": 9");
        // This label is tied to stock item 7 alone, with zero for customer and group; the
        // backflush test expects this one to be printed.
        AddRow(data, "labelDefinitions", "{\"LabelDefinitionID\": 1403, \"LabelName\": \"Cabinet Label\", \"Target\": 1, \"Context\": 5, \"CustomerID\": 0, \"ProductGroupID\": 0, \"StockItemID\": 7}");
        // Its ProductGroupID of 9 matches the cabinet's edited group, so the cabinet has both an
        // item label and a group label, and the backflush test can check which one wins.
        AddRow(data, "labelDefinitions", "{\"LabelDefinitionID\": 1404, \"LabelName\": \"Group 9 Label\", \"Target\": 1, \"Context\": 5, \"CustomerID\": 0, \"ProductGroupID\": 9, \"StockItemID\": 0}");
    }) { }

    /// <summary>
    /// Fetches every bin of the stock item, and Single picks the named bin, throwing if that bin is
    /// missing or listed twice; qis is cast to decimal, so after two blenders are written off
    /// Qty(1, "A-01-01") reads 22.
    /// </summary>
    decimal Qty(long item, string bin) => (decimal)Server.Get($"WABStockItem/GetBinItems?stockitemID={item}").AsArray().Single(b => (string)b["n"] == bin)["qis"];
    /// <summary>
    /// Each test calls this straight after the job it posted, so the last row of the log is that
    /// job's movement; Last throws if the log is empty.
    /// </summary>
    JsonNode LastMovement() => Server.Get("WABLog/Get?table=movements").AsArray().Last();
    // the batch page closes by itself once its quantity is made up, when its checks finish in time
    void Close() { if (Screen.Contains("[ OK ]")) Run("tap OK"); }

    [Fact]
    public void WritingOffItemsAndASerialTakesThemOutOfTheirBins()
    {
        LogIn();
        // Continuing before a reference is typed must raise the validation alert, and "answer Ok"
        // then dismisses it.
        Run("tap Write Off Stock", "tap Continue");
        Assert.Contains("A Reference must be entered.", Screen);
        // two blenders from A-01-01, then a drill from B-01-01 whose serial is chosen from the bin's list
        Run("answer Ok", "pick 1 Expired", "type Reference WO-REF-1", "tap Continue", "scan A-01-01", "scan 5012345678900", "scan 5012345678900",
            "scan B-01-01", "scan 5012345678924", "tap 7", "answer 1", "tap 8");
        // The batch page may still be open after the serial is chosen, so this step works whether
        // it closed by itself or not.
        Close();
        Run("tap Write Off List");
        Assert.Contains("ACS/BLENDER | A-01-01 | Kitchen Blender | 2", Screen);
        Assert.Contains("SER/DRILL | B-01-01 | Cordless Drill | 1", Screen);
        Run("tap 6", "answer Yes");
        Assert.Contains("toast: Success / Stock Written Off", Screen);
        // Two blenders written off leave 22 in A-01-01, and one drill leaves 2 in B-01-01.
        Assert.Equal((22m, 2m), (Qty(1, "A-01-01"), Qty(3, "B-01-01")));
        // The serial that was written off no longer appears in the bin's traceable items.
        Assert.DoesNotContain("SN-1003", Server.Get("WABStockItem/GetTraceableItems?BinName=B-01-01&StockItemID=3").ToJsonString());
        // Each LastMovement call is a separate GET, but nothing is posted between them, so all
        // three read the same row.
        Assert.Equal(("WriteOff", "Expired", "WO-REF-1"), ((string)LastMovement()["Type"], (string)LastMovement()["Category"], (string)LastMovement()["Reference"]));
        // with shipping containers (picker), a pallet scanned gives its paint in its bin, written off from the pallet (the bin has 8 loose tins free)
        Run("back", "back", "tap Log Out", "answer Yes");
        LogIn("picker", "pick123");
        Run("tap Main Warehouse", "tap Write Off Stock", "pick 1 Expired", "type Reference WO-REF-2", "tap Continue", "scan PAL-0002", "tap Write Off List", "tap 5", "answer Yes");
        // The toast text is matched exactly, including its spelling and the count of 10.
        Assert.Contains("toast: Success / Stock Writen Off - BAT/PAINT-5L (10)", Screen);
        Assert.Equal(20m, Qty(4, "B-01-01"));
        // The pallet's item list being empty shows the paint left the pallet, not the loose tins
        // in the same bin.
        Assert.Empty(Server.Get("WABStockItem/GetShippingContainer?boxNumber=PAL-0002&ShippingContainerType=Pallet&warehouseID=1")["its"].AsArray());
    }

    [Fact]
    public void AnInternalIssueTakesItemsOutToTheArea()
    {
        LogIn();
        Run("tap Internal Issue", "pick 1 Workshop", "tap Issue");
        Assert.Contains("A Reference must be entered.", Screen);
        // The reference goes into field 2, and the three scans add two blenders and a toolbox kit
        // from A-01-01.
        Run("answer Ok", "type 2 II-REF-1", "tap Issue", "scan A-01-01", "scan 5012345678900", "scan 5012345678900", "scan 5012345678955", "tap Issue List");
        Assert.Contains("KIT/TOOLBOX | A-01-01 | Toolbox Kit | 1", Screen);
        Run("tap Confirm Issue", "answer Yes");
        Assert.Contains("toast: Success / Stock Issue posted", Screen);
        // The two blenders leave 22, and the one toolbox kit (item 6) leaves 1 in A-01-01.
        Assert.Equal((22m, 1m), (Qty(1, "A-01-01"), Qty(6, "A-01-01")));
        // The movement records area id 2 for the area picked on the first page.
        Assert.Equal(("InternalIssue", 2), ((string)LastMovement()["Type"], (int)LastMovement()["iaid"]));
    }

    [Fact]
    public void AJobReturnBooksItemsBackAgainstTheJobsActivityAndProjectHeader()
    {
        LogIn();
        Run("tap Job Issue", "tap JOB-100", "pick 4 Electrics");
        // After Electrics is picked, the phase picker already shows Fit out.
        Assert.Contains("picker (Select phase): Fit out", Screen);
        Run("tap Continue");
        // The reference field is filled with the job number and cannot be edited.
        Assert.Contains("entry (Reference): JOB-100 (disabled)", Screen);
        Run("tap Select Project Header", "tap Consumables", "tap Return", "scan A-01-01", "scan 5012345678900", "scan 5012345678900", "tap Return List", "tap Confirm Return", "answer Yes");
        Assert.Contains("toast: Success / Stock Return posted", Screen);
        // Two returned blenders raise A-01-01 to 26.
        Assert.Equal(26m, Qty(1, "A-01-01"));
        var m = LastMovement();
        // The movement carries the job, project, stage, activity and header ids that came from the
        // choices made on the earlier pages.
        Assert.Equal(("InternalReturn", 1, 2, 2, 3, 2), ((string)m["Type"], (int)m["jid"], (int)m["pid"], (int)m["stid"], (int)m["aid"], (int)m["chid"]));
    }

    [Fact]
    public void BuildingAKitPicksItsLinesAndBooksTheKitWithALabel()
    {
        LogIn();
        Run("tap Build Kit", "tap KIT-0001", "scan 5012345678924");
        // A stock item scanned before any bin is refused.
        Assert.Contains("You must scan the Bin before the Stock Item", Screen);
        // Each item line takes a bin scan, the item barcode and then a serial (SN-1001) or batch
        // (GL-01) before it is closed with tap 8.
        Run("answer OK", "scan B-01-01", "scan 5012345678924", "scan SN-1001", "tap 8", "scan B-01-01", "scan 5012345678948", "scan GL-01", "tap 8", "tap 2");
        Assert.Contains("SER/DRILL | Picked:Kit | Cordless Drill | 1", Screen);
        // the kit goes into a scanned bin
        Run("tap 6", "tap 5", "scan K-14-01", "answer Yes", "tap Confirm");
        Assert.Contains("toast: Success / Kit KIT-0001 has been built.", Screen);
        Assert.Contains("picker (Select Label): Kit Label", Screen);
        Run("tap Print");
        Assert.Equal("K-14-01", (string)Server.Get("WABKitting/GetBuiltKits").AsArray().Single(k => (string)k["KitReference"] == "KIT-0001")["FinishedItemBin"]);
        // One kit (item 6) is now in K-14-01, and the drill taken for it leaves 2 in B-01-01.
        Assert.Equal((1m, 2m), (Qty(6, "K-14-01"), Qty(3, "B-01-01")));
        // Single fails unless exactly one print was logged, and that print must be Kit Label.
        Assert.Equal("Kit Label", (string)Server.Get("WABLog/Get?table=printLog").AsArray().Single()["Label"]);
    }

    [Fact]
    public void DisassemblingABuiltKitAndABuiltItemBooksTheirComponentsBack()
    {
        LogIn();
        Run("tap Disassemble Kit", "tap KIT-0002", "answer Yes");
        Assert.Contains("toast: Success / Kit disassembled successfully", Screen);
        // Taking KIT-0002 apart leaves no kit (item 6) in A-01-01 and puts its drills (item 3)
        // back, 2 of them.
        Assert.Equal((0m, 2m), (Qty(6, "A-01-01"), Qty(3, "A-01-01")));
        // a cabinet (no kit document) into paint and glue with new batch numbers
        Run("tap ASM/CABINET", "scan K-14-01", "tap 2", "answer 1", "tap 4", "answer 2", "tap 6", "answer 1", "tap Disassemble");
        // The first attempt is refused until the traceable lines have their numbers.
        Assert.Contains("Some items require serial numbers.", Screen);
        // LOT-1401 is scanned as the paint's new batch number, with a quantity of 2.
        Run("answer OK", "tap 3", "scan LOT-1401", "tap 5", "answer 2");
        Close();
        // the glue's GL-1400, set to 0 when reopened, gives way to GL-1401 and leaves the line
        Run("tap 5", "scan GL-1400");
        Close();
        // Reopening the glue line and answering 0 sets GL-1400 to nothing before GL-1401 is
        // scanned in its place.
        Run("tap 5", "tap 5", "answer 0", "scan GL-1401");
        Close();
        Run("tap 5");
        Assert.DoesNotContain("GL-1400", Screen);
        Close();
        // After Disassemble, K-14-01 is scanned as the bin that the components go into.
        Run("tap Disassemble", "scan K-14-01");
        Assert.Contains("toast: Success / Kit stock item disassembled to K-14-01", Screen);
        // K-14-01 then holds one cabinet, two paint and one glue, matching the quantities set on
        // the lines.
        Assert.Equal((1m, 2m, 1m), (Qty(7, "K-14-01"), Qty(4, "K-14-01"), Qty(5, "K-14-01")));
    }

    [Fact]
    public void AWorksOrderIsPickedIssuedTopUpIssuedUnIssuedAndBooked()
    {
        LogIn();
        Run("tap Works Orders", "tap WO-0007", "tap 6", "scan 5012345678931", "scan LOT-B", "scan LOT-B", "scan LOT-B", "scan LOT-B", "tap 8",
            "tap 6", "scan 5012345678948", "scan GL-01", "scan GL-01", "tap 8", "tap 2", "tap 8", "answer Issue Picked Items", "answer Yes");
        Assert.Contains("toast: Success / Works Order Allocations Issued Successfully", Screen);
        // an extra issue of more blenders than the bin holds is refused and leaves the order's lines as they were
        var before = Server.Get("WABWorksOrder/WorksOrderLines/warehouse/1?worksorderid=7").ToJsonString();
        // The quantity of 30 is more than the 24 blenders held in A-01-01.
        Run("tap 3", "tap 8", "answer Extra required", "scan A-01-01", "scan 5012345678900", "tap 5", "answer 30", "tap 7", "answer Yes");
        Assert.Contains("Only 24 of ACS/BLENDER in bin A-01-01. (Server 422)", Screen);
        Assert.Equal(before, Server.Get("WABWorksOrder/WorksOrderLines/warehouse/1?worksorderid=7").ToJsonString());
        // an extra blender with a reason, then it goes back, to A-01-02
        Run("answer OK", "tap 3", "tap 8", "answer Extra required", "scan A-01-01", "scan 5012345678900", "tap 7", "answer Yes");
        Assert.Contains("ACS/BLENDER | ", Screen);
        // The extra blender is un-issued and moved to A-01-02.
        Run("tap 10", "answer Un-Issue Items", "tap 3", "tap 4", "tap A-01-02", "tap 7", "answer Confirm Movement");
        // A-01-01 is left with 23 after the one extra blender, and the returned blender brings
        // A-01-02 to 7.
        Assert.Equal((23m, 7m), (Qty(1, "A-01-01"), Qty(1, "A-01-02")));
        // booking more than the order makes is refused; one is booked
        Run("back", "tap 4", "tap 6", "tap 5", "tap 5", "tap 5", "tap Select Location", "tap K-14-01");
        Assert.Contains("You can not proceed as the works order is not 'continuous'.", Screen);
        // Two taps on 3 bring the quantity back down to one before it is booked to K-14-01.
        Run("answer OK", "tap 3", "tap 3", "tap Select Location", "tap K-14-01", "tap Print");
        Assert.Contains("toast: Success / Works Order Items Booked Successfully", Screen);
        Assert.Equal(3m, Qty(7, "K-14-01"));
        Assert.Equal(1m, (decimal)Server.Get("WABWorksOrder/GetWorksOrderFinishedItems?WorksOrderID=7")[0]["BookedQuantity"]);
        var lines = Server.Get("WABWorksOrder/GetWorksOrderLinesToAction?WorksOrderID=7").AsArray();
        Assert.Equal((4m, 2m), ((decimal)lines.First(l => (int)l["wolid"] == 30)["iq"], (decimal)lines.First(l => (int)l["wolid"] == 31)["iq"]));
    }

    [Fact]
    public void ABackflushBooksTheItemAndConsumesTheChosenComponentBatches()
    {
        LogIn();
        Run("tap Backflush", "tap WO-0008", "tap 5", "tap 5", "tap Select Location", "tap K-14-01");
        // The backflush shows the paint it needs, 4 tins.
        Assert.Contains("BAT/PAINT-5L | 4 | Paint 5L White", Screen);
        Run("tap 2", "tap Confirm");
        // Confirm is refused until a batch has been chosen for each traceable component.
        Assert.Contains("Please select all traceable components to continue.", Screen);
        Run("answer OK", "tap 1", "tap 4", "scan 5012345678931", "scan LOT-A", "scan LOT-A", "scan LOT-A", "scan LOT-A", "tap 8",
            "tap 4", "scan 5012345678948", "scan GL-02", "scan GL-02", "tap 8", "tap 2", "tap Confirm", "answer Yes", "tap Print");
        // The toast reports the 2 cabinets booked.
        Assert.Contains("toast: Success / Backflush Complete - ASM/CABINET (2)", Screen);
        Assert.Equal("Cabinet Label", (string)Server.Get("WABLog/Get?table=printLog").AsArray().Single()["Label"]);   // the item's own label, before its group's
        // K-14-01 now has 4 cabinets, the LOT-A tins come out of B-01-01 leaving 26, and Receiving
        // holds 1 of item 5.
        Assert.Equal((4m, 26m, 1m), (Qty(7, "K-14-01"), Qty(4, "B-01-01"), Qty(5, "Receiving")));
        Assert.Equal(2m, (decimal)Server.Get("WABWorksOrder/GetWorksOrderFinishedItems?WorksOrderID=8")[0]["BookedQuantity"]);
    }

    [Fact]
    public void AWorksOrderWaveIsPickedIssuedAndCompleted()
    {
        LogIn();
        Run("tap Works Order Wave Pick", "tap WOW-0001", "scan A-01-01");
        // A-01-01 holds nothing that the wave needs.
        Assert.Contains("No Items in this bin are required.", Screen);
        Run("answer OK", "tap 4", "scan 5012345678931", "scan LOT-B", "scan LOT-B", "scan LOT-B", "scan LOT-B", "tap 8",
            "tap 4", "scan 5012345678948", "scan GL-01", "scan GL-01", "tap 8", "tap 2", "tap 6", "answer Issue and Complete Wave", "answer Yes");
        Assert.Contains("No works orders require picking.", Screen);
        Assert.Empty(Server.Get("WABWorksOrder/GetObbezoWABWOWavesToPick").AsArray());
        var lines = Server.Get("WABWorksOrder/GetWorksOrderLinesToAction?WorksOrderID=7").AsArray();
        // The wave issues the same 4 and 2 onto WO-0007's lines as the works order test does.
        Assert.Equal((4m, 2m), ((decimal)lines.First(l => (int)l["wolid"] == 30)["iq"], (decimal)lines.First(l => (int)l["wolid"] == 31)["iq"]));
    }

    [Fact]
    public void AnOperationsTimeIsStartedAndEndedAndShownInItsHistory()
    {
        LogIn();
        Run("tap Operations", "tap OP10", "tap Start Operation");
        Assert.Contains("toast: Success / Operation Started Successfully", Screen);
        Run("tap 2");
        // The history page shows a running time for the user.
        Assert.Contains("demo | hrs  mins  sec | Start Date:", Screen);
        // the list shows the user's running operation above it, with its works order, and a tap there opens it again
        Run("back");
        // The running operation is listed at index 3, with its works order and item.
        Assert.Contains("[3] WO-0007 | OP10 - Cut | ASM/CABINET", Screen);
        Assert.Contains("Works Order\nWO-0007\nDescription\nASM/CABINET", Run("tap 3"));
        // a second start while the time runs is refused by the server
        Run("tap Start Operation", "tap Operation Options", "answer End Operation");
        Assert.Contains("toast: Success / Operation Ended Successfully", Screen);
        // Ending straight after starting records 0 hours and 0 minutes.
        Assert.Contains("demo | 0 hrs 0 mins", Run("tap 2"));
        var history = Server.Get("WABWorksOrder/OperationTransactionHistory?worksOrderLineID=30").AsArray();
        Assert.Equal(2, history.Count);
        // Every entry has an EndDate, so the refused second start left no open time behind it.
        Assert.All(history, t => Assert.NotNull(t["EndDate"]));
    }
}
