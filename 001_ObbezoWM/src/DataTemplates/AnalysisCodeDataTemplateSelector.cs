using Xamarin.Forms;
using Obbezo.WM.Controls;
using Obbezo.WM.DataTemplates.AnalysisCodes;

namespace Obbezo.WM.DataTemplates
{
    /// <summary>
    /// Every analysis code gets the analysis code cell, which reaches the list's binding context
    /// through ParentBindingContext, taken on the first selection.
    /// </summary>
    public class AnalysisCodeDataTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate AnalysisCodeTemplate = new DataTemplate(typeof(AnalysisCodeViewCell));
        bool initialised;

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (!initialised)
            {
                initialised = true;
                AnalysisCodeTemplate.SetValue(BaseViewCell.ParentBindingContextProperty, container.BindingContext);
            }

            return AnalysisCodeTemplate;
        }
    }
}
