/*
 * Add-stock request that also carries the ID of the kit being built.
 */
using System.Runtime.Serialization;
using Obbezo.WM.Models.Objects.Stock.Requests;

namespace Obbezo.WM.Models.Objects.Kitting.Requests
{
    [DataContract]
    public class BuildKitRequest : PostAddStockRequest
    {
        [DataMember]
        public long KitID { get; set; }
    }
}
