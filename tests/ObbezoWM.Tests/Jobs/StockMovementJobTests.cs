/*
 * Drives warehouse transfers, the transfers list, replenishment, shipping containers and batched
 * add-stock through Run commands, then checks bin quantities on the server. The private InBin
 * reads one bin's quantity for an item and warehouse. The nested ShippingContainers class enables
 * EnableShippingContainers through StockJobTest.Settings, and AddStockOfTraceables runs on the
 * default seed. Each test moves stock and then asserts both the screen and the resulting
 * quantities.
 */
using Xunit;

namespace ObbezoWM.Tests.Jobs;

/// <summary>Warehouse transfer, transfers list, replenishment, shipping containers and add stock of traceables.</summary>
public class StockMovementJobTests : StockJobTest
{
    /// <summary>
    /// Single() makes the lookup fail if the bin is missing or listed twice, unlike a summing
    /// lookup.
    /// </summary>
    decimal InBin(long item, long warehouse, string bin) =>
        (decimal)Server.Get($"WABStockItem/GetBinItems?stockitemID={item}&warehouseID={warehouse}").AsArray().Single(b => (string)b["n"] == bin)["qis"];

    [Fact]
    public void WarehouseTransferPutsATransferAwayInAnotherWarehouseAndKeepsALineWithoutItsBatches()
    {
        LogIn();
        Run("tap Warehouse Transfer", "tap TR-0001", "tap 2", "tap North Depot");
        Assert.Contains("Put Away To: | North Depot", Screen);
        // Transferring all stock into N-01-01 moves the blenders across. The glue line stays as a
        // partial receipt with 3 still in Receiving, and the blender row no longer appears.
        Run("tap 8", "answer Transfer All Stock Into Bin", "scan N-01-01");
        Assert.Contains("Partial Receipt", Screen);
        Assert.Contains("BAT/GLUE | 3", Screen);
        Assert.DoesNotContain("ACS/BLENDER", Screen);
        // 18 blenders arrive in warehouse 2's N-01-01, warehouse 1's Receiving holds 0 of them,
        // and the 3 glue stay in Receiving.
        Assert.Equal((18m, 0m, 3m), (InBin(1, 2, "N-01-01"), InBin(1, 1, "Receiving"), InBin(5, 1, "Receiving")));
    }

    [Fact]
    public void TransfersListCreatesATransferAndPutsItAway()
    {
        LogIn();
        Run("tap Transfers", "tap 5", "scan A-01-01", "tap KIT/TOOLBOX", "tap 3", "answer 2", "tap 7", "answer Confirm Movement", "back", "back");
        Assert.Contains("TR-0002 | User: demo", Screen);
        // Creating TR-0002 picks 2 toolboxes into Picked:Transfer before the put-away.
        Assert.Equal(2m, InBin(6, 1, "Picked:Transfer"));
        Run("tap TR-0002", "tap KIT/TOOLBOX", "tap 3", "answer 3", "scan B-01-01", "answer Yes", "tap 7", "answer Confirm Movement");
        // Asking for 3 against the 2 picked is refused; the retry with 2 empties Picked:Transfer
        // into B-01-01.
        Assert.Contains("Cannot select more than the original quantity.", Screen);
        Run("answer OK", "tap 3", "answer 2", "tap 7", "answer Confirm Movement");
        Assert.Contains("No items to display.", Screen);
        Assert.Equal((0m, 2m), (InBin(6, 1, "Picked:Transfer"), InBin(6, 1, "B-01-01")));
        // The transfer must disappear from the list once it is fully put away.
        Assert.DoesNotContain("TR-0002", Server.Get("WABTransfer/GetTransfers?WarehouseID=1").ToJsonString());
    }

    [Fact]
    public void ReplenishmentPicksALineThenPutsItAwayIntoThePickFace()
    {
        LogIn();
        Run("tap Replenishment", "tap RP-0010");
        Assert.Contains("ACS/BLENDER | 4 | Kitchen Blender | From: Receiving | To: A-01-01", Screen);
        Run("tap ACS/BLENDER", "tap 3", "answer 4", "tap 7", "answer Confirm Movement");
        Assert.Contains("Nothing to pick", Screen);
        // Picking 4 leaves 4 in Receiving and 4 in Picked:Replen.
        Assert.Equal((4m, 4m), (InBin(1, 1, "Receiving"), InBin(1, 1, "Picked:Replen")));
        Run("tap 2", "tap ACS/BLENDER", "tap 3", "answer 4", "tap 7", "answer Confirm Movement");
        Assert.Contains("Nothing to put away", Screen);
        // Putting those 4 away empties Picked:Replen and takes A-01-01 from 24 to 28.
        Assert.Equal((0m, 28m), (InBin(1, 1, "Picked:Replen"), InBin(1, 1, "A-01-01")));
    }

