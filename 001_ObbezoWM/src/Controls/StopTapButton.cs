using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Obbezo.WM.Controls
{
    /// <summary>
    /// A button that takes no further tap for half a second after a tap, so a double tap does not
    /// run its command twice.
    /// </summary>
    public class StopTapButton : Button
    {
        public StopTapButton()
        {
            Clicked += StopTapButton_Clicked;
        }

        private async void StopTapButton_Clicked(object sender, EventArgs e)
        {
            InputTransparent = true;
            await Task.Delay(500);
            InputTransparent = false;
        }
    }
}
