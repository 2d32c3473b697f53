/*
 * Sets an allocation priority for a bin item; both are longs sent as "bid" and "ap".
 */
using Newtonsoft.Json;

namespace Obbezo.WM.Models.Objects.Stock.Requests
{
    public class SetBinItemRequest
    {
        [JsonProperty("bid")]
        public long BinItemID { get; set; }
        [JsonProperty("ap")]
        public long AllocationPriority { get; set; }
    }
}
