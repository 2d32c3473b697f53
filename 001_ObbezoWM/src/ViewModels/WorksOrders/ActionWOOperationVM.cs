/*
 * Backs a works-order operation screen made of two child view models. OperationDetailsVM posts
 * start and end activities for its Op, and TransactionDetailsVM shows the cost transactions. The
 * children talk to the parent through the MessagingCenter messages "OperationStarted" and
 * "OperationEnded", and on either one the parent reloads the history. worksOrderLineID must be set
 * before LoadData runs, because it picks which line's history is fetched.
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
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.WorksOrders.Requests;
using Obbezo.WM.Models.WorksOrders;
using Obbezo.WM.ViewModels.Base;
using Xamarin.Forms;
using Operation = Obbezo.WM.Models.WorksOrders.Operation;

namespace Obbezo.WM.ViewModels.WorksOrders
{
    /// <summary>
    /// this will be the new master for works Order operations
    /// </summary>
    public class ActionWOOperationVM : WHNavigationViewModel
    {
        #region Types

        public enum Context
        {
            Operation,
            History,
            TimeDetails
        }

        #endregion

        #region Vars
        /// <summary>
        /// Set by the caller before LoadData; it picks whose transaction history is loaded.
        /// </summary>
        public long worksOrderLineID;


        #endregion

        #region Child VMs

        /// <summary>
        /// Both children are resolved from the container when the parent is created.
        /// </summary>
        public OperationDetailsVM Operation { get; } = AppContainer.Container.Resolve<OperationDetailsVM>();
        
        public TransactionDetailsVM History { get; } = AppContainer.Container.Resolve<TransactionDetailsVM>();

        #endregion

        #region Constructor

        public ActionWOOperationVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            // Both messages trigger the same reload, so the history shows a start or end right
            // after a child posts it.
            AddSubscription("OperationStarted", async service => { await LoadData(); });
            AddSubscription("OperationEnded", async service => { await LoadData(); });
        }

        /// <summary>
        /// Gets the history for worksOrderLineID inside the History child's LoadAction, so the
        /// child shows the busy state. Errors are shown as an alert with the exception message.
        /// </summary>
        public async Task LoadData()
        {
            try
            {
                //load the transactions
                await History.LoadAction(async () =>
                {
                    var trxs = await this.DataService.OperationTransactionHistory(this.worksOrderLineID);
                    // Reset replaces the list with the fetched rows, newest StartDate first.
                    History.ListItems.Reset(trxs.OrderByDescending(c=>c.StartDate));
                }, "Loading Transaction History");
            }
            catch (Exception e)
            {
                MessagingService.Current.SendMessage<MessagingServiceAlert>(MessageKeys.DisplayAlert,
                                new MessagingServiceAlert()
                                {
                                    Title = "Error",
                                    Message = e.Message,
                                    Cancel = "OK"

                                });
            }
        }

        #endregion

        #region OperationDetailsVM
        public class OperationDetailsVM : WHNavigationViewModel
        {
            #region Types

            /// <summary>
            /// The operation that StartActivity and ConfirmEnd post against; it must be set before
            /// either command runs.
            /// </summary>
            private Operation _op;
            public Operation Op
            {
                get => _op;
                set
                {
                    if (Equals(_op, value))
                        return;
                    _op = value;
                    OnPropertyChanged();

                }
            }

            #endregion

            #region Constructors
            public OperationDetailsVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
            {
            }
            #endregion

            #region Command

            public ICommand StartActivityCommand
            {
                get
                {
                    // A new Command is created on each read; it calls StartActivity without
                    // awaiting it.
                    return new Command(() =>
                    {
                        StartActivity();
                    });
                }
            }



            /// <summary>
            /// Posts a "New" activity for the current user, then sends "OperationStarted" so the
            /// parent reloads its history, and then shows a success toast.
            /// </summary>
            private async Task StartActivity()
            {
                await LoadAction(async () =>
                {
                    await this.DataService.PostOperationActivity(Op, Obbezo.WM.Models.Context.AppContext.Instance.CurrentUserLogin.Username, "New");
                    //Post started toast
                }, "Starting Operation");

                MessagingCenter.Send(new object(), "OperationStarted");

                MessagingService.Current.SendMessage(MessageKeys.DisplayToast, new ToastRequest(ToastRequest.ToastType.Success, "Success", "Operation Started Successfully", 1));
            }
            #endregion

            #region ChangeActivityCommand

            public ICommand ChangeActivityCommand
            {
                get
                {
                    return new Command(async () =>
                    {
                        // The three choices all lead to ConfirmEnd and so post an "End" activity;
                        // Cancel or any other result matches no case and does nothing.
                        const string END = "End Operation", LUNCH = "Lunch", EOD = "End Of Day";
                        List<string> list = new List<string>() { END, LUNCH, EOD };

                        MessagingService.Current.SendMessage<MessagingServiceChoice>(MessageKeys.DisplayBlockingQuestion,
                                        new MessagingServiceChoice() { Title = "Change Operation Activity", Cancel = "Cancel", Items = list.ToArray(),
                                        OnCompleted = result =>{
                                            switch(result)
                                            {
                                                case END:
                                                    ConfirmEnd.Execute(null);
                                                break;
                                                case LUNCH:
                                                    ConfirmEnd.Execute(null);
                                                break;
                                                case EOD:
                                                    ConfirmEnd.Execute(null);
                                                break;
                                            }
                                        }
                                        });
                    });
                }
            }




            #endregion

            #region ConfirmEnd

            public ICommand ConfirmEnd
            {
                get
                {
                    // Posts an "End" activity for the current user, then sends "OperationEnded" so
                    // the parent reloads its history, and then shows a toast.
                    return new Command(async () =>
                    {
                        await LoadAction(async () =>
                        {
                            await this.DataService.PostOperationActivity(Op, Obbezo.WM.Models.Context.AppContext.Instance.CurrentUserLogin.Username, "End");
                            //Post completed toast
                        }, "Posting Stop Operation");
                        MessagingCenter.Send(new object(), "OperationEnded");
                        MessagingService.Current.SendMessage(MessageKeys.DisplayToast, new ToastRequest(ToastRequest.ToastType.Success, "Success", "Operation Ended Successfully", 1));
                    });
                }
            } 
            #endregion
        }
        #endregion

        #region TransactionDetailsVM
        public class TransactionDetailsVM : WHListVM<WorksOrderCostTransaction>
        {
            public TransactionDetailsVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
            {
            }

            /// <summary>
            /// Returns null, so this list has no item selection command.
            /// </summary>
            public override ICommand ItemSelectedCommand => null;



            /// <summary>
            /// Returns a completed task with null; the parent's LoadData fills the rows through
            /// ListItems.Reset.
            /// </summary>
            protected override Task<IEnumerable<WorksOrderCostTransaction>> LoadDataInternal()
            {
                return Task.FromResult<IEnumerable<WorksOrderCostTransaction>>(null);
            }

            public override string LoadingMessage => "Loading Transaction History";
        }
        #endregion
    }
}
