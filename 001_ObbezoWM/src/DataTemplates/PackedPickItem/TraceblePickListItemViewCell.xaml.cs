/*
 * Code-behind for a list cell, derived from BaseViewCell, whose views come from compiled XAML.
 */
using Obbezo.WM.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.DataTemplates.PackedPickItem
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TraceablePickListItemViewCell : BaseViewCell
	{
		public TraceablePickListItemViewCell()
		{
			// Builds the XAML-declared views; named elements are null until this runs.
			InitializeComponent();
		}
	}
}
