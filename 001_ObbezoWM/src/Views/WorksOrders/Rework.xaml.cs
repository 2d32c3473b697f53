/*
 * Shows a works-order rework page whose bindings come from a view model made for one operation
 * through the Autofac container.
 */
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.WorksOrders;
using Obbezo.WM.ViewModels.WorksOrders;
using  Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.WorksOrders
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Rework : ContentPage
	{
		public Rework(Models.WorksOrders.Operation operation)
		{
			InitializeComponent();
			// Resolves the factory delegate and calls it with this operation.
			BindingContext = AppContainer.Container.Resolve<OperationsVM.Factory>()(operation);
		}
	}
}
