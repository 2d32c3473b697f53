/*
 * One allowed value of an analysis code, linked to its parent through AnalysisCodeID.
 */
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Obbezo.WM.Models.SOP;

public class SOPAnalysisCodeValue
{
    [ForeignKey(typeof(SOPAnalysisCode))]
    [JsonProperty("aid")]
    public long AnalysisCodeID { get; set; }

    [JsonProperty("lv")]
    public string ListValue { get; set; }

    /// <summary>
    /// Left out of JSON, so serializing a code with its values does not loop back to the parent.
    /// </summary>
    [ManyToOne(ReadOnly = true)]
    [Ignore]
    [JsonIgnore]
    public SOPAnalysisCode SOPAnalysisCode { get; set; }
}
