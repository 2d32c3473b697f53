/*
 * Carries one courier delivery service as JSON under one-letter keys, pairing its ID and
 * description with a delivery service type.
 */
using Newtonsoft.Json;

using Obbezo.WM.Models.Classes.Enums;

namespace Obbezo.WM.Models.Objects.Courier
{
    /// <summary>
    /// Contains details about a courier.
    /// </summary>
    public class Courier
    {
        [JsonProperty("i")]
        public long ObbezoCourierDelServiceID { get; set; }

        [JsonProperty("d")]
        public string Description { get; set; }

        [JsonProperty("s")]
        public DeliveryServiceType DeliveryServiceTypeID { get; set; }
    }
}
