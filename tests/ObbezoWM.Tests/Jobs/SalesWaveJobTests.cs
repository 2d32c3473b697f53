using Xunit;

namespace ObbezoWM.Tests.Jobs;

/// <summary>Tilted and van picking, tote pack, packages and loading (issue 12), from the main menu of the started program.</summary>
public class SalesWaveJobTests : JobTest
{
    decimal InBin(int item, string bin) => Server.Get($"WABStockItem/GetBinItems?stockitemID={item}").AsArray()
        .Where(b => (string)b["n"] == bin).Sum(b => (decimal)b["qis"]);

    [Fact]
    public void PickATiltedWaveAndStartAnother()
    {
        LogIn();
        Run("tap Tilted Wave Pick", "tap PD-0001", "scan B-01-01");
        Assert.Contains("No Items in this bin are required.", Screen);
        Run("answer", "scan A-01-02", "scan 5012345678917", "scan 5012345678917", "tap 7");
        Assert.Contains("Item ACS/KETTLE Picked", Screen);
        Assert.Equal(13, InBin(2, "A-01-02"));
        Run("back", "tap StopTapButton", "scan SO-1003", "answer", "scan SO-1005");
        Assert.Contains("Sales order SO-1005 is already in WV-0001.", Screen);
        Run("answer", "scan SO-1004", "back");
        Assert.Contains("SO-1003, SO-1004", string.Join(", ", Server.Get("WABSOP/GetPDPicksToDespatch").AsArray().SelectMany(w => w["SOPs"].AsArray()).Select(s => (string)s["no"])));
    }
}
