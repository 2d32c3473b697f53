/*
 * Chooses the cell template for each row of a Xamarin.Forms receive list. Six DataTemplate
 * instances are built once in the constructor and reused for every row. On the first selection,
 * each template gets the list container's binding context through ParentBindingContextProperty so
 * its cells can reach it. Rows are then routed by line type, and stock lines further by
 * traceability and by whether they carry labels.
 */
using System;
using Autofac;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Xamarin.Forms;

namespace Obbezo.WM.DataTemplates.SOPReceiptItem
{
    public class SOPReceiptItemDataTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate SOPTraceableWithLabelTemplate;
        readonly DataTemplate SOPNonTraceableTemplate;
        readonly DataTemplate SOPTraceableTemplate;
        readonly DataTemplate SOPNonTraceableWithLabelTemplate;
        readonly DataTemplate SOPCommentTemplate;
        readonly DataTemplate SOPFreeTextTemplate;
        /// <summary>
        /// Set on the first OnSelectTemplate call, so the container's binding context is copied
        /// into the templates only once, and a later BindingContext change is not passed on.
        /// </summary>
        bool initialised;

        public SOPReceiptItemDataTemplateSelector()
        {
            // The fields are assigned in order, so if one DataTemplate constructor throws, that
            // field and all later ones stay null after the error is reported.
            try
            {
                // Retain instances.
                SOPTraceableWithLabelTemplate = new DataTemplate(typeof(SOPTraceableWithLabelTemplate));
                SOPNonTraceableTemplate = new DataTemplate(typeof(SOPNonTraceableTemplate));
                SOPTraceableTemplate = new DataTemplate(typeof(SOPTraceableTemplate));
                SOPNonTraceableWithLabelTemplate = new DataTemplate(typeof(SOPNonTraceableWithLabelTemplate));
                SOPCommentTemplate = new DataTemplate(typeof(SOPCommentTemplate));
                SOPFreeTextTemplate = new DataTemplate(typeof(SOPFreeTextTemplate));
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            try
            {
                // An item that is not a ReceiveListItem throws here, and the catch below turns
                // that into a null template.
                var typedItem = (ReceiveListItem)item;

                // We need to pass some parameters to the view models, so we do that via the ParentBindingContext:
                if (!initialised)
                {
                    // The flag is set before the SetValue calls, so if one of them fails, the copy
                    // is not retried on the next row.
                    initialised = true;
                    SOPFreeTextTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
                    SOPCommentTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
                    SOPTraceableWithLabelTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
                    SOPTraceableTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
                    SOPNonTraceableTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
                    SOPNonTraceableWithLabelTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
                }

                if (typedItem.Type == ReceiveListItem.LineType.Memo)
                {
                    return SOPCommentTemplate;
                }
                else if (typedItem.Type == ReceiveListItem.LineType.FreeText)
                {
                    return SOPFreeTextTemplate;
                }
                else if (typedItem.Type == ReceiveListItem.LineType.StockItem)
                {
                    // Deal with the gnarly logic determining the particular template first.
                    if (typedItem.StockItem.IsTraceable && typedItem.StockItem.RecordNosOnGoodsReceived) 
                    {
                        // Any label at all, even a count of 1, selects the with-label variant.
                        if (typedItem.Labels.Count > 0)
                        {
                            return SOPTraceableWithLabelTemplate;
                        }
                        else
                        {
                            return SOPTraceableTemplate;
                        }
                    }
                    else
                    {
                        if (typedItem.Labels.Count > 0)
                        {
                            return SOPNonTraceableWithLabelTemplate;
                        }
                        else
                        {
                            return SOPNonTraceableTemplate;
                        }
                    }
                }
                else
                {
                    // Any line type other than Memo, FreeText or StockItem ends here, and the
                    // catch below reports it instead of letting it escape to the list.
                    throw new Exception("Receipt item/line type '" + typedItem.Type.ToString() + "' is not recognised in Obbezo.WM.DataTemplates.SOPReceiptItem.ReceiptItemDataTemplateSelector.OnSelectTemplate()");
                }
            }
            catch (Exception ex)
            {
                // The error goes to the handler with an empty message, and null is returned in
                // place of a template.
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
                return null;
            }
        }
    }
}
