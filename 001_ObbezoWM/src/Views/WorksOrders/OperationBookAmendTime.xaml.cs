/*
 * A Xamarin.Forms page that loads its XAML layout, then binds it to a view model built for the
 * given works-order operation.
 */
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.WorksOrders;
using Obbezo.WM.ViewModels;
using Obbezo.WM.ViewModels.WorksOrders;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.WorksOrders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OperationBookAmendTime : ContentPage
    {
        public OperationBookAmendTime(Models.WorksOrders.Operation operation)
        {
            InitializeComponent();
            // Resolves the OperationsVM factory delegate from the Autofac container and calls it
            // with the operation.
            BindingContext = AppContainer.Container.Resolve<OperationsVM.Factory>()(operation);
        }
    }
}
