using Xamarin.Forms;
using Obbezo.WM.Controls;
using Obbezo.WM.DataTemplates.StockMovement;
using Obbezo.WM.Models.Interfaces;

namespace Obbezo.WM.DataTemplates
{
    /// <summary>
    /// Traceable stock gets the traceable quantity cell, other stock the plain quantity cell; both
    /// reach the list's binding context through ParentBindingContext, taken on the first selection.
    /// </summary>
    public class StockQuantitySelectionDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate TraceableTemplate = new DataTemplate(typeof(TracebleStockQuantityViewCell));
        private readonly DataTemplate NonTraceableTemplate = new DataTemplate(typeof(NonTracebleStockQuantityViewCell));
        bool initialised;

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (!initialised)
            {
                initialised = true;
                TraceableTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
                NonTraceableTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
            }

            return (item as IStockQuantityRecord)?.IsTraceable == true ? TraceableTemplate : NonTraceableTemplate;
        }
    }
}
