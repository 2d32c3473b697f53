using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Objects.Stock.Responses;

/// <summary>
/// Inherits Result and the confirm-required fields from ReceiptResult. ForeignID reads 0 when no
/// value came back.
/// </summary>
public class AddStockResult : ReceiptResult
{
    /// <summary>
    ///  Assign this to the guid passed for the soccket request as a check the server can reposnd to the user to make sure it is the correct session
    /// </summary>
    public string SessionGuid { get; set; }

    /// <summary>
    /// Foreign Id can be passed in specifically for work orders or SOP orders, this will be a sisindex record id for resulting stock item. 
    /// For work orders this is the work order finsihed item id
    /// For SOP this is the forgeign key to whatever was returned as the ForeignID in the source
    /// The value is passed back upon result of a post
    /// </summary>
    public long ForeignID { get; set; }
}
