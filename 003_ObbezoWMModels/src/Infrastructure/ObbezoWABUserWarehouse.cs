/*
 * Describes one warehouse linked to a user, read from and written to short JSON keys. It adds a
 * display name that flags the default warehouse and a search predicate based on the warehouse
 * name.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using System;

namespace Obbezo.WM.Models.Infrastructure;

public class ObbezoWABUserWarehouse : ISearchable<ObbezoWABUserWarehouse>
{
    [JsonProperty("id")]
    public long ObbezoWABUserWarehouseID { get; set; }

    [JsonProperty("uid")]
    public long ObbezoWABUserID { get; set; }

    [JsonProperty("wid")]
    public long WarehouseID { get; set; }

    [JsonProperty("en")]
    public bool IsEnabled { get; set; }
    
    [JsonProperty("df")]
    public bool IsDefault { get; set; }
    
    [JsonProperty("wn")]
    public string WarehouseName { get; set; }

    /// <summary>
    /// Example: a WarehouseName of Main with IsDefault true gives "Main (Default)". Otherwise the
    /// name comes back as is, including null.
    /// </summary>
    public string WarehouseNameWithDefault => IsDefault ? $"{WarehouseName} (Default)" : WarehouseName;

    [JsonIgnore]
    public Func<ObbezoWABUserWarehouse, string, bool> SearchFunction =>
        (c, filter) => filter.ContainedByCaseInsensitive(c.WarehouseName);
}
