/*
 * A BaseViewCell subclass whose layout comes entirely from its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Controls
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ViewBatchSerialViewCell : BaseViewCell
	{
		public ViewBatchSerialViewCell ()
		{
			InitializeComponent ();
		}
	}
}
