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
        Run("tap SO-1201", "tap 2", "tap CW/CHEESE", "scale Gross Wt 2.460 kg");
        Assert.Contains("2.46 / 2.5", Screen);
        Run("tap 7", "answer Complete Pick", "tap 3", "tap StopTapButton", "answer Pack All Picked Items", "answer Yes",
            "tap 4", "tap StopTapButton", "answer Despatch All Packed Items");
        Assert.Contains("are you sure you want to part-despatch this order?", Screen);
        Run("answer Yes");
        Assert.Contains("SOP SO-1201 Despatched", Screen);
        Assert.Equal(47.54m, InBin(1201, "B-01-01"));
    }

    [Fact]
    public void PickAWaveThenPackAndDespatchIt()
    {
        LogIn();
        Run("tap Wave Pick", "tap WV-0001", "scan A-01-02", "tap 5", "answer 1", "tap 7", "tap ACS/BLENDER", "tap 5", "answer 1", "tap 8");
        Assert.Contains("Item ACS/BLENDER Picked", Screen);
        Run("back", "back", "tap Wave Pack", "tap WV-0001", "tap StopTapButton", "answer Pack All Picked Items", "answer Yes",
            "tap 2", "tap StopTapButton", "answer Despatch All Packed Items", "answer Yes");
        Assert.Contains("SOP WV-0001 Despatched", Screen);
        var despatched = Server.Get("WABSOP/GetAmendDespatchList").AsArray().Select(s => (string)s["no"]).ToList();
        Assert.Contains("SO-1005", despatched);
        Assert.Contains("SO-1006", despatched);
    }
}

/// <summary>Sales order despatch with packing off: picked items are despatched from the Picked tab.</summary>
public class SalesWithoutPackingJobTests : JobTest
{
    public SalesWithoutPackingJobTests() : base(seed: data => File.WriteAllText(Path.Combine(data, "settings.json"), File.ReadAllText(Path.Combine(data, "settings.json"))
        .Replace("\"EnablePacking\", \"Value\": \"True\"", "\"EnablePacking\", \"Value\": \"False\"")), deviceOptions: "--timeout 3") { }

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
        Assert.Equal(3, Server.Get("WABStockItem/GetBinItems?stockitemID=2").AsArray().Where(b => (string)b["n"] == "Picked:SOP").Sum(b => (decimal)b["qis"]));
    }
}
