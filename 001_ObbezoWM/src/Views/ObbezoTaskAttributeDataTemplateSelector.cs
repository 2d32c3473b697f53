using Obbezo.WM.Models.TCM;
using Xamarin.Forms;

namespace Obbezo.WM.Views
{
    public class ObbezoTaskAttributeDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The templates must be set before items bind, or the matching cells get a null template.
        /// </summary>
        public DataTemplate StringDataTemplate { get; set; }
        public DataTemplate ListDataTemplate { get; set; }
        public DataTemplate BoolDataTemplate { get; set; }
        public DataTemplate DecimalDataTemplate { get; set; }
        /// <summary>
        /// Returns null for anything that is not an ObbezoTCMAttribute or an SOPAnalysisCode (SOPFilter). Attributes with
        /// IsAttributeList set get ListDataTemplate; others by their AttributeDataType, as ObbezoTCMAttribute reads it
        /// (System.Boolean: BoolDataTemplate, System.Decimal: DecimalDataTemplate), and all others StringDataTemplate.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) =>
                item is ObbezoTCMAttribute attribute
                ? attribute.IsAttributeList ? ListDataTemplate
                : string.Equals(attribute.AttributeDataType, typeof(bool).FullName, System.StringComparison.OrdinalIgnoreCase) ? BoolDataTemplate
                : string.Equals(attribute.AttributeDataType, typeof(decimal).FullName, System.StringComparison.OrdinalIgnoreCase) ? DecimalDataTemplate
                : StringDataTemplate
                : item is Models.SOP.SOPAnalysisCode sopAnalysisCode
                ? sopAnalysisCode.IsAnalysisList ? ListDataTemplate : StringDataTemplate
                : null;
    }
}
