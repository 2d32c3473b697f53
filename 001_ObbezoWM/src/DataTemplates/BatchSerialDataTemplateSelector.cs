using System;
using Xamarin.Forms;
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.DataTemplates
{
    /// <summary>
    /// Batches get the batch cell, other traceables the serial cell; both cells reach the list's
    /// binding context through ParentBindingContext, taken on the first selection.
    /// </summary>
    public abstract class BatchSerialDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate BatchTemplate;
        private readonly DataTemplate SerialTemplate;
        bool initialised;

        protected BatchSerialDataTemplateSelector(Type batchCell, Type serialCell)
        {
            BatchTemplate = new DataTemplate(batchCell);
            SerialTemplate = new DataTemplate(serialCell);
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (!initialised)
            {
                initialised = true;
                BatchTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
                SerialTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
            }

            return (item as TraceableItem)?.TraceableTypeEnum == TraceableType.Batch ? BatchTemplate : SerialTemplate;
        }
    }
}
