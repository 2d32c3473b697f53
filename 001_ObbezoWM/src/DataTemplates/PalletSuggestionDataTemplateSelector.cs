using Obbezo.WM.Controls;
using Obbezo.WM.DataTemplates.PalletSuggestion;
using Xamarin.Forms;

namespace Obbezo.WM.DataTemplates
{
    /// <summary>
    /// Shows every suggested pallet with the PalletSuggestionViewCell, whose buttons bind through the list's binding context.
    /// </summary>
    public class PalletSuggestionDataTemplateSelector : DataTemplateSelector
    {
        bool initialised;
        readonly DataTemplate palletTemplate = new DataTemplate(typeof(PalletSuggestionViewCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (!initialised)
            {
                initialised = true;
                palletTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
            }
            return palletTemplate;
        }
    }
}
