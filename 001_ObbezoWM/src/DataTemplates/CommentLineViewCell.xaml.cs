/*
 * Supplies the code-behind for a list cell whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CommentLineViewCell : Controls.BaseViewCell
	{
		public CommentLineViewCell ()
		{
			// Builds the XAML-declared views, so they stay null until this runs.
			InitializeComponent ();
		}
	}
}
