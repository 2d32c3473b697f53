/*
 * Picks a cell template for each item in a list of traceable items: batch items get the batch cell
 * and all others the serial-select cell. On the first call it also copies the container's binding
 * context onto both templates as their parent context.
 */
using Xamarin.Forms;
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.DataTemplates
{
    public class SerialListDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate BatchSerialViewCell;
        private readonly DataTemplate SerialViewCell;
        bool initialised;

        public SerialListDataTemplateSelector()
        {
            BatchSerialViewCell = new DataTemplate(typeof(BatchSerialViewCell));
            SerialViewCell = new DataTemplate(typeof(SerialSelectViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Runs only once, so both templates keep the binding context of the container from the
            // first call.
            if (!initialised)
            {
                initialised = true;

                BatchSerialViewCell.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
                SerialViewCell.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
            }

            var entry = item as TraceableItem;

            // A null item or any object that is not a TraceableItem gets no template.
            if (entry == null)
                return null;

            return entry.TraceableTypeEnum != TraceableType.Batch
                    ? SerialViewCell
                    : BatchSerialViewCell;
        }
    }
}
