/*
 * A user reference with an ID and a name, serialized under the JSON keys "id" and "n".
 */
using Newtonsoft.Json;

namespace Obbezo.WM.Models.TCM
{
    public class TCMUser
    {
        [JsonProperty("id")]
        public long ID { get; set; }

        [JsonProperty("n")]
        public string Name { get; set; }
    
    }
}
