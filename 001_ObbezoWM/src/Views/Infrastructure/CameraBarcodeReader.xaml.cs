/*
 * Hosts a ZXing camera barcode view for CameraBarcodeReaderVM. The constructor turns the torch on,
 * reads one barcode at a time with auto-rotate, and starts a one-second timer that calls
 * AutoFocus. It then hands the reader and the calling page to the view model. Detections go
 * straight to the view model. The timer restarts on appearing and stops on disappearing, before
 * the view model's own teardown, and errors go to the resolved IErrorHandler.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Dispatching;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models.Classes.Messaging;
using Obbezo.WM.ViewModels.Infrastructure;
using ZXing.Net.Maui;
using MessagingCategory = Obbezo.WM.Classses.ToastRequest.ToastType;

namespace Obbezo.WM.Views.Infrastructure
{
    public partial class CameraBarcodeReader : ViewPage<CameraBarcodeReaderVM>
    {
        private IDispatcherTimer _focusTimer;

        public CameraBarcodeReader(Page CurrentPage)
        {
            try
            {
                InitializeComponent();
                // The timer is created on the application dispatcher, so its ticks run on that
                // dispatcher's thread.
                var timer = Microsoft.Maui.Controls.Application.Current.Dispatcher.CreateTimer();
                timer.Interval = new TimeSpan(0, 0, 0, 1);
                timer.Tick += (s, e) =>
                {
                    // A failed focus attempt is ignored, and the next tick tries again.
                    try
                    {
                        BarcodeReader.AutoFocus();
                    }
                    catch { }
                };
                timer.Start();
                _focusTimer = timer;
                BarcodeReader.IsTorchOn = true;
                BarcodeReader.Options =  new ZXing.Net.Maui.BarcodeReaderOptions() {  AutoRotate = true, Multiple =false };
                ViewModel.BarcodeReader = BarcodeReader;
                ViewModel.CurrentPage = CurrentPage;
            }
            catch (Exception exp)
            {
                MauiProgram.Resolve<Models.Interfaces.IErrorHandler>().HandleError(exp);
            }
        }

        void BarcodesDetected(object sender, ZXing.Net.Maui.BarcodeDetectionEventArgs e)
        {
            try
            {
                ViewModel.BarcodesDetected(sender, e);
            }
            catch (Exception exp)
            {
                MauiProgram.Resolve<Models.Interfaces.IErrorHandler>().HandleError(exp);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The timer is null if the constructor threw before storing it, and then this is
            // skipped.
            _focusTimer?.Start();
        }

        protected override void OnDisappearing()
        {
            try
            {
                // Focus ticks stop before the view model tears down.
                _focusTimer?.Stop();
                ViewModel.OnDisappearing();
            }
            catch (Exception exp)
            {
                MauiProgram.Resolve<Models.Interfaces.IErrorHandler>().HandleError(exp);
            }
        }
    }
}
