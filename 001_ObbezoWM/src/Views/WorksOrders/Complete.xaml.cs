/*
 * Page for a works order operation, whose bindings use a view model built from that operation
 * through the app container.
 */
using Autofac;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static Obbezo.WM.Models.AppContainer;
using Obbezo.WM.Models.WorksOrders;

namespace Obbezo.WM.Views.WorksOrders
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Complete : ContentPage
	{
		public Complete(Models.WorksOrders.Operation operation)
		{
			InitializeComponent();

            // The resolved Factory is a delegate, and calling it with the operation yields the
            // page's view model.
            BindingContext = Container.Resolve<Obbezo.WM.ViewModels.WorksOrders.OperationsVM.Factory>()(operation);
		}
	}
}
