/*
 * Holds an Operation for a detail page and offers a Start_Activity command. The command shows a
 * yes/no question through MessagingService and awaits ConfirmActivity only when the user answers
 * yes. HandleScan branches on the Context it is given, and only Context.Operation has a case,
 * which shows an error alert.
 */
using Obbezo.WM.ViewModels.Base;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Obbezo.WM.Classses;
using FormsToolkit;
using Obbezo.WM.Models.WorksOrders;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Infrastructure;
using System.Threading.Tasks;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.ViewModels.WorksOrders
{
    public class OperationDetailVM : WHNavigationViewModel
    {
        public enum Context
        {
            Operation,
            Picked,
            Issued,
            FinishedItems
        }

        private Operation _Op;
        public Operation Op
        {
            get { return _Op; }
            set { if (Equals(_Op, value)) return; _Op = value; OnPropertyChanged("Op"); }
        }

        public OperationDetailVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        { }

        #region Commands
        public ICommand Start_Activity
        {
            get
            {
                // Overload resolution picks the parameterless StartActivity, not the (object,
                // EventArgs) handler below.
                return new Command(() => StartActivity());
            }
        }

        #endregion

        #region Async Methods
        private async void StartActivity()
        {
            // Returns as soon as the question is sent, and the answer arrives later through
            // OnCompleted.
            MessagingService.Current.SendMessage("DisplayQuestion", new MessagingServiceQuestion
            {
                Title = "Confirm Start Activity",
                Question = "Confirm Start?",
                Positive = "Yes",
                Negative = "No",
                OnCompleted = async (proceed) =>
                {
                    if (proceed)
                    {
                        await ConfirmActivity();
                    }
                }
            });
        }

        private async Task ConfirmActivity()
        {
        }

        #endregion

        public async Task HandleScan(Barcode Barcode, Context context)
        {
            switch(context)
            {
                
                // Context values other than Operation fall through the switch and do nothing.
                case Context.Operation:
                    this.RequestAlert("Scanning Not Setup", "", "OK", WMSoundPlayer.Sounds.Error);
                    break;
            }
        }

        private void StartActivity(object sender, EventArgs e)
        {
        }

    }
}
