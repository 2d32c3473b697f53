/*
 * Presents the works-order operations list, fetched from the data service and sorted by WONumber,
 * and tracks the operation the current user has active. Selecting a row, tapping the
 * active-operation banner or scanning a barcode equal to an operation's SiOperationID opens the
 * ActionWOOperation page for that operation. Each data load also runs FindActive, which asks the
 * service for the user's active operations and sets ActiveOp and ActiveOpView. Messages named
 * "OperationStarted" and "OperationEnded" trigger reloads, so the list and banner follow
 * operations started or ended elsewhere.
 */
namespace Obbezo.WM.ViewModels.WorksOrders
{
    using Autofac;
    using Newtonsoft.Json;
    using Obbezo.WM.Classses;
    using Obbezo.WM.Models.Infrastructure;
    using Obbezo.WM.Models.Interfaces;
    using Obbezo.WM.Models.WorksOrders;
    using Obbezo.WM.ViewModels.Base;
    using Obbezo.WM.Views;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    /// <summary>
    /// Works Order Operation List
    /// </summary>
    /// <seealso cref="Obbezo.WM.ViewModels.Base.WHListWithSearchVM{Obbezo.WM.Models.WorksOrders.Operation}" />
    /// <seealso cref="Obbezo.WM.Classses.IScanHandler" />
    public class OperationsVM : WHListWithSearchVM<Operation>, IScanHandler
    {
        public OperationsVM(
          IWABDataService ds,
          IAsyncLocalRepository repo,
          IErrorHandler errorHandler) :
          base(ds, repo, errorHandler)

        {
            // Reloading on both the start and the end message lets the active banner appear and
            // disappear as operations change state.
            AddSubscription("OperationStarted", async (service) =>
            {
                await this.LoadDataInternal();
            });

            AddSubscription("OperationEnded", async (service) =>
            {
                await this.LoadDataInternal();
            });
        }

        /// <summary>
        /// Used when the view model is built for one given operation; it stores that operation in
        /// Op and listens only for "OperationStarted".
        /// </summary>
        public OperationsVM(
          IWABDataService ds,
          IAsyncLocalRepository repo,
          IErrorHandler errorHandler,
          Operation operation) :
          base(ds, repo, errorHandler)

        {
            AddSubscription("OperationStarted", async (service) =>
            {
                await this.LoadDataInternal();
            });

            this.Op = operation;
        }

        /// <summary>
        /// Autofac delegate factory: calling it with an Operation lets the container supply the
        /// three services and pick the constructor that also takes an Operation.
        /// </summary>
        public delegate OperationsVM Factory(Operation operation);

        /// <summary>
        /// Active Operation Stuff
        /// </summary>
        private Operation activeOp = new Operation();


        private Operation op;
        /// <summary>
        /// Gets or sets the operation.
        /// </summary>
        /// <value>
        /// The op.
        /// </value>
        public Operation Op
        {
            get
            {
                return this.op;
            }

            set
            {
                // No PropertyChanged is raised when object.Equals reports the new value equal to
                // the current one.
                if (object.Equals(this.op, value))
                {
                    return;
                }

                this.op = value;
                this.OnPropertyChanged("Op");
            }
        }

        /// <summary>
        /// Gets or sets the active op.
        /// </summary>
        /// <value>
        /// The active op.
        /// </value>
        public Operation ActiveOp
        {
            get
            {
                // The backing field starts as an empty Operation, so ActiveOp is not null before
                // FindActive has found anything.
                return this.activeOp;
            }

            set
            {
                if (object.Equals(this.activeOp, value))
                {
                    return;
                }

                this.activeOp = value;
                this.OnPropertyChanged("ActiveOp");
            }
        }

        private bool activeOpView;
        /// <summary>
        /// Gets or sets a value indicating whether [active operation view].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [active operation view]; otherwise, <c>false</c>.
        /// </value>
        public bool ActiveOpView
        {
            get
            {
                return this.activeOpView;
            }

            set
            {
                if (this.activeOpView == value)
                {
                    return;
                }

                this.activeOpView = value;

                this.OnPropertyChanged("ActiveOpView");
            }
        }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                // A new Command is built on every get; the item is cast with as, so an item that
                // is not an Operation reaches the page as null.
                return new Command(async (item) =>
                {
                    await this.PushAsync(new Views.ActionWOOperation(item as Operation));
                });
            }
        }

        public ICommand ActiveTapCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // ActiveOp is passed as it stands, even when ActiveOpView is false and it
                    // holds the last found or the initial empty operation.
                    await this.PushAsync(new Views.ActionWOOperation(this.ActiveOp));
                });
            }
        }

        public override string LoadingMessage
        {
            get
            {
                return "Loading Operations";
            }
        }

        protected override async Task<IEnumerable<Operation>> LoadDataInternal()
        {
            var i = await this.DataService.GetOperations();
            // FindActive is started alongside the fetch so the active banner is refreshed whenever
            // the list is.
            this.FindActive();
            return i.OrderBy(c => c.WONumber);
        }

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                // Find an item with a matching barcode.
                var item = this.ListItems.FirstOrDefault(c => c.SiOperationID.ToString() == barcode.Value);

                if (item != null)
                {
                    this.ItemSelectedCommand.Execute(item);
                }
            }
            catch (Exception e)
            {
                // Exceptions raised while matching go to the error handler instead of propagating
                // to the scanner.
                this.ErrorHandler.HandleError(e, "", false);
            }
        }

        public ICommand FindActiveCommand
        {
            get
            {
                return new Command(() =>
                {
                    this.FindActive();
                });
            }
        }

        private async Task FindActive()
        {
            // Runs inside LoadAction with the message "Finding Active Operation"; the service is
            // queried by the current user's login name.
            await this.LoadAction(async () =>
            {
                // Find Active device Operations
                var activeDeviceOperations = await this.DataService.FindActiveOperation(Obbezo.WM.Models.Context.AppContext.Instance.CurrentUserLogin.Username);
                // Only the first returned operation is shown when several are active; with none
                // the banner is hidden but ActiveOp keeps its previous value.
                if (activeDeviceOperations.Count > 0)
                {
                    this.ActiveOpView = true;
                    this.ActiveOp = activeDeviceOperations[0];
                }
                else
                {
                    this.ActiveOpView = false;
                }
            },
                "Finding Active Operation",
                null);
        }
    }
}
