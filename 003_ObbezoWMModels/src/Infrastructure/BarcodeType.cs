using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Infrastructure
{
    /// <summary>
    /// Numbers are explicit, so new kinds can be added without shifting stored or sent values;
    /// Unknown is zero.
    /// </summary>
    public enum BarcodeType
    {
        Unknown = 0,
        StockItem = 1,
        TraceableItem = 2,
        Location = 3,
        Complex = 4,
        Bag = 5,
        Box = 6,
        Pallet = 7,
        Container = 8,
        Vehicle = 9,
        Tote = 10,
    }
}
