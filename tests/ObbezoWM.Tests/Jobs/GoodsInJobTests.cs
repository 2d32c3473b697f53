/*
 * Tests that drive the device program through goods-in, container, PO-return, sales-return and
 * non-conformance flows with Run, then check what the server holds with Server.Get. Seed edits the
 * seed-data copy before the server starts. Each test logs in first and reads Screen, which holds
 * the last screen printed. The two helpers below turn server replies into totals, so the
 * assertions compare plain numbers.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace ObbezoWM.Tests.Jobs;

/// <summary>
/// Goods in and returns: receive a purchase order (with the works-order issue), a container, a PO return,
/// a sales-order return and non-conformance, from the main menu of the started program. The company has a document
/// store (GRN photos) and an NC user.
/// </summary>
public class GoodsInJobTests : JobTest
{
    /// <summary>
    /// Seed is handed to the base class, which passes it to Server; Server calls it on the copied
    /// data folder before the server process starts, so the added rows are there when the server
    /// first reads them.
    /// </summary>
    public GoodsInJobTests() : base(seed: Seed) { }

    static void Seed(string data)
    {
        var file = Path.Combine(data, "settings.json");
        // The settings file must hold a JSON array, or AsArray throws.
        var settings = JsonNode.Parse(File.ReadAllText(file)).AsArray();
        settings.Add(new JsonObject { ["Key"] = "IsDMSAvailable", ["Value"] = "True" });
        settings.Add(new JsonObject { ["Key"] = "NCUserID", ["Value"] = "1" });
        File.WriteAllText(file, settings.ToJsonString());
        // free kettles to return to the supplier (the seed's are all allocated to sales orders)
        file = Path.Combine(data, "binItems.json");
        var binItems = JsonNode.Parse(File.ReadAllText(file)).AsArray();
        // The row is for stock item 2 in bin B-01-01 with qis 5, in warehouse 1. The PO-return
        // test sums this item in that bin.
        binItems.Add(new JsonObject { ["biid"] = 1101, ["n"] = "B-01-01", ["siid"] = 2, ["qis"] = 5, ["bp"] = 20, ["_wid"] = 1 });
        File.WriteAllText(file, binItems.ToJsonString());
    }

    /// <summary>
    /// Adds StockUnitExpectedQuantity over every line whose Code matches, so duplicate lines are
    /// summed and a code with no lines gives 0.
    /// </summary>
    decimal Open(string route, string code) => Server.Get(route).AsArray().Where(l => (string)l["Code"] == code).Sum(l => (decimal)l["StockUnitExpectedQuantity"]);
    /// <summary>
    /// A null bin sums all bins of the item. field picks which column to add, e.g. "aw" below.
    /// Calls with two arguments come here, not to JobTest.InBin, because C# drops base-class
    /// candidates when a method of the derived class applies.
    /// </summary>
    decimal InBin(int item, string bin = null, string field = "qis") => Server.Get($"WABStockItem/GetBinItems?stockitemID={item}").AsArray()
        .Where(b => bin == null || (string)b["n"] == bin).Sum(b => (decimal)b[field]);

    [Fact]
    public void ReceiveAPurchaseOrderWithSerialsLabelsAndAPhotoFillingItsPreAllocation()
    {
        LogIn();
        // Scanning SN-2001 twice in one window triggers the duplicate-serial alert checked next.
        Run("tap Receive PO", "tap PO-2001", "tap 6", "answer 13", "tap 7", "scan SN-2001", "scan SN-2001");
        Assert.Contains("This serial number has already been selected in this window", Screen);
        // the line reopened asks for the rest: a new serial is added, one it holds is not taken twice
        Run("answer OK", "tap OK", "tap 7", "scan SN-2002", "tap OK", "tap 7", "scan SN-2001", "tap OK", "tap 18");
        // Shows the drill line holding both serials, with 2 of 2 identified.
        Assert.Contains("SN-2001, SN-2002 | Requested: 28/06/2024 | 3 | 2 | 2 of 2 identified", Screen);
        Assert.Contains("Hide Fully Received | 1", Screen);
        // quantity 1 typed lists both to take one off: SN-2002 is switched off
        Run("tap 9", "answer 1", "tap 7", "tap OK");
        Assert.Contains("SER/DRILL | Cordless Drill | SN-2001 | Requested: 28/06/2024 | 3 | 1 | 1 of 1 identified", Screen);
        // refused, nothing is received and no works order is offered
        Run("tap 17", "answer Confirm Receipt and Allocate/Issue to Works Order", "type 1 SGRN-11", "tap Submit");
        Assert.Contains("Some items require label printing.", Screen);
        // Answering OK to the label alert leads straight back to the PO page, so nothing was
        // received yet.
        Assert.StartsWith("== Demo Ltd - Main Warehouse > Select PO > PO - PO-2001 ==", Run("answer OK"));
        Run("tap 18", "answer Print Labels", "tap Print", "tap 18", "answer Confirm Receipt");
        Assert.Contains("Some items will be over received.", Screen);
        // Typing 4 changes the quantity after the over-receipt warning, and the receipt is
        // confirmed again.
        Run("answer OK", "tap 7", "answer 4", "tap 18", "answer Confirm Receipt", "answer Yes");
        Assert.Contains("PO PO-2001 Received", Screen);

        // Route for the open lines of PO-2001, whose POPOrderReturnID is 1, in warehouse 1.
        const string lines = "WABPOP/GetPurchaseOrderLines?POPOrderReturnID=1&WarehouseID=1";
        Assert.Equal(8, Open(lines, "ACS/BLENDER"));
        Assert.Equal(2, Open(lines, "SER/DRILL"));
        // The received quantity lands in the Receiving bin of item 1.
        Assert.Equal(12, InBin(1, "Receiving"));
        Assert.Equal(4, InBin(1, "Receiving", "aw"));   // SO-1010's pre-allocation
        Assert.Equal("Receiving", (string)Server.Get("WABStockItem/GetTraceableItemsByIdentificationNo?IdentificationNo=SN-2001")[0]["cb"]["n"]);
        // SN-2002 was switched off before receipt, so the server holds no traceable item for it.
        Assert.Empty(Server.Get("WABStockItem/GetTraceableItemsByIdentificationNo?IdentificationNo=SN-2002").AsArray());
        // Assert.Single also fails if the print log holds anything but exactly one entry.
        Assert.Equal(1m, (decimal)Assert.Single(Server.Get("WABLog/Get?table=printLog").AsArray())["Quantity"]);   // the labels asked for
    }

    [Fact]
    public void ASupplierBarcodeIsLearntAndTheReceivedStockIsIssuedToAWorksOrderLine()
    {
        LogIn();
        // A supplier barcode that is not yet known for PO-2004 raises the alert checked next.
        Run("tap Receive PO", "tap PO-2004", "scan SUP-BLEND-1");
        Assert.Contains("Barcode 'SUP-BLEND-1' not recognised for this order.", Screen);
        // After Yes the barcode is tied to the tapped line. Scanning it again then counts a
        // blender.
        Run("answer Yes", "tap ACS/BLENDER", "scan 5012345678900", "scan SUP-BLEND-1");
        Assert.Contains("ACS/BLENDER | Kitchen Blender | Requested: 5/07/2024 | 10 | 3", Screen);
        Run("tap 7", "answer Confirm Receipt and Allocate/Issue to Works Order", "type 1 SGRN-12", "tap Submit", "answer Yes", "tap ACS/BLENDER", "tap WO-0007",
            "scan 5012345678900", "tap 8", "answer Issue");
        Assert.Contains("Item ACS/BLENDER Picked", Screen);

        // Seven blenders are still expected on PO-2004.
        Assert.Equal(7, Open("WABPOP/GetPurchaseOrderLines?POPOrderReturnID=4&WarehouseID=1", "ACS/BLENDER"));
        Assert.Equal(1, (long)Server.Get("WAB/GetStockBarcode?Barcode=SUP-BLEND-1")[0]["f"]);
        Assert.Equal(1, (decimal)Server.Get("WABWorksOrder/WorksOrderLines/warehouse/1?stockitemid=1")[0]["iq"]);
    }

    [Fact]
    public void ReceivePartOfAContainer()
    {
        LogIn();
        Run("tap Receive Container", "tap MSCU1234567", "scan 5012345678917", "scan 5012345678917");
        // After two scans the kettle line shows 16 expected and 2 counted.
        Assert.Contains("ACS/KETTLE | Electric Kettle | 16 | 2", Screen);
        Run("tap 7", "answer Confirm Receipt", "type 1 SGRN-C1", "tap Submit", "answer Yes");
        Assert.Contains("Would you like to partially receive this container?", Screen);
        Run("answer Yes");
        Assert.Contains("Received", Screen);

        // The container line keeps 16 - 2 = 14 kettles open after the partial receipt.
        Assert.Equal(14, Open("WABPOP/GetPurchaseOrderLinesByContainer?ObbezoDistContainerID=1&PLSupplierAccountID=100", "ACS/KETTLE"));
        Assert.Equal("Part Received", (string)Server.Get("WABDistribution/GetObbezoDistContainers")[0]["csd"]);
    }

    [Fact]
    public void DespatchAPOReturnButNotMoreThanIsToBeReturned()
    {
        // Read before the despatch, so the later check is relative to whatever the seed holds in
        // all bins of item 4.
        var paint = InBin(4);
        LogIn();
        Run("tap PO Returns", "tap PR-3001", "scan 5012345678917", "scan 5012345678917", "scan 5012345678917");
        // A third kettle scan is refused because the return asks for no more than that.
        Assert.Contains("Stock Item 'ACS/KETTLE' cannot be over received.", Screen);
        Run("answer OK", "tap 5", "tap 4", "answer 3", "tap OK", "tap 10");
        Assert.Contains("3 x Paint 5L White", Screen);
        Run("answer Yes");
        // Passing Screen as the message prints the screen if the despatch text is missing.
        Assert.True(Screen.Contains("PO PR-3001 Despatched"), Screen);

        // An empty list means no PO returns remain open for warehouse 1.
        Assert.Empty(Server.Get("WABPOP/GetPurchaseOrderReturns?WarehouseID=1").AsArray());
        Assert.Equal(paint - 3, InBin(4));
        Assert.Equal(3, InBin(2, "B-01-01"));
    }

    [Fact]
    public void ReceiveASalesOrderReturnFoundByItsPalletWithAPhoto()
    {
        LogIn();
        // The scanned pallet opens SR-2002. "back" returns to the list so SR-2001 can be chosen.
        Run("tap SOP Returns", "scan RPAL-0001");
        Assert.Contains("SOP Return - SR-2002", Screen);
        Run("back", "tap SR-2001", "scan 5012345678917", "scan 5012345678917", "tap 6", "answer 2", "scan SN-0999", "scan SN-0999");
        Assert.Contains("This serial number has already been selected in this window", Screen);
        Run("answer OK", "tap 6", "tap 8");
        Assert.Contains("SOP Return photo added", Screen);
        Run("tap 7", "answer Yes");
        Assert.Contains("SOP Return SR-2001 Received", Screen);

        // SR-2001 must no longer be listed as a sales return to receive.
        Assert.DoesNotContain(Server.Get("WABSOP/GetSalesOrderReturnsToReceive?WarehouseID=1").AsArray(), s => (string)s["no"] == "SR-2001");
        Assert.Equal("Receiving", (string)Server.Get("WABStockItem/GetTraceableItemsByIdentificationNo?IdentificationNo=SN-0999")[0]["cb"]["n"]);
    }

    [Fact]
    public void RaiseANonConformanceFromGoodsInAndFromInspection()
    {
        LogIn();
        Run("tap Receive PO", "tap PO-2001", "tap 17", "answer Raise NC", "tap BAT/PAINT-5L");
        Assert.Contains("Non conformance: PO PO-2001", Screen);
        Assert.Contains("{Damaged | Wrong item | Short delivered}", Screen);
        Run("type 1 Lids dented", "pick 3 Damaged", "type 5 2", "tap 7", "type 9 Six tins", "tap Raise NC");
        Assert.Contains("== Demo Ltd - Main Warehouse > Select PO > PO - PO-2001 ==", Screen);
        // each attribute reaches the server in the field of its type
        var attributes = Server.Get("WABLog/Get?table=ncTasks")[0]["atl"].AsArray().ToDictionary(a => (string)a["AttributeName"]);
        // A tuple compares all three typed values in one assertion: the decimal, the bool and the
        // string.
        Assert.Equal((2m, true, "Six tins"), ((decimal)attributes["QuantityAffected"]["AttributeValueDecimal"], (bool)attributes["SupplierNotified"]["AttributeValueBool"],
            (string)attributes["Notes"]["AttributeValueString"]));

        // Two "back" commands leave the PO page for the main menu, and the second NC is raised
        // from a failed inspection.
        Run("back", "back", "tap Inspect Stock", "scan InspectionReq", "tap ACS/KETTLE", "tap 4", "answer 1", "tap Fail", "pick 3 Wrong item", "tap Raise NC");
        Assert.Contains("> Fail Inspection ==", Screen);
    }
}
