/*
 * Code-behind for a list cell whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.PickedOnWave
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class StandardItemLineViewCell : Controls.BaseViewCell
  {
    public StandardItemLineViewCell()
    {
      // Builds the XAML-declared layout; named elements are null until this runs.
      InitializeComponent();
    }
  }
}
