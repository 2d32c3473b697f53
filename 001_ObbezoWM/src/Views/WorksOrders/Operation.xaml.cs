/*
 * Master-detail page for one works order operation. The master menu's selection chooses which
 * detail page is built, and each one is given the same operation. Binding listeners are notified
 * only when the operation instance actually changes.
 */
namespace Obbezo.WM.Views.WorksOrders
{
	using Obbezo.WM.Models.WorksOrders;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Operation : MasterDetailPage
	{
		private Models.WorksOrders.Operation op;

		public Models.WorksOrders.Operation Op
        {
			get { return op; }
			set
			{
				// Assigning an equal operation again returns early and raises no change
				// notification.
				if (object.Equals(op, value))
					return;
				op = value;
				OnPropertyChanged("Op");
			}    
        }

		public Operation(Models.WorksOrders.Operation operation)
		{
			InitializeComponent();
			MasterPage.ListView.ItemSelected += ListView_ItemSelected;

			Op = operation;

			// An operation with WONumber "W1" and ID 3 gets the title "W1 - 3".
			Title = Op.WONumber + " - " + Op.ID;
			Detail = new NavigationPage(new OperationDetail(Op));
		}

		void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var item = e.SelectedItem as OperationMenuItem;
			if (item == null)
				return;

			// If the target type matches none of these, the current detail page stays but still
			// takes the item's title below.
			if (item.TargetType == typeof(OperationDetail))
			{
				Detail = new NavigationPage(new OperationDetail(Op));
			}
			else if (item.TargetType == typeof(OperationBookAmendTime))
			{
				Detail = new NavigationPage(new OperationBookAmendTime(Op));
			}
			else if (item.TargetType == typeof(Complete))
			{
				Detail = new NavigationPage(new Complete(Op));
			}
			else if (item.TargetType == typeof(Rework))
			{
				Detail = new NavigationPage(new Rework(Op));
			}
			else if (item.TargetType == typeof(Scrap))
			{
				Detail = new NavigationPage(new Scrap(Op));
			}

			Detail.Title = item.Title;

			// This closes the menu so the newly chosen detail page is visible.
			IsPresented = false;

			// Clearing the selection lets the same menu item be picked again. Without it,
			// ItemSelected would not fire for that item a second time.
			MasterPage.ListView.SelectedItem = null;
		}
	}
}
