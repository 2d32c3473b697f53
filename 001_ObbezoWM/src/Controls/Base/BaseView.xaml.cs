/*
 * Places child content inside a frame from the XAML layout, so markup nested within a BaseView
 * fills that frame instead of replacing the whole view.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Controls.Base
{
    [ContentProperty(nameof(ContainerContent))]
    public partial class BaseView : ContentView
    {
        public BaseView()
        {
            InitializeComponent();
        }
        
        public View ContainerContent
        {
            get => ContentFrame.Content;
            set
            {
                // Setting the same view again is ignored and raises no change notification.
                if (Equals(ContainerContent, value)) return;

                ContentFrame.Content = value;
                OnPropertyChanged(nameof(ContainerContent));
            }
        }
    }
}
