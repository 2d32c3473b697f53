/*
 * Implements IObbezoWebCredential with fixed values. The constructor builds AuthToken once from
 * two private strings through BaseRestService.GetAuthToken. WebAPIURL and CompanyID are constant,
 * and only UserID can be set afterwards.
 */
using Obbezo.WM.Models.Interfaces;

namespace Obbezo.WM.Models.Web
{
    public class IDefaultWebCredential : IObbezoWebCredential
    {
        private string webAuthKey = "<WEB_AUTH_KEY>";
        private string webAuthPassword = "<WEB_AUTH_PASSWORD>";
        public IDefaultWebCredential()
        {
            AuthToken = BaseRestService.GetAuthToken(webAuthKey, webAuthPassword);
        }

        /// <summary>
        /// Private setter: the token computed in the constructor can't be replaced from outside.
        /// </summary>
        public string AuthToken { get; private set; }
        public string WebAPIURL => "";
        public int CompanyID => 0;
        public long UserID { get; set; }
    }
}
