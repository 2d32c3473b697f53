/*
 * Data contract asking for several identification numbers to be validated at once for one bin and
 * stock item. Each number maps to its quantity, and allocation IDs and a validation type go with
 * it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Obbezo.WM.Models.Stock;
using static Obbezo.WM.Models.Stock.StockQuantityRecord;

namespace Obbezo.WM.Models.Objects.Stock.Requests
{
    [DataContract]
    public class MultipleSerialsValidationRequest
    {
        [DataMember] public Dictionary<string, decimal> IdentificationNoAndQuantity { get; set; }
        [DataMember] public long BinItemID { get; set; }
        [DataMember] public string BinName { get; set; }
        [DataMember] public long StockItemID { get; set; }
        [DataMember] public TraceableType TraceableType { get; set; }
        [DataMember] public IEnumerable<long> AllocationIDs { get; set; }
        /// <summary>
        /// Has no DataMember attribute, so the contract leaves it out of serialization, and it
        /// stays a local handle through which the waiting caller receives the boolean result.
        /// </summary>
        public TaskCompletionSource<bool> TaskCompletionSource { get; set; }
        [DataMember] public AllocatedSerialValidationTypes AllocatedSerialValidationType { get; internal set; }
    }
}
