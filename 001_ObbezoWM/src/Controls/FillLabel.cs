/*
 * Label with large centred text that gives up its space when hidden. A handler on its own
 * PropertyChanged event sets HeightRequest to 200 when IsVisible becomes true and to 0 when it
 * becomes false.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace Obbezo.WM.Controls
{
    public class FillLabel : Label
    {

        public FillLabel()
        {
            this.FontSize = Device.GetNamedSize(NamedSize.Large, this);
            this.HorizontalOptions = LayoutOptions.CenterAndExpand;
            this.VerticalOptions = LayoutOptions.CenterAndExpand;
            this.HorizontalTextAlignment = TextAlignment.Center;
            this.VerticalTextAlignment = TextAlignment.Center;
            this.PropertyChanged += FillLabel_PropertyChanged;
        }

        private void FillLabel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsVisible")
            {
               this.HeightRequest = this.IsVisible ? 200 : 0;
            }
        }
    }
}
