using Obbezo.WM.Controls;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Models.PackingDespatch;
using Obbezo.WM.Models.Models.Settings;
using Obbezo.WM.Models.Models.Transactions;
using Obbezo.WM.Services;
using Obbezo.WM.Services.Managers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
// ReSharper disable All
namespace Obbezo.WM.DataTemplates.PackedPickItem
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class NonTraceableWithLabelPickListItemViewCell
    {
        /// <summary>
        /// The XAML root element supplies the base class, so none is declared here.
        /// </summary>
        public NonTraceableWithLabelPickListItemViewCell()
        {
            // Must run first, since the XAML elements exist only after this call.
            InitializeComponent();
        }
    }
}
