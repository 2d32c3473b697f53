using Newtonsoft.Json;

namespace Obbezo.WM.Models.Objects.WorksOrders.Requests;

/// <summary>
/// Records work on one operation of a works order line. ActivityType is a plain string, so no code
/// is checked here.
/// </summary>
public class PostWorksOrderOperationRequest
{
    [JsonProperty("opid")]
    public long SiOperationID { get; set; }

    [JsonProperty("woid")]
    public long SiWorksOrderID { get; set; }

    [JsonProperty("wolid")]
    public long SiWorksOrderLineID { get; set; }

    /// <summary>
    /// Username for who is working on work orders operation
    /// </summary>
    [JsonProperty("user")]
    public string UserName { get; set; }

    /// <summary>
    /// the activity type can be anything "W" for worked on "I" for issue work orders material
    /// </summary>
    [JsonProperty("at")]
    public string ActivityType { get; set; }
}
