/*
 * Holds an analysis code and its allowed list values, stored in SQLite and sent as JSON under
 * short keys. Reading or inserting a code with the extension methods also reads or inserts its
 * values, and IsAnalysisList reports whether any exist.
 */
using Newtonsoft.Json;
using PropertyChanged;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System.Collections.Generic;
namespace Obbezo.WM.Models.SOP;

[AddINotifyPropertyChangedInterfaceAttribute]
public class SOPAnalysisCode
{
    [PrimaryKey]
    [JsonProperty("aid")]
    public long AnalysisCodeID { get; set; }

    [JsonProperty("ac")]
    public string AnalysisCode { get; set; }

    [JsonProperty("f")]
    public string FriendlyName { get; set; }

    /// <summary>
    /// Kept out of the table but still carried in JSON.
    /// </summary>
    [Ignore]
    [JsonProperty("v")]
    public string Value { get; set; }

    [OneToMany(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
    [JsonProperty("acv")]
    public List<SOPAnalysisCodeValue> SOPAnalysisCodeValues { get; set; }

    [Ignore]
    [JsonIgnore]
    public bool IsAnalysisList
    {
        // A null list gives null, and null > 0 is false.
        get => this.SOPAnalysisCodeValues?.Count > 0;
    }
}
