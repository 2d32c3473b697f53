/*
 * Code-behind for a list cell whose layout is declared in XAML and compiled ahead of time.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BatchSerialViewCell : BaseViewCell
    {
        public BatchSerialViewCell()
        {
            // Builds the XAML-defined content; without this call the cell shows nothing.
            InitializeComponent();
        }
    }
}
