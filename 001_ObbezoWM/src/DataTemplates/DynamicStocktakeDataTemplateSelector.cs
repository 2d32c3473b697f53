using Xamarin.Forms;
using Obbezo.WM.Controls;
using Obbezo.WM.DataTemplates.StockQuantitySelectionWithCheck;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.DataTemplates
{
    /// <summary>
    /// Dynamic stocktake lines: traceables counted directly get the direct cell, other traceables
    /// the traceable cell, the rest the plain cell; all reach the list's binding context through
    /// ParentBindingContext, taken on the first selection.
    /// </summary>
    public class DynamicStocktakeDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate DirectTraceableTemplate = new DataTemplate(typeof(DirectTracebleDynamicStocktakeViewCell));
        private readonly DataTemplate TraceableTemplate = new DataTemplate(typeof(TracebleDynamicStocktakeViewCell));
        private readonly DataTemplate NonTraceableTemplate = new DataTemplate(typeof(NonTracebleDynamicStocktakeViewCell));
        bool initialised;

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (!initialised)
            {
                initialised = true;
                DirectTraceableTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
                TraceableTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
                NonTraceableTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
            }

            var record = item as StockQuantityRecord;
            if (record?.IsTraceable != true)
                return NonTraceableTemplate;

            return record.GoodsType == StockQuantityRecord.GoodsTypes.StocktakeExistingStockDirectTraceable ? DirectTraceableTemplate : TraceableTemplate;
        }
    }
}
