/*
 * Holds a batch of transfer item lines for JSON under short keys. Each line gives a transfer item
 * ID with despatched and received counts. The constructor starts Lines as an empty list, so lines
 * can be added at once.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Obbezo.WM.Models.Objects.Hire.Requests
{
    public class ObbezoHMTransferItemRequest
    {
        [JsonProperty("ls")]
        public List<ObbezoHMTransferItemRequestLine> Lines { get; set; }

        public ObbezoHMTransferItemRequest()
        {
            Lines = new List<ObbezoHMTransferItemRequestLine>();
        }
    }

    public class ObbezoHMTransferItemRequestLine
    {
        [JsonProperty("tiid")]
        public long ObbezoHMTransferItemID { get; set; }

        [JsonProperty("qd")]
        public int QuantityDespatched { get; set; }

        [JsonProperty("qr")]
        public int QuantityReceived { get; set; }
    }
}
