using Obbezo.WM.Models.SOP;
using Xamarin.Forms;

namespace Obbezo.WM.Views
{
    public class ObbezoTaskAttributeDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Both templates must be set before items bind, or the matching cells get a null template.
        /// </summary>
        public DataTemplate StringDataTemplate { get; set; }
        public DataTemplate ListDataTemplate { get; set; }
        /// <summary>
        /// Returns null for anything that is not an SOPAnalysisCode. Codes with IsAnalysisList set
        /// get ListDataTemplate, and all others get StringDataTemplate.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) =>
                item is SOPAnalysisCode sopAnalysisCode
                ? sopAnalysisCode.IsAnalysisList ? ListDataTemplate : StringDataTemplate
                : null;
    }
}
