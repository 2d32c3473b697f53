/*
 * A floating action button that is 80 wide, and 80 tall on UWP but 92 tall elsewhere.
 */
using SuaveControls.Views;
using Xamarin.Forms;

namespace Obbezo.WM.Controls
{
	public class ObbezoFAB : FloatingActionButton
	{
		public ObbezoFAB() {
			if (Device.RuntimePlatform == "UWP")
			{
				HeightRequest = 80;
			} else
			{
				HeightRequest = 92;
			}

            WidthRequest = 80;
		}
	}
}
