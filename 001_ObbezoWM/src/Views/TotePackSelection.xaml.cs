/*
 * Page that works with a view model, loading its data as soon as the page is built and passing
 * each scanned barcode on to it. Every failure in building, loading or scanning goes to the error
 * handler resolved from the container, so none escapes the page.
 */
using System;
using Xamarin.Forms;
using Autofac;
using System.Threading.Tasks;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.ViewModels.SOP;
using Obbezo.WM.Controls;
using System.ComponentModel;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.SOP;
using Obbezo.WM.Models.Classes;
using ZXing;
using Obbezo.WM.Models.Classes.Enums;
using Xamarin.Essentials;

namespace Obbezo.WM.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TotePackSelection : ViewPage<TotePackSelectionVM>, IHasColor, IScanHandler
    {
		public Color Color => Color.Blue;

        public TotePackSelection() : base()
        {
            try
            {
                InitializeComponent();
                // LoadData is async void and is not awaited, so the constructor returns before
                // loading ends, and failures after its first await are caught inside LoadData
                // rather than here.
                LoadData();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        private async void LoadData()
        {
            try
            {
                await ViewModel.LoadData(true);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Because the catch reports the error instead of rethrowing it, the caller's task
                // still completes normally when scan handling fails.
                await ViewModel.HandleScan(barcode);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }
    }
}
