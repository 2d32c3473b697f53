/*
 * Label contexts with explicit values from 1, gaps between ranges, and several alias names that
 * reuse the value of an earlier member.
 */
namespace Obbezo.WM.Models.Classes
{
    public enum LabelContext
    {
        AdHoc = 1,
        POPReceipt,
        SOPDespatch,
        StockTransferDespatch,
        WOBookIn,
        AddStock,
        SOInfoLabel,
        SinglePackageLabel,
        KitBookIn,
        PackageContentLabel,
        /// <summary>
        /// Jumps to 23 and leaves 11 to 22 unused; StockTransfer through Goods_In_PO then take 24
        /// to 28.
        /// </summary>
        WOPickingLabel = 23,
        StockTransfer,
        BookIn,
        Despatch_GoodsOut,
        GoodsOut_Pick,
        Goods_In_PO,
        /// <summary>
        /// Kit equals KitBookIn (9); because Kit_Scan_Out sets 30 explicitly, this alias does not
        /// shift the numbering that follows, and 29 stays unused.
        /// </summary>
        Kit = KitBookIn,
        Kit_Scan_Out = 30,
        Kite,
        PurchaseOrder,
        PutAway,
        SOP,
        /// <summary>
        /// WOFinishedItemBookIn and WorksOrderBackFlush both equal WOBookIn (5), so the three names
        /// cannot be told apart once held as a value.
        /// </summary>
        WOFinishedItemBookIn = WOBookIn,
        WorksOrderBackFlush = WOBookIn,
        WorksOrder_Picking = WOPickingLabel
    }
}
