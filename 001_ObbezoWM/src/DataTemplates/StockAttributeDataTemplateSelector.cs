using Xamarin.Forms;
using Obbezo.WM.Controls;
using Obbezo.WM.DataTemplates.StockAttributes;

namespace Obbezo.WM.DataTemplates
{
    /// <summary>
    /// Every attribute gets the stock attribute cell, which reaches the list's binding context
    /// through ParentBindingContext, taken on the first selection.
    /// </summary>
    public class StockAttributeDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate StockAttributeTemplate = new DataTemplate(typeof(StockAttributeViewCell));
        bool initialised;

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (!initialised)
            {
                initialised = true;
                StockAttributeTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
            }

            return StockAttributeTemplate;
        }
    }
}
