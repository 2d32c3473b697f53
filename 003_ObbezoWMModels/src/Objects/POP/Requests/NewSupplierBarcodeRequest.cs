/*
 * Pairs an order-return line ID with a barcode string, sent under the short JSON keys "poid" and
 * "s".
 */
using Newtonsoft.Json;

namespace Obbezo.WM.Models.Objects.POP.Requests
{
    public class NewSupplierBarcodeRequest
    {
        [JsonProperty("poid")]
        public long POPOrderReturnLineID { get; set; }
        [JsonProperty("s")]
        public string Barcode { get; set; }
    }
}
