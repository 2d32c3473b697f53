/*
 * Connection details with a read-only token, API URL and company ID, and a settable user ID.
 */
namespace Obbezo.WM.Models.Interfaces
{
    public interface IObbezoWebCredential
    {
        string AuthToken { get; }
        string WebAPIURL { get; }
        int CompanyID { get; }
        long UserID { get; set; }
    }
}
