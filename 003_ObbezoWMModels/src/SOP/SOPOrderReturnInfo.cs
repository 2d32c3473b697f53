/*
 * Holds one sales order's header for its information screen: identifiers, customer and contact
 * details, delivery address and promised date, goods value and twenty analysis codes. It has no
 * behaviour; each property is a plain getter and setter.
 */
namespace Obbezo.WM.Models.SOP;

/// <summary>
/// The header details of a sales order shown on its information screen.
/// </summary>
public class SOPOrderReturnInfo
{
    public long SOPOrderReturnID { get; set; }
    public long CustomerID { get; set; }
    public string DocumentNo { get; set; }
    public string CustomerAccountNo { get; set; }
    public string CustomerAccNumber { get; set; }
    public string CustomerName { get; set; }
    public string Contact { get; set; }
    public string TelephoneNo { get; set; }
    public string EmailAddress { get; set; }
    public string DeliveryAddress { get; set; }
    /// <summary>
    /// Nullable, so an order with no promised delivery date holds null rather than a default date.
    /// </summary>
    public DateTime? PromisedDeliveryDate { get; set; }
    public decimal SubtotalChargesGoodsValue { get; set; }
    /// <summary>
    /// The twenty analysis code slots are separate numbered properties, not a collection. Code that
    /// shows or copies them has to name each of AnalysisCode1 to AnalysisCode20.
    /// </summary>
    public string AnalysisCode1 { get; set; }
    public string AnalysisCode2 { get; set; }
    public string AnalysisCode3 { get; set; }
    public string AnalysisCode4 { get; set; }
    public string AnalysisCode5 { get; set; }
    public string AnalysisCode6 { get; set; }
    public string AnalysisCode7 { get; set; }
    public string AnalysisCode8 { get; set; }
    public string AnalysisCode9 { get; set; }
    public string AnalysisCode10 { get; set; }
    public string AnalysisCode11 { get; set; }
    public string AnalysisCode12 { get; set; }
    public string AnalysisCode13 { get; set; }
    public string AnalysisCode14 { get; set; }
    public string AnalysisCode15 { get; set; }
    public string AnalysisCode16 { get; set; }
    public string AnalysisCode17 { get; set; }
    public string AnalysisCode18 { get; set; }
    public string AnalysisCode19 { get; set; }
    public string AnalysisCode20 { get; set; }
}
