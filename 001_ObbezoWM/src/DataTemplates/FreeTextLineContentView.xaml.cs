/*
 * Code-behind for a XAML view whose constructor only builds its compiled markup.
 */
namespace Obbezo.WM.DataTemplates;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class FreeTextLineContentView: Controls.BaseContentView
{
    public FreeTextLineContentView()
    {
        // Creates the XAML-declared elements, so named children exist only after this call.
        InitializeComponent();
    }
}
