/*
 * Lists the works order lines for one stock item that still have quantity outstanding. The user
 * can filter them by text or select one by scanning its works order number. Lines load through the
 * base list view model's data service, and StockItemID must be set before loading because it is
 * passed to that query. Choosing a line builds a PickListItem from the line and BinItem, then
 * opens a pick page. On that page a blocking question asks for Allocate or Issue, and the chosen
 * action is sent to the data service before the page is popped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using FormsToolkit;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.WorksOrders;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Views.Stock;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.WorksOrders
{
	public class WorksOrderLinesVM : WHListWithSearchVM<WorksOrderLine>, IScanHandler
	{

		IStockItemCoordinator StockCoordinator;
		/// <summary>
		/// Bin passed into every PickListItem built when a line is selected.
		/// </summary>
		private BinItem _binItem;
		private long _stockItemID;

	    /// <summary>
	    /// The setter uses Equals, so assigning an equal bin raises no change notification.
	    /// </summary>
	    public BinItem BinItem
	    {
	        get => _binItem;
	        set
	        {
	            if (Equals(_binItem, value))
	            {
	                return;
	            }
	            _binItem = value;
	            OnPropertyChanged();
	        }
	    }

	    /// <summary>
	    /// Stock item whose works order lines are loaded; LoadDataInternal passes it to
	    /// WorksOrderLines with a null first argument.
	    /// </summary>
	    public long StockItemID
	    {
	        get => _stockItemID;
	        set
	        {
                if (_stockItemID == value)
				{
	                return;
	            }
	            _stockItemID = value;
	            OnPropertyChanged();
	        }
	    }

	    public override string LoadingMessage => "Loading Works Order Liness";

	    public WorksOrderLinesVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IStockItemCoordinator stockCoord) : base(ds, repo, errorHandler)
	    {
	        try
	        {
	            StockCoordinator = stockCoord;
	        }
	        catch (Exception e)
	        {
	            AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
	        }
	    }

	    public async void SubscribeToMessages()
	    {

	    }

	    protected override async Task<IEnumerable<WorksOrderLine>> LoadDataInternal()
	    {
	        try
	        {
	            // Lines whose OutstandingQuantity is zero or below are dropped, so 0 is hidden and
	            // 1 is shown. On an exception the error is reported and null is returned.
	            return (await DataService.WorksOrderLines(null, _stockItemID)).Where(w => w.OutstandingQuantity > 0);
	        }
            catch (Exception e)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
                return null;
            }
	    }

		protected override void FilterList()
		{
		    try
		    {
		        // Null or empty text removes the filter and shows every loaded line. Otherwise the
		        // predicate starts as true, is ANDed with each line's SearchFunction for the text,
		        // and is compiled into a delegate for ListItems.Filter.
		        if (string.IsNullOrEmpty(FilterText))
		        {
		            ListItems.ClearFilter();
		        }
		        else
		        {
		            var p = PredicateBuilder.True<WorksOrderLine>();
		            if (!string.IsNullOrEmpty(FilterText))
		                p = p.And(c => c.SearchFunction(c, this.FilterText));

		        ListItems.Filter(p.Compile());
		    }
		    }
		    catch (Exception e)
		    {
		        AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
		    }
		}

	    public async Task HandleScan(Barcode barcode)
	    {
	        try
	        {
	            // Location and stock item barcodes are rejected with an error sound. Every other
	            // barcode type falls through and is treated as a works order number.
	            switch (barcode.Type)
	            {
	                case BarcodeType.Location:
	                case BarcodeType.StockItem:
	                    RequestAlert("Invalid Selection", "Please scan a works order to select it.", "OK", WMSoundPlayer.Sounds.Error);
	                    return;
	            }

	            // The scanned value must equal WONumber exactly; when nothing matches, the scan is
	            // ignored without a message. A match goes through ItemSelectedCommand, so scanning
	            // and tapping share one path.
	            var matchin = ListItems.FirstOrDefault(c => c.WONumber == barcode.Value);

	            if (matchin != null)
	                this.ItemSelectedCommand.Execute(matchin);
	        }
	        catch (Exception e)
	        {
	            AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
	        }
	    }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                try
                {

                    // Each read of this property builds a new Command instance.
                    return new Command<WorksOrderLine>(async item =>
                    {
                        try
                        {
                        // The requested quantity is Quantity minus AllocatedQuantity minus
                        // IssuedQuantity, so 10, 3 and 2 give 5. ForeignID and WorksOrderLineID
                        // both take the line's ID.
                        var pickitem = new PickListItem(item.StockItem, BinItem)
                        {
                            ForeignID = item.WorksOrderLineID,
                            PickType = PickListItem.PickTypeEnum.WorksOrderIssue,
                            StockUnitQuantityRequested = (item.Quantity - item.AllocatedQuantity) - (item.IssuedQuantity),
                            Code = item.StockItem?.ItemCode,
                            Description = item.StockItem?.ItemDescription,
                            WorksOrderLineID = item.WorksOrderLineID
                        };
                            // Shared by the closures below: the question callback writes it and
                            // the completion callback reads it. Any value other than "Allocate",
                            // including the initial empty string, sends the line to
                            // IssueWorksOrderLine.
                            var optionType = string.Empty;
                        await PushAsync(new PickItem(pickitem,
                            async (item1) =>
                            {
                                if (optionType == "Allocate")
                                    await DataService.AllocateWorksOrderLine(pickitem);
                                else
                                    await DataService.IssueWorksOrderLine(pickitem);

                                // The pick page is popped only after the allocate or issue call
                                // has finished.
                                await PopAsync();
                            }, () =>
                            {
                                //call to update the pick view
                                MessagingCenter.Send(new object(),"BinItemSelectionListRefresh");
                            },false, 0, true, async (item1) =>
                            {
                                // Turns the callback-based blocking question into an awaitable
                                // result: true after Allocate or Issue, false after Cancel.
                                var proceedTaskCompletion = new TaskCompletionSource<bool>();

                                var items = new List<string>() {"Allocate", "Issue"};
                                MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice()
                                {
                                    Title = "Action",
                                    Cancel = "Cancel",
                                    Items = items.ToArray(),
                                    OnCompleted = (result) =>
                                    {
                                        switch (result)
                                        {
                                            case "Allocate":
                                                // The answer is stored before the task completes, so
                                                // it is already set when the completion callback
                                                // reads it.
                                                optionType = result;
                                                proceedTaskCompletion.TrySetResult(true);
                                                break;
                                            case "Issue":
                                                optionType = result;
                                                proceedTaskCompletion.TrySetResult(true);
                                                break;
                                            case "Cancel":
                                                proceedTaskCompletion.TrySetResult(false);
                                                break;
                                        }
                                    }
                                });

                                return await proceedTaskCompletion.Task;
                            }));
                        }
                        catch (Exception e)
                        {
                            AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
                        }
                    });


                }
                catch (Exception e)
                {
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(e);
                    return null;
                }
            }
        }
    }
}
