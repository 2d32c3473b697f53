/*
 * A BaseViewCell subclass with no code of its own; InitializeComponent builds its compiled XAML
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Controls
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ViewSerialViewCell : BaseViewCell
	{
		public ViewSerialViewCell ()
		{
			InitializeComponent ();
		}
	}
}
