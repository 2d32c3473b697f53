/*
 * Data for validating a serial or batch number against a bin item and a stock item. Only
 * DataMember properties take part in DataContract serialization, so TaskCompletionSource stays
 * local to the caller.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Obbezo.WM.Models.Stock;
using System.Threading.Tasks;

namespace Obbezo.WM.Models.Objects.Stock.Requests
{
    [DataContract]
    public class SerialValidationRequest
    {
        [DataMember]
        public string IdentificationNo { get; set; }
        [DataMember]
        public decimal Quantity { get; set; }
        [DataMember]
        public long BinItemID { get; set; }
        [DataMember]
        public string BinName { get; set; }
        [DataMember]
        public long StockItemID { get; set; }
        [DataMember]
        public TraceableType TraceableType { get; set; }
        [DataMember]
        public IEnumerable<long> AllocationIDs { get; set; }
        /// <summary>
        /// A caller can await this source's Task for the boolean outcome once the source is
        /// completed.
        /// </summary>
        public TaskCompletionSource<bool> TaskCompletionSource { get; set; }
        /// <summary>
        /// The setter is internal, so only code in this assembly can assign it.
        /// </summary>
        [DataMember]
        public StockQuantityRecord.AllocatedSerialValidationTypes AllocatedSerialValidationType { get; internal set; }
    }
}
