/*
 * Describes one zone read from short JSON keys. It has a selection flag kept only in memory and a
 * predicate that matches a filter against the zone name.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using System;

namespace Obbezo.WM.Models.Infrastructure;

public class ObbezoWABZone : ISearchable<ObbezoWABZone>
{
    [JsonProperty("id")]
    public long ObbezoWABZoneID { get; set; }

    [JsonProperty("nm")]
    public string Name { get; set; }
    
    /// <summary>
    /// JsonIgnore keeps this out of serialized data, so every deserialized zone starts with it
    /// false.
    /// </summary>
    [JsonIgnore]
    public bool IsSelected { get; set; }

    [JsonProperty("unm")]
    public string CurrentLoggedInUserName { get; set; }

    [JsonIgnore]
    public Func<ObbezoWABZone, string, bool> SearchFunction =>
        (c, filter) => filter.ContainedByCaseInsensitive(c.Name);
}
