using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.WorksOrders;
using static Obbezo.WM.ViewModels.WorksOrders.OperationsVM;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.WorksOrders
{
    /// <summary>
    /// View for scrapping an operation
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Scrap : ContentPage
    {
        /// <summary>
        /// Construct scrap page
        /// </summary>
        /// <param name="operation">Operation to scrap</param>
        public Scrap(Models.WorksOrders.Operation operation)
        {
            InitializeComponent();
            // The reason entry binds to Op.Name, so the factory's result must expose Op; Resolve
            // throws if Factory is not registered.
            BindingContext =
                AppContainer.Container.Resolve<Factory>().Invoke(operation);
        }
    }
}
