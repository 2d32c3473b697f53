/*
 * Picks a list cell template for each pick list item: lines with a stock item get the standard
 * cell, lines with a positive requested quantity but no stock item get the free-text cell, and all
 * others get the comment cell.
 */
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Stock;
using Xamarin.Forms;

namespace Obbezo.WM.DataTemplates.PickedOnWave
{
    public class PickedOnWaveDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Set on the first selection, so the container's binding context is copied to the
        /// templates only once; later changes to that context are not passed on.
        /// </summary>
        private bool initialised;

        private readonly DataTemplate standardItemLineTemplate;
        private readonly DataTemplate freeTextLineTemplate;
        private readonly DataTemplate commentLineTemplate;

        public PickedOnWaveDataTemplateSelector()
        {
            standardItemLineTemplate = new DataTemplate(typeof(StandardItemLineViewCell));
            freeTextLineTemplate = new DataTemplate(typeof(FreeTextLineViewCell));
            commentLineTemplate = new DataTemplate(typeof(CommentLineViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (!initialised)
            {
                initialised = true;
                standardItemLineTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
                freeTextLineTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
                commentLineTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
            }

            // The direct cast throws if the list holds anything other than a PickListItem.
            Models.Stock.PickListItem pickListItem = (Models.Stock.PickListItem)item;

            if (pickListItem.StockItem != null)
                return standardItemLineTemplate;

            // Zero or negative quantities fall through to the comment template.
            if (pickListItem.QuantityRequested > 0)
                return freeTextLineTemplate;

            return commentLineTemplate;
        }
    }
}
