using Xunit;

namespace ObbezoWM.Tests.Jobs;

/// <summary>Sales order picking and despatch (issue 12), from the main menu of the started program.</summary>
public class SalesJobTests : JobTest
{
    /// <summary>Quantity on hand of an item in a bin of the user's warehouse, as the server holds it.</summary>
    decimal InBin(int item, string bin) => Server.Get($"WABStockItem/GetBinItems?stockitemID={item}").AsArray()
        .Where(b => (string)b["n"] == bin).Sum(b => (decimal)b["qis"]);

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
}
