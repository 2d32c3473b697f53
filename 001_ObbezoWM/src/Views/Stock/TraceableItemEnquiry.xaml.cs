/*
 * Shows a tabbed enquiry page for traceable stock items. The info tab is bound to the first item
 * in the list and the locations tab to the whole list. Both view models come from factories in the
 * Autofac container and are loaded in turn each time the page appears. Scans go to whichever tab
 * is current, and exceptions at every step are passed to the container's error handler instead of
 * being rethrown.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Stock;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TraceableItemEnquiry : TabbedPage, IScanHandler
    {
        TraceableItemInfoVM InfoViewModel;
        TraceableItemLocationsVM LocationsViewModel;

        public TraceableItemEnquiry( List<TraceableItem> TraceableItems )
        {
            try
            {
                InitializeComponent();
                // An empty list makes this index throw, which the catch below reports, leaving
                // both view models unset.
                InfoViewModel = AppContainer.Container.Resolve<TraceableItemInfoVM.Factory>()( TraceableItems[ 0 ] );
                BindingContext = InfoViewModel;
                Info.BindingContext = InfoViewModel;
                Locations.BindingContext = LocationsViewModel = AppContainer.Container.Resolve<TraceableItemLocationsVM.Factory>()( TraceableItems );
            }
            catch ( System.Exception ex )
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError( ex );
            }
        }

        public async Task HandleScan( Barcode barcode )
        {
            try
            {
                // Scans reach the locations view model only while the Locations tab is selected;
                // any other tab sends them to the info view model.
                if ( CurrentPage == Locations )
                    await LocationsViewModel.HandleScan( barcode );
                else
                    await InfoViewModel.HandleScan( barcode );
            }
            catch ( System.Exception ex )
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError( ex );
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                // LoadData is async void and not awaited, so OnAppearing continues before loading
                // finishes, and LoadData handles its own errors.
                LoadData();

                base.OnAppearing();
            }
            catch ( System.Exception ex )
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError( ex );
            }
        }

        private async void LoadData()
        {
            try
            {
                // Info loads fully before locations starts.
                await InfoViewModel.LoadData( true );
                await LocationsViewModel.LoadData( true );
            }
            catch ( System.Exception ex )
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError( ex );
            }
        }

        private void LocationViewCell_BindingContextChanged( object sender, System.EventArgs e )
        {
            try
            {
                // Removing the change bin command if it does not apply
                if ( ( sender as ViewCell ).ContextActions.Count() > 2 )
                {
                    // Index 1 is removed before index 0 so that removing the first action does not
                    // shift the second. For example, [View, Change, Other] becomes [View, Other]
                    // and then [Other].
                    if ( !LocationsViewModel.IsAllowChangeBin )
                        ( sender as ViewCell ).ContextActions.RemoveAt( 1 );

                    // Removing the "View Batch/Serials" command if the item is not trackable
                    if ( InfoViewModel.StockItem.TraceableType == TraceableType.NotTaraceable )
                        ( sender as ViewCell ).ContextActions.RemoveAt( 0 );
                }
            }
            catch ( System.Exception ex )
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError( ex );
            }
        }
    }
}
