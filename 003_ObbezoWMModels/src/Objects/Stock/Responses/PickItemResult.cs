using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Objects.Stock.Responses;

/// <summary>
/// Both dates are nullable, and null means no date was supplied for that side of the comparison.
/// </summary>
public class PickItemResult
{
    /// <summary>
    /// Allows you to specify the last amended date before callin a refresh so you can check latest amendded date returned is after the one supplied. Useful for poortal checks.
    /// </summary>
    public DateTime? BeforeLastAmendedDate { get; set; }

    /// <summary>
    /// Allows you to specify the last amended date after calling a refresh so you can check latest amendded date returned is after the one supplied.Useful for poortal checks.
    /// </summary>
    public DateTime? AfterLastAmendedDate { get; set; }

    public BinItem BinItem { get; set; }

    /// <summary>
    /// Wether the item is traceable, is batch, serialised or serial Lot
    /// </summary>
    public bool IsTraceable { get; set; }

    public bool ForceRefresh { get; set; }
}
