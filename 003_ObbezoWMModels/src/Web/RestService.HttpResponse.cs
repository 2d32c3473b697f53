/*
 * Adds nothing to RestService; HttpResponse pairs a text status code with response content.
 */
using Obbezo.WM.Models.Interfaces;

namespace Obbezo.WM.Models.Web;

public partial class RestService : BaseRestService, IWABDataService
{
}
public class HttpResponse
{
    public string HttpCode { get; set; }
    public string Content { get; set; }
}
