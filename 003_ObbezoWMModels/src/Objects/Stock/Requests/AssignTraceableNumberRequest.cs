/*
 * Carries, as JSON with short keys, a request to attach identification numbers to picked
 * allocations. A request holds groups, one per bin item and stock item, and each group lists
 * identification numbers with a quantity for each. Both lists start empty, so callers can add
 * entries straight away without a null check.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using static Obbezo.WM.Models.Stock.PickListItem;

namespace Obbezo.WM.Models.Objects.Stock.Requests
{
    public class AssignTraceableNumberRequest
    {
        [JsonProperty("aids")]
        public IEnumerable<long> AllocationIDs { get; set; } 

        [JsonProperty("fid")]
        public long ForeignID { get; set; }

        [JsonProperty("pt")]
        public PickTypeEnum PickTypeEnum { get; set; }

        [JsonProperty("tn")]
        public List<TraceableNumbers> TraceableNumbers { get; set; } = new();
    }

    public class TraceableNumbers
    {
        [JsonProperty("b")]
        public long BinItemID { get; set; }

        [JsonProperty("s")]
        public long StockItemID { get; set; }

        [JsonProperty("i")]
        public List<TraceableNumber> IdentificationNos { get; set; } = new();
    }

    public class TraceableNumber
    {
        [JsonProperty("id")]
        public string  IdentificationNo { get; set; }

        /// <summary>
        /// A decimal, so a single number can cover a fractional quantity such as 0.5.
        /// </summary>
        [JsonProperty("q")]
        public decimal Quantity { get; set; }
    }
}
