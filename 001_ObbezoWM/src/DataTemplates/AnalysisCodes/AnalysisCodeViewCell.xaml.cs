/*
 * Code-behind for a BaseViewCell whose layout is defined in XAML and compiled at build time. The
 * constructor only loads that markup.
 */
using Obbezo.WM.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.AnalysisCodes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalysisCodeViewCell : BaseViewCell
    {
        public AnalysisCodeViewCell()
        {
            InitializeComponent();
        }
    }
}
