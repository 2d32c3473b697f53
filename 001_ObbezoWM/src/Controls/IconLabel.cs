/*
 * Label that presets font family MaterialFontFamily and font size 16 in its constructor.
 */
using Xamarin.Forms;

namespace Obbezo.WM.Controls
{
	public class IconLabel : Label
	{
		public IconLabel()
		{
			FontFamily = "MaterialFontFamily";
			FontSize = 16;
		}
	}
}
