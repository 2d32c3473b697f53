/*
 * Bundles TCM users and attribute lists into one JSON payload under keys "tu" and "l".
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Obbezo.WM.Models.TCM
{
    public class NCTaskData
    {
        [JsonProperty("tu")]
        public List<TCMUser> TCMUsers { get; set; }

        [JsonProperty("l")]
        public List<NCAttributeList> NCAttributeLists { get; set; }

    }


}
