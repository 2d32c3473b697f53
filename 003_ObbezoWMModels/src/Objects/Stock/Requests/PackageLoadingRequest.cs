/*
 * Request to load one shipping container onto another, sent as JSON with the type and ID of each
 * side. The two write-only properties accept whole container objects and copy their type and ID
 * into the serialized fields.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes.Enums;
using ShippingContainerType = Obbezo.WM.Models.Classes.Enums.ShippingContainerType;

namespace Obbezo.WM.Models.Objects.Stock.Requests
{
    public class PackageLoadingRequest
    {
        /// <summary>
        /// JsonIgnore keeps the container object out of the JSON, so only the copied type and ID
        /// travel. The value must not be null, because its members are read directly.
        /// </summary>
        [JsonIgnore]
        public ShippingContainer SelectedShippingContainer
        {
            set
            {
                SelectedShippingContainerType = value.ShippingContainerType;
                SelectedShippingContainerID = value.ShippingContainerID;
            }
        }

        [JsonIgnore]
        public ShippingContainer ShippingContainerOnTo
        {
            set
            {
                ShippingContainerOntoType = value.ShippingContainerType;
                ShippingContainerOnToID = value.ShippingContainerID;
            }
        }

        [JsonProperty("ssc")]
        public ShippingContainerType SelectedShippingContainerType { get; set; }

        [JsonProperty("sscid")]
        public long SelectedShippingContainerID { get; set; }

        [JsonProperty("scot")]
        public ShippingContainerType ShippingContainerOntoType { get; set; }

        [JsonProperty("scotid")]
        public long ShippingContainerOnToID { get; set; }
    }
}
