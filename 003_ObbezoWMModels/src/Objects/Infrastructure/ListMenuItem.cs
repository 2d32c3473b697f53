using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.Models.Objects.Infrastructure
{
    /// <summary>
    /// Object used as an entry in a menu list.
    /// </summary>
    public class ListMenuItem
    {
        /// <summary>
        /// These are plain properties with no change notification, so edits made after binding do
        /// not reach the view.
        /// </summary>
        public ICommand Command { get; set; }

        public FileImageSource Icon { get; set; }

        public string Text { get; set; }

        public string AutomationID { get; set; }

        public Color Color { get; set; }
    }
}
