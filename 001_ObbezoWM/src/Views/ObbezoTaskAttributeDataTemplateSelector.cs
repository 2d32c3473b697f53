using Obbezo.WM.Models.TCM;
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
        /// Returns null for anything that is not an ObbezoTCMAttribute or an SOPAnalysisCode (SOPFilter). Attributes with
        /// IsAttributeList set get ListDataTemplate, and all others get StringDataTemplate.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) =>
                item is ObbezoTCMAttribute attribute
                ? attribute.IsAttributeList ? ListDataTemplate : StringDataTemplate
                : item is Models.SOP.SOPAnalysisCode sopAnalysisCode
                ? sopAnalysisCode.IsAnalysisList ? ListDataTemplate : StringDataTemplate
                : null;
    }
}
