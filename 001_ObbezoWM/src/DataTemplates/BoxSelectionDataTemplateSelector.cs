using Obbezo.WM.Controls;
using Obbezo.WM.DataTemplates.BoxSelection;
using Xamarin.Forms;

namespace Obbezo.WM.DataTemplates
{
    /// <summary>
    /// Shows every box with the BoxViewCell, whose actions bind through the list's binding context.
    /// </summary>
    public class BoxSelectionDataTemplateSelector : DataTemplateSelector
    {
        bool initialised;
        readonly DataTemplate boxTemplate = new DataTemplate(typeof(BoxViewCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // As in the other selectors, the container's binding context is copied once.
            if (!initialised)
            {
                initialised = true;
                boxTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
            }
            return boxTemplate;
        }
    }
}
