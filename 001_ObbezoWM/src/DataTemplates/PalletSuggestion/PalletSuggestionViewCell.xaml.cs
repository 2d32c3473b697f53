namespace Obbezo.WM.DataTemplates.PalletSuggestion
{
    using Obbezo.WM.Converters;
    using Obbezo.WM.Controls;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Pallet suggestion view cell.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PalletSuggestionViewCell : BaseViewCell
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Obbezo.WM.DataTemplates.PalletSuggestion.PalletSuggestionViewCell"/> class.
        /// </summary>
        public PalletSuggestionViewCell()
        {
            // Loads the layout; the quantity grid binds through the name viewCell and needs the
            // cnvInvert resource to be resolvable here.
            InitializeComponent();
        }
    }
}
