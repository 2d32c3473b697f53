/*
 * Code-behind that loads the theme's XAML resources when constructed.
 */
namespace Obbezo.WM.Resources.Styles
{
    public partial class DarkTheme
    {

        public DarkTheme()
        {
            InitializeComponent();
        }

    }
}
