/*
 * Holds the signer's name and signature for a signature page and allows submitting only when both
 * are non-empty. The page passes its drawing control to PopulateSignature so the current signature
 * is drawn in it. On submit, the values are copied onto the transfer and the optional callback
 * runs.
 */
using Autofac;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.ViewModels.Base;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Infrastructure
{
    /// <summary>
    /// Captures a signer's name and signature for a stock transfer. ObbezoTransfer must be set
    /// before submitting; OnSubmitSignatureAction is optional.
    /// </summary>
    public class SignaturePageVM : WHNavigationViewModel
    {
        string _ReceivedBy;
        string _Signature;

        SignatureControl SignatureControl;

        public Action OnSubmitSignatureAction;
        public StockTransferModel ObbezoTransfer;

        /// <summary>
        /// Changing the name also raises a change for SubmitCommand. That property builds a new
        /// command on each read, so bound controls fetch one whose can-execute check sees the new
        /// CanSubmit.
        /// </summary>
        public string SignedBy { get => _ReceivedBy; set { if (string.Equals(_ReceivedBy, value, StringComparison.Ordinal)) { return; } _ReceivedBy = value; OnPropertyChanged(nameof(InvalidSignedBy)); OnPropertyChanged(nameof(CanSubmit)); OnPropertyChanged(nameof(SubmitCommand)); OnPropertyChanged(); } }
        public bool InvalidSignedBy { get => string.IsNullOrEmpty(SignedBy); }

        public string Signature { get => _Signature; set { if (string.Equals(_Signature, value, StringComparison.Ordinal)) { return; } _Signature = value; OnPropertyChanged(nameof(CanSubmit)); OnPropertyChanged(nameof(SubmitCommand)); OnPropertyChanged(); } }
        public bool CanSubmit { get => !string.IsNullOrEmpty(Signature) && !InvalidSignedBy; }

        public SignaturePageVM(IWABDataService ds
            , IAsyncLocalRepository repo
            , IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
        }

        public void PopulateSignature(SignatureControl co)
        {
            try
            {
                SignatureControl = co;
                SignatureControl.Populate(Signature);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        #region Commands
        /// <summary>
        /// The page is popped before the values are copied and the callback is invoked, so the
        /// callback runs after the page has closed. If ObbezoTransfer is null, the copy throws and
        /// the error handler receives it with the page already gone.
        /// </summary>
        public ICommand SubmitCommand => new RelayCommand(async item =>
        {
            try
            {
                await PopAsync();

                ObbezoTransfer.SignedBy = SignedBy;
                ObbezoTransfer.SignatureJson = Signature;

                OnSubmitSignatureAction?.Invoke();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }

        }, (item) => CanSubmit, this);

        public ICommand CancelCommand => new Command(async () =>
        {
            try
            {
                await PopAsync();
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        });
        #endregion
    }
}
