/*
 * Returns one of eight shared row templates for each receipt line. The choice is made first by
 * line type and then, for free-text and standard lines, by whether the line carries labels. The
 * first call stamps the container's binding context on every template. Any exception, from a wrong
 * item type or an unrecognised line type, goes to the error handler resolved from the app
 * container, and the selector then returns null.
 */
using System;
using Autofac;
using Obbezo.WM.Controls;
using Obbezo.WM.DataTemplates.ReceiptItem;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Xamarin.Forms;

namespace Obbezo.WM.DataTemplates
{
    /// <summary>
    /// Chooses the row layout of each receipt line by line type and, for stock lines, by whether
    /// numbers are recorded on receipt and whether labels are attached, like
    /// SOPReceiptItemDataTemplateSelector.
    /// </summary>
    public class ReceiptItemDataTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate traceableWithLabelTemplate = new DataTemplate(typeof(TraceableWithLabelTemplate));
        readonly DataTemplate traceableTemplate = new DataTemplate(typeof(TraceableTemplate));
        readonly DataTemplate nonTraceableWithLabelTemplate = new DataTemplate(typeof(NonTraceableWithLabelTemplate));
        readonly DataTemplate nonTraceableTemplate = new DataTemplate(typeof(NonTraceableTemplate));
        readonly DataTemplate freeTextWithLabelTemplate = new DataTemplate(typeof(FreeTextWithLabelTemplate));
        readonly DataTemplate freeTextTemplate = new DataTemplate(typeof(FreeTextTemplate));
        readonly DataTemplate commentTemplate = new DataTemplate(typeof(CommentTemplate));
        readonly DataTemplate additionalChargeTemplate = new DataTemplate(typeof(AdditionalChargeTemplate));
        bool initialised;

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            try
            {
                // A direct cast: an item of another type throws InvalidCastException, which the
                // catch below handles. A null item passes the cast and fails at the Labels read
                // instead.
                var typedItem = (ReceiveListItem)item;

                // The cells reach the page's view model through ParentBindingContext.
                if (!initialised)
                {
                    initialised = true;
                    // This runs once per selector instance, so each template keeps the binding
                    // context of the first container it saw.
                    foreach (var t in new[] { traceableWithLabelTemplate, traceableTemplate, nonTraceableWithLabelTemplate, nonTraceableTemplate, freeTextWithLabelTemplate, freeTextTemplate, commentTemplate, additionalChargeTemplate })
                        t.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
                }

                // Null Labels compare as false, so a line with no label list is treated like one
                // with zero labels.
                bool hasLabels = typedItem.Labels?.Count > 0;
                switch (typedItem.Type)
                {
                    case ReceiveListItem.LineType.Comment:
                        return commentTemplate;
                    case ReceiveListItem.LineType.FreeText:
                        return hasLabels ? freeTextWithLabelTemplate : freeTextTemplate;
                    case ReceiveListItem.LineType.AdditionalCharge:
                        return additionalChargeTemplate;
                    case ReceiveListItem.LineType.Standard:
                        // Both flags must be true: a traceable item that does not record numbers
                        // on goods received gets the non-traceable layout.
                        if (typedItem.StockItem.IsTraceable && typedItem.StockItem.RecordNosOnGoodsReceived)
                            return hasLabels ? traceableWithLabelTemplate : traceableTemplate;
                        return hasLabels ? nonTraceableWithLabelTemplate : nonTraceableTemplate;
                    default:
                        // This is thrown inside the try, so it reaches the error handler below
                        // rather than the caller.
                        throw new Exception("Receipt item/line type '" + typedItem.Type.ToString() + "' is not recognised in Obbezo.WM.DataTemplates.ReceiptItemDataTemplateSelector.OnSelectTemplate()");
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
                return null;
            }
        }
    }
}
