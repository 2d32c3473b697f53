/*
 * Gathers the screen's button, title and message texts as constants in one nested Strings class,
 * so they can be used wherever a constant expression is required.
 */
namespace Obbezo.WM.Resources
{
    /// <summary>
    /// Texts of the works-order wave pick screen, worded as the sales-order pick screen words them.
    /// </summary>
    public static class AppResources
    {
        /// <summary>
        /// Being const, each value is copied at compile time into any assembly that uses it, so
        /// changing a text needs those assemblies rebuilt.
        /// </summary>
        public static class Strings
        {
            public const string OKBtn = "OK";
            public const string PickTitle = "Pick";
            public const string AccessDeniedStr = "You do not have permission to pick works order items.";
            public const string NotAllowedStr = "Not Required.";
            public const string NoItemsInThisBinRequiredMessage = "No Items in this bin are required.";
            public const string ItemNotRequiredMessage = "This item is not required.";
            public const string NoBinSelectedStr = "No Bin Selected";
            public const string MustScanBinBeforeStockItem = "You must scan the bin before the Stock Item";
            public const string BarcodeNotRecognisedStr = "Not recognised";
            public const string BarcodeNotRecognisedForOrderMessage = "This barcode was not recognised for this order.";
            public const string LoadingItemsToPickMessage = "Loading Items To Pick";
        }
    }
}