    /// <summary>Add stock of batch items: the serial screen is awaited while open.</summary>
    public class AddStockOfTraceables : JobTest
    {
        [Fact]
        public void AddStockSplitsTheQuantityOverNewBatches()
        {
            LogIn();
            Run("tap Add Stock", "scan 5012345678931", "tap 4", "answer 4", "type 2 LOT-N1", "tap 3", "tap 6", "answer 3", "type 2 LOT-N2", "tap 3");
            // The two batches add up to "4/4", split 3 and 1 as the server later shows. The
            // absence of "still busy" shows the serial screen was awaited.
            Assert.Contains("4/4", Screen);
            Assert.DoesNotContain("still busy", Screen);
            Run("tap 10", "tap Select Location", "answer Yes", "tap B-01-01");
            Assert.Contains("Stock Added - BAT/PAINT-5L (4)", Screen);
            var lots = Server.Get("WABStockItem/GetTraceableItems?StockItemID=4&warehouseID=1").AsArray();
            // Only batches starting with LOT-N are kept, so existing lots of the item do not
            // affect the string.
            Assert.Equal("LOT-N1 3, LOT-N2 1", string.Join(", ", lots.Where(t => ((string)t["id"]).StartsWith("LOT-N")).Select(t => $"{t["id"]} {(decimal)t["qav"]:0.#}")));
        }
    }

    /// <summary>Shipping containers (setting EnableShippingContainers on).</summary>
    public class ShippingContainers : StockJobTest
    {
        /// <summary>
        /// Shipping-container screens appear only with this setting on.
        /// </summary>
        public ShippingContainers() : base(Settings(("EnableShippingContainers", "True"))) { }

        [Fact]
        public void AContainerIsAmendedLabelledMovedWholeAndAnotherCleared()
        {
            LogIn();
            // two blenders off, and two more kettles of the pallet's bin added as a line of their own
            Run("tap Stock Enquiry", "scan PAL-0001", "tap 5", "tap 2", "tap 2", "tap 10", "scan 5012345678917", "tap 4", "answer 2", "tap 7", "tap 13");
            Assert.Contains("PAL-0001 Saved", Screen);
            Assert.Contains("ACS/BLENDER | Kitchen Blender | Quantity: | 4.00000", Screen);
            const string route = "WABStockItem/GetShippingContainer?boxNumber=PAL-0001&ShippingContainerType=Pallet&warehouseID=1";
            var saved = Server.Get(route);
            // Height, length, width and weight come back as seeded.
            Assert.Equal("1.2 1.2 1.0 95", $"{saved["h"]} {saved["l"]} {saved["wi"]} {saved["we"]}");   // the app sends no dimensions
            Assert.Equal(3, saved["its"].AsArray().Select(i => (long)i["biid"]).Distinct().Count());
            Run("tap 7", "answer Print Single Pallet Label", "tap 5", "scan B-01-01", "scan PAL-0001");
            Assert.Contains("Location: B-01-01", Screen);
            Assert.Contains("ACS/KETTLE | Electric Kettle | Quantity: | 7.00000", Screen);
            Assert.Contains("PAL-0001", Server.Get("WABLog/Get?table=printLog").ToJsonString());
            var pallet = Server.Get(route);
            // After the whole pallet moves, its bin is B-01-01 and its lines hold 4 and 7, in the
            // server's order.
            Assert.Equal("B-01-01 4,7", $"{pallet["cb"]} {string.Join(",", pallet["its"].AsArray().Select(i => $"{(decimal)i["QuantitySelected"]:0.#}"))}");
            // Clearing PAL-0002 removes it, so scanning it again gives "Barcode not recognised".
            Run("back", "scan PAL-0002", "tap 4", "tap 7", "answer Yes", "scan PAL-0002");
            Assert.Contains("Barcode not recognised", Screen);
        }

        /// <summary>
        /// Sums every line for stock item 1 in the container; a container without such lines gives
        /// 0.
        /// </summary>
        decimal Held(string number, string type) => Server.Get($"WABStockItem/GetShippingContainer?boxNumber={number}&ShippingContainerType={type}&warehouseID=1")["its"]
            .AsArray().Where(i => (long)i["StockItemID"] == 1).Sum(i => (decimal)i["QuantitySelected"]);

        [Fact]
        public void StockIsMovedIntoAPalletAndABoxAndSuggestedPalletsAreNumberedAndSaved()
        {
            LogIn();
            Run("tap Transfer Stock", "scan A-01-01", "tap 4", "tap 3", "tap 4", "answer 2", "scan PAL-0001", "tap 8", "answer Confirm Movement",
                "tap 3", "tap 4", "answer 1", "scan BOX-0001", "tap 8", "answer Confirm Movement", "back");
            // Two moves out of A-01-01 leave blenders 8 on PAL-0001 and 1 on BOX-0001.
            Assert.Equal((8m, 1m), (Held("PAL-0001", "Pallet"), Held("BOX-0001", "Box")));
            Run("tap 1", "answer Pallet", "tap 5", "scan 5012345678900", "tap 4", "answer 3", "tap 7");
            Assert.Contains("Pallet Suggestions", Screen);
            Run("tap 9", "answer Yes");
            // The suggestion for 3 blenders is numbered PAL-0004, and saving keeps it in A-01-01
            // with that quantity.
            Assert.Contains("PAL-0004 | 3", Screen);
            Run("tap 6", "answer Yes");
            Assert.Contains("PAL-0004", Screen);
            var pallet = Server.Get("WABStockItem/GetShippingContainer?boxNumber=PAL-0004&ShippingContainerType=Pallet&warehouseID=1");
            Assert.Equal("A-01-01 ACS/BLENDER 3", $"{pallet["cb"]} {pallet["its"][0]["StockItem"]["c"]} {(decimal)pallet["its"][0]["QuantitySelected"]:0.#}");
        }
    }
}
