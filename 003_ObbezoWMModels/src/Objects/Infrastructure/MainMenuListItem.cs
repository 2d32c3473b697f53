/*
 * Menu entry that can carry a nullable permission value.
 */
using Obbezo.WM.Models.Classes;

namespace Obbezo.WM.Models.Objects.Infrastructure
{
    public class MainMenuListItem : ListMenuItem
    {
        public Permissions? RequiredPermission { get; set; }
    }
}
