/*
 * Extends a transfer receipt request with the shipping container's ID and type, sent under the
 * JSON keys "scid" and "sct".
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Objects.Transfer.Requests;

namespace Obbezo.WM.Models.Objects.Stock.Requests
{
    public class TransferShippingContainerRequest : TransferReceiptRequest
    {
        [JsonProperty("scid")]
        public long ShippingContainerID { get; set; }
        [JsonProperty("sct")]
        public ShippingContainerType ShippingContainerType { get; set; }
    }
}
