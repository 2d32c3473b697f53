/*
 * Shows a list of label print requests for the user to confirm, then sends the selected ones to
 * the data service. The caller supplies LabelRequests, which the base list loading returns as the
 * items shown. When BeforePrint is set, it runs on the items that are not auto-numbered before
 * printing. ConfirmCommand calls PrintLabels, which checks that at least one quantity is positive,
 * prints, raises OnCompletion and pops the page. Confirm builds a yes/no question whose Yes answer
 * also leads to PrintLabels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock.Requests;
using Obbezo.WM.ViewModels.Base;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Stock
{
    public class ConfirmLabelPrintingVM : WHListVM<PrintLabelRequest>
    {
        #region Fields

        /// <summary>
        /// Must be set before the list loads, since LoadDataInternal hands this list back as it is.
        /// </summary>
        private List<PrintLabelRequest> _labelRequests;

        private Func<List<PrintLabelRequest>, Task> _beforePrint;

        #endregion

        #region Events

        public event EventHandler OnCompletion;

        #endregion

        #region Properties

        public List<PrintLabelRequest> LabelRequests
        {
            get => _labelRequests;
            set
            {
                if (Equals(_labelRequests, value)) return;
                _labelRequests = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Optional hook awaited before printing. It receives every item with AutoGenerateNo false,
        /// including zero-quantity ones, so it sees more items than the print call does.
        /// </summary>
        public Func<List<PrintLabelRequest>, Task> BeforePrint
        {
            get => _beforePrint;
            set
            {
                if (Equals(_beforePrint, value)) return;
                _beforePrint = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// A new Command is created on each read, bound to PrintLabels without asking the
        /// confirmation question first.
        /// </summary>
        public ICommand ConfirmCommand => new Command(PrintLabels);

        #endregion

        #region Constructor

        public ConfirmLabelPrintingVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler)
            : base(ds, repo, errorHandler)
        {
        }

        #endregion

        #region Overrides

        protected override Task<IEnumerable<PrintLabelRequest>> LoadDataInternal()
        {
            try
            {
                // Wraps the current list in an already-completed task with no filtering, so
                // zero-quantity items are listed too.
                return Task.FromResult<IEnumerable<PrintLabelRequest>>(LabelRequests);
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Selecting a row does nothing.
        /// </summary>
        public override ICommand ItemSelectedCommand => new Command(() => { });

        public override string LoadingMessage => "Loading Print Confirmations";
        #endregion

        #region Methods

        private async void Confirm()
        {
            try
            {
                await LoadAction(() =>
                {
                    // Each line reads as "Description - Quantity", so an item "Box" with quantity
                    // 3 gives "Box - 3". Only items that PrintLabels would send are listed.
                    var itemList = ListItems.Where(w => !w.AutoGenerateNo && w.Quantity > 0).Select(c => c.Description + " - " + c.Quantity.ToString());
                    var message = string.Join(Environment.NewLine, itemList);

                    message += Environment.NewLine + Environment.NewLine + "Do you wish to print these Labels?";

                    var messageQuestion = new MessagingServiceQuestion
                    {
                        Title = "Confirm Label Print",
                        Question = message,
                        Positive = "Yes",
                        Negative = "No",
                        OnCompleted = async (print) =>
                        {
                            if (print)
                            {
                                // Answering Yes runs PrintLabels, which applies its own checks
                                // again.
                                PrintLabels();
                            }
                        }
                    };

                    MessagingService.Current.SendMessage("DisplayQuestion", messageQuestion);

                    // The question is shown through the messaging service, so the load action
                    // returns at once instead of waiting for the answer.
                    return Task.Delay(0);
                }, "Printing Labels", null);

            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        private async void PrintLabels()
        {
            try
            {
                // This count covers every item, AutoGenerateNo included, while the print call
                // below sends only items with AutoGenerateNo false.
                if (ListItems.Where(w=>w.Quantity > 0).Count() == 0)
                {
                    RequestAlert("Print Labels", "No label quantities have been selected for printing.", "OK", WMSoundPlayer.Sounds.Attention);
                    return;
                }

                if (BeforePrint != null)
                {
                    await BeforePrint(ListItems.Where(w=>!w.AutoGenerateNo).ToList());
                }

                await LoadAction(async () =>
                {
                    await DataService.PrintLabels(ListItems.Where(w => !w.AutoGenerateNo && w.Quantity > 0).ToList());

                    // Raised only after the print call returns and before the page is popped. An
                    // exception from PrintLabels skips it and goes to the error handler.
                    OnCompletion?.Invoke(this, new EventArgs());

                    await PopAsync();
                }, "Printing Labels");
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        #endregion
    }
}
