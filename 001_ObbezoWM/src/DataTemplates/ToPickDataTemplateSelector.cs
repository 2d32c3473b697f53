/*
 * Chooses a Xamarin.Forms cell template for each pick list row. Rows with a stock item get the
 * standard item cell, rows without one but with a positive requested quantity get the free text
 * cell, and all others get the comment cell. On the first selection, the container's binding
 * context is copied onto all three templates as the parent binding context.
 */
using Obbezo.WM.Controls;
using Xamarin.Forms;
using PickListItem = Obbezo.WM.Models.Stock.PickListItem;
using StockQuantityRecord = Obbezo.WM.Models.Stock.StockQuantityRecord;


namespace Obbezo.WM.DataTemplates
{
    public class ToPickDataTemplateSelector : DataTemplateSelector
    {

        #region PRIVATE FIELDS

        /// <summary>
        /// Set on the first selection only, so the parent binding context is never refreshed
        /// afterwards, even if the container's context changes.
        /// </summary>
        bool initialised;
        readonly DataTemplate standardItemLineTemplate;
        readonly DataTemplate freeTextLineTemplate;
        readonly DataTemplate commentLineTemplate;

        #endregion


        #region CTORS

        public ToPickDataTemplateSelector()
        {
            standardItemLineTemplate = new DataTemplate(typeof(StandardItemLineViewCell));
            freeTextLineTemplate = new DataTemplate(typeof(FreeTextLineViewCell));
            commentLineTemplate = new DataTemplate(typeof(CommentLineViewCell));
        }

        #endregion


        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (!initialised)
            {
                initialised = true;
                standardItemLineTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
                freeTextLineTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
                commentLineTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
            }

            // The cast throws InvalidCastException for any item that is not a PickListItem.
            Models.Stock.PickListItem pickLineItem = (Models.Stock.PickListItem)item;

            if (pickLineItem.StockItem != null)
                return standardItemLineTemplate;

            // A row with no stock item and a quantity of 0 or less falls through to the comment
            // template.
            if (pickLineItem.QuantityRequested > 0M)
                return freeTextLineTemplate;

            return commentLineTemplate;
        }
    }
}
