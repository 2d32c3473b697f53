/*
 * Carries the API version number, app update URL, release flag, module expiry date and session
 * options as plain settable values.
 */
namespace Obbezo.WM.Models.Infrastructure
{
    public class APIVersion
    {
        public int APIVersionNumber { get; set; }
        public string APPUpdateURL { get; set; }
        public bool IsRelease { get; set; }
        public string ModuleExpiryDate { get; set; }
        public string SessionOptions { get; set; }
    }
}
