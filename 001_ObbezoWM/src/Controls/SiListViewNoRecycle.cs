/*
 * A list view using RetainElement caching, which creates a cell for each item instead of recycling
 * cells.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class SiListViewNoRecycle : SiListView
	{
		public SiListViewNoRecycle() : base(ListViewCachingStrategy.RetainElement)
		{
		}
	}
}
