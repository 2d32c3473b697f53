/*
 * Shows a tabbed write-off page whose view model comes from the Autofac container through a
 * factory delegate, binds it, and passes barcode scans on to it; failures while building or
 * scanning go to the container's error handler instead of propagating.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Objects.WriteOff.Requests;
using Obbezo.WM.ViewModels.Issue;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.WriteOff
{
    [XamlCompilation( XamlCompilationOptions.Compile )]
    public partial class ImmediateWriteOff : TabbedPage, IScanHandler
    {
        private ImmediateWriteOffVM ViewModel;

        /// <summary>
        /// Chains with a null write-off, so the factory receives null.
        /// </summary>
        public ImmediateWriteOff() : this(null)
        {
        }

        public ImmediateWriteOff( Models.Objects.WriteOff.Requests.WriteOff oWriteOff )
        {
            try
            {
                InitializeComponent();

                ViewModel = AppContainer.Container.Resolve<ImmediateWriteOffVM.Factory>()( oWriteOff );

                BindingContext = ViewModel;
            }
            catch ( Exception ex )
            {
                // On failure here, ViewModel can stay null and BindingContext unset.
                AppContainer.Container.Resolve<Models.Interfaces.IErrorHandler>().HandleError( ex );
            }
        }

        public async Task HandleScan( Barcode barcode )
        {
            try
            {
                // If construction failed, ViewModel is null; the resulting NullReferenceException
                // is caught below.
                await ViewModel.HandleScan( barcode );
            }
            catch ( Exception ex )
            {
                AppContainer.Container.Resolve<Models.Interfaces.IErrorHandler>().HandleError( ex );
            }
        }
    }
}
