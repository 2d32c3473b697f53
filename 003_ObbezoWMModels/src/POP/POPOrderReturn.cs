/*
 * Holds a purchase order or return header with its lines, receive status and requested delivery
 * dates. GRN attachments, the earliest date and the search function are kept out of JSON, so a
 * deserialized order starts with an empty attachment dictionary.
 */
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using PropertyChanged;

namespace Obbezo.WM.Models.POP;

/// <summary>
/// A purchase order (or purchase return) to receive or despatch, with its lines.
/// </summary>
[AddINotifyPropertyChangedInterface]
public class POPOrderReturn : ISearchable<POPOrderReturn>
{
    public enum ReceiveStatus { NotReceived, Partial, Complete }

    public long POPOrderReturnID { get; set; }
    public string DocumentNo { get; set; }
    public string SupplierGRNNo { get; set; }
    public string SupplierName { get; set; }
    public string POPReceiptReturnNarrative { get; set; }
    public List<POPOrderReturnLine> POPOrderReturnLines { get; set; } = new List<POPOrderReturnLine>();
    public ReceiveStatus LinesStatus { get; set; }
    public DateTime? HeaderRequestedDeliveryDate { get; set; }
    /// <summary>
    /// May be null: EarliestDate reads null as no dates, and LINQ Min skips a null header date,
    /// giving null only when neither holds a value.
    /// </summary>
    public DateTime[] RequestedDeliveryDates { get; set; }

    [Newtonsoft.Json.JsonIgnore]
    public Dictionary<string, Stream> GRNAttachments { get; set; } = new Dictionary<string, Stream>();

    /// <summary>
    /// The soonest of the line dates and the header date.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public DateTime? EarliestDate => (RequestedDeliveryDates ?? Array.Empty<DateTime>()).Select(d => (DateTime?)d).Append(HeaderRequestedDeliveryDate).Min();

    /// <summary>
    /// A record matches when ContainedByCaseInsensitive accepts the filter against DocumentNo,
    /// SupplierName or SupplierGRNNo.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public Func<POPOrderReturn, string, bool> SearchFunction => (c, filter) => filter.ContainedByCaseInsensitive(c.DocumentNo, c.SupplierName, c.SupplierGRNNo);
}
