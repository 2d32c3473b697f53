/*
 * Chooses one of six view-cell templates for each packed pick item, based on three tests: whether
 * the item is traceable, whether it has a StockItem, and whether it has any labels. On the first
 * selection, each template's ParentBindingContextProperty is set to the container's binding
 * context. After that, only the per-item branching runs.
 */
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Interfaces;
using Xamarin.Forms;

namespace Obbezo.WM.DataTemplates.PackedPickItem
{
    class PackedSerialsDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Set on the first OnSelectTemplate call so the parent binding context is copied into the
        /// templates only once; the value from that first container is kept for all later items.
        /// </summary>
        private bool initialised = false;

        private readonly DataTemplate nonTraceableTemplate;
        private readonly DataTemplate traceableTemplate;

        private readonly DataTemplate nonTraceableWithLabelTemplate;
        private readonly DataTemplate traceableWithLabelTemplate;
        private readonly DataTemplate freeTextLineTemplate;
        private readonly DataTemplate freeTextLineWithLabelTemplate;

        /// <summary>
        /// Each template is built once here, so every call returns one of the same six instances
        /// rather than a new template.
        /// </summary>
        public PackedSerialsDataTemplateSelector()
        {
            nonTraceableTemplate = new DataTemplate(typeof(NonTraceablePickListItemViewCell));
            traceableTemplate = new DataTemplate(typeof(TraceablePickListItemViewCell));
            nonTraceableWithLabelTemplate = new DataTemplate(typeof(NonTraceableWithLabelPickListItemViewCell));
            traceableWithLabelTemplate = new DataTemplate(typeof(TraceableWithLabelPickListItemViewCell));
            freeTextLineTemplate = new DataTemplate(typeof(FreeTextPickListItemViewCell));
            freeTextLineWithLabelTemplate = new DataTemplate(typeof(FreeTextPickListItemWithLabelViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (!initialised)
            {
                initialised = true;

                nonTraceableTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
                traceableTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);

                nonTraceableWithLabelTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
                traceableWithLabelTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);

                freeTextLineTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
                freeTextLineWithLabelTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
            }

            // The item must implement ILabelPrintableStockSelection and have a non-null Labels
            // collection; any other item leaves vm null and the next line throws.
            var vm = item as ILabelPrintableStockSelection;

            // Traceability is tested first, so a traceable item with no StockItem still gets a
            // traceable template; only non-traceable items reach the StockItem check.
            if (vm.IsTraceable)
            {
                if (vm.Labels.Count > 0)
                {
                    return traceableWithLabelTemplate;
                }
                else
                {
                    return traceableTemplate;
                }
            }
            else if(vm.StockItem == null)
            {
                // A non-traceable item with no StockItem is shown as a free-text line.
                if (vm.Labels.Count > 0)
                {
                    return freeTextLineWithLabelTemplate;
                }
                else
                {
                    return freeTextLineTemplate;
                }
            }
            else
            {
                // A non-traceable item with a StockItem; as in the other branches, a Labels count
                // above zero picks the WithLabel variant.
                if (vm.Labels.Count > 0)
                {
                    return nonTraceableWithLabelTemplate;
                }
                else
                {
                    return nonTraceableTemplate;
                }
            }
        }
    }
}
