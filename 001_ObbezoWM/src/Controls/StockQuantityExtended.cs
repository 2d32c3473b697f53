namespace Obbezo.WM.Controls
{
    /// <summary>
    /// The quantity entry of the pick list cells.
    /// </summary>
    public class StockQuantityExtended : StockQuantityEntry
    {
    }
}
