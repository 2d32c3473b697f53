/*
 * Code-behind for a view cell whose layout comes from compiled XAML.
 */
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Controls
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class AvailableSerialSelectViewCell : BaseViewCell
  {
    public AvailableSerialSelectViewCell ()
    {
      // Builds the XAML-declared children; named elements stay null until this runs.
      InitializeComponent ();
    }
  }
}
