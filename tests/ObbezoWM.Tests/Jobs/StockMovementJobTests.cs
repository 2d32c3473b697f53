using Xunit;

namespace ObbezoWM.Tests.Jobs;

/// <summary>Warehouse transfer, transfers list, replenishment, shipping containers and add stock of traceables (issue 10).</summary>
public class StockMovementJobTests : StockJobTest
{
    decimal InBin(long item, long warehouse, string bin) =>
        (decimal)Server.Get($"WABStockItem/GetBinItems?stockitemID={item}&warehouseID={warehouse}").AsArray().Single(b => (string)b["n"] == bin)["qis"];

    [Fact]
    public void WarehouseTransferPutsATransferAwayInAnotherWarehouseAndKeepsALineWithoutItsBatches()
    {
        LogIn();
        Run("tap Warehouse Transfer", "tap TR-0001", "tap 2", "tap North Depot");
        Assert.Contains("Put Away To: | North Depot", Screen);
        Run("tap 8", "answer Transfer All Stock Into Bin", "scan N-01-01");
        Assert.Contains("Partial Receipt", Screen);
        Assert.Contains("BAT/GLUE | 3", Screen);
        Assert.DoesNotContain("ACS/BLENDER", Screen);
        Assert.Equal((18m, 0m, 3m), (InBin(1, 2, "N-01-01"), InBin(1, 1, "Receiving"), InBin(5, 1, "Receiving")));
    }
}
