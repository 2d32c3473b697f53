/*
 * Shows a single works-order operation on a Xamarin.Forms page, binding it to a view model built
 * from that operation.
 */
using Autofac;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.WorksOrders;
using static Obbezo.WM.ViewModels.WorksOrders.OperationsVM;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.WorksOrders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OperationDetail : ContentPage
    {
        public OperationDetail(Models.WorksOrders.Operation operation)
        {
            InitializeComponent();
            // Resolve returns a Factory delegate from the Autofac container, which is then invoked
            // with the operation to create the page's binding context.
            this.BindingContext = AppContainer.Container
                    .Resolve<Factory>()(operation);
        }

        private void StartActivity(object sender, System.EventArgs e)
        {
            
        }
    }
}
