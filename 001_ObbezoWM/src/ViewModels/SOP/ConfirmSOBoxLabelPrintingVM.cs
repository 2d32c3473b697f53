/*
 * Asks the user whether to print sales-order box labels, then prints through either a
 * caller-supplied hook or the data service. Confirm checks the local repository for at least one
 * SOInfoLabel definition, shows an alert if none exists, and otherwise posts a yes/no question
 * through MessagingService. Both answers lead to PrintLabels; a No first sets
 * SuppressSendToPrinter on LabelRequest. PrintLabels runs BeforePrint, then OnPrintCommand or
 * DataService.PrintSOBoxLabels, then raises OnCompletion and closes the page. LabelRequest must
 * therefore be set before Confirm runs.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Windows.Input;
using Autofac;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Xamarin.Forms;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Classes;
using System.Linq.Expressions;
using FormsToolkit;
using Obbezo.WM.Classses;

namespace Obbezo.WM.ViewModels.SOP
{
    public class ConfirmSOBoxLabelPrintingVM : WHNavigationViewModel
    {
        #region Constructor

        public ConfirmSOBoxLabelPrintingVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler) { }

        #endregion
        #region Properties
        /// <summary>
        /// One request object shared by every step: the No answer, BeforePrint and the print call
        /// all read or change it.
        /// </summary>
        private PrintLabelRequest _labelRequest = null;
        public PrintLabelRequest LabelRequest
        {
            get => _labelRequest;
            set
            {
                if (Equals(_labelRequest, value)) { return; }
                _labelRequest = value;
                OnPropertyChanged(nameof(LabelRequest));
            }
        }

        private bool _isAutoGenerate = false;
        public bool IsAutoGenerate
        {
            get => _isAutoGenerate;
            set
            {
                if (_isAutoGenerate == value) { return; }
                _isAutoGenerate = value;
                OnPropertyChanged(nameof(IsAutoGenerate));
            }
        }

        private bool _isShowOrderDetails = false;
        public bool IsShowOrderDetails
        {
            get => _isShowOrderDetails;
            set
            {
                if (_isShowOrderDetails == value) { return; }
                _isShowOrderDetails = value;
                OnPropertyChanged(nameof(IsShowOrderDetails));
            }
        }

        /// <summary>
        /// When set, replaces the default DataService.PrintSOBoxLabels call entirely.
        /// </summary>
        public Func<PrintLabelRequest, Task> OnPrintCommand = null;
        /// <summary>
        /// Raised only after printing completes without error, just before the page closes.
        /// </summary>
        public event EventHandler OnCompletion;
        private Func<PrintLabelRequest, Task> _beforePrint = null;
        /// <summary>
        /// Awaited before the loading indicator starts and before printing, so it can adjust
        /// LabelRequest first.
        /// </summary>
        public Func<PrintLabelRequest, Task> BeforePrint
        {
            get => _beforePrint;
            set
            {
                if (Equals(_beforePrint, value)) { return; }
                _beforePrint = value;
                OnPropertyChanged(nameof(BeforePrint));
            }
        }




        #endregion
        public ICommand ConfirmCommand
        {
            get
            {
                return new Command(Confirm);
            }
        }

        /// <summary>
        /// async void because it is a command handler; exceptions cannot reach a caller, so each
        /// one is handled in this method.
        /// </summary>
        private async void Confirm()
        {
            try
            {
                // Blocks on Result for the local query. A count of zero means no SOInfoLabel
                // definition exists, and the user gets the alert instead of the question.
                var definition = LocalRepo.QueryList<LabelDefinition>(c => c.Context == LabelContext.SOInfoLabel).Result;
                if (definition.Count > 0)
                {
                    await LoadAction(() => {
                        var message = System.Environment.NewLine + "Do you wish to print these package labels?";
                        // The question is answered asynchronously, so the surrounding LoadAction
                        // finishes as soon as the message is posted. The print shows its own
                        // loading message inside PrintLabels.
                        MessagingService.Current.SendMessage("DisplayQuestion", new MessagingServiceQuestion()
                        {
                            Title = "Confirm Label Print",
                            Question = message,
                            Positive = "Yes",
                            Negative = "No",
                            OnCompleted = async (print) => {
                                try
                                {
                                    // Declining still goes through PrintLabels, so the hooks and
                                    // completion still run; only sending to the printer is
                                    // suppressed on the request.
                                    if (!print)
                                    {
                                        LabelRequest.SuppressSendToPrinter = true;
                                    }
                                    await PrintLabels();
                                }
                                catch (Exception ex)
                                {
                                    // A reply-timeout error is replaced by a
                                    // DontLogWithAppCenterException with a friendlier message. The
                                    // type check stops an exception that already has that type
                                    // from being wrapped again.
                                    if (ex.Message.Contains("The request channel timed out while waiting for a reply") && ex.GetType() != typeof(DontLogWithAppCenterException))
                                    {
                                        DontLogWithAppCenterException dontLogWithAppCenterException = new DontLogWithAppCenterException("SO Box Label is taking a long time to print. If the labels fail to print, please try again after a couple minutes.");
                                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(dontLogWithAppCenterException);
                                    }
                                    else
                                    {
                                        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                                    }
                                }
                            }
                        });
                        return Task.Delay(0);
                    }, "Printing Labels");
                }
                else
                {
                    RequestAlert("Label Definitions Error", "SO Info Label definitions are not setup/enabled, see System Settings.", "OK", WMSoundPlayer.Sounds.Error);
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        private async Task PrintLabels()
        {
            try
            {
                if (BeforePrint != null)
                {
                    await BeforePrint(LabelRequest);
                }
                await LoadAction(async () => {
                    if (OnPrintCommand != null)
                    {
                        await OnPrintCommand(LabelRequest);
                    }
                    else
                    {
                        // Default print path, sent for the current user's warehouse.
                        await DataService.PrintSOBoxLabels(LabelRequest, Models.Context.AppContext.Instance.CurrentUserLogin.WarehouseID);
                    }
                    // If an earlier step throws, OnCompletion is not raised and the page stays
                    // open; the exception reaches the handler inside the question's OnCompleted
                    // callback.
                    OnCompletion?.Invoke(this, new EventArgs());
                    await PopAsync();
                }, "Printing Labels");
            }
            catch
            {
                throw;
            }
        }
    }
}
