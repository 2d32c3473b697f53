/*
 * Lets the user pick stock from a named bin. The constructors copy the bin name, optional item
 * selections, title and mode settings into the view model, and the shortest constructor starts an
 * un-awaited load. Barcode scans received through IScanHandler go straight to the view model.
 * Exceptions are passed to the container's IErrorHandler instead of being thrown.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Obbezo.WM.Behaviors;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Stock;
using Xamarin.Forms;

namespace Obbezo.WM.Views
{
	public partial class SelectStockAdvanced : ViewPage<SelectStockAdvancedVM>, IScanHandler
	{
		public SelectStockAdvanced(string binName, List<BinItemSelection> BinItemSelections = null)
		{
			try
			{
				InitializeComponent();
				ViewModel.BinName = binName;
				ViewModel.BinItemSelections = BinItemSelections;

#pragma warning disable CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
				// The constructor returns without waiting for the load, so values that chained
				// constructors set afterwards may not be in place when loading begins.
				LoadData();
#pragma warning restore CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
			}
			catch (Exception e)
			{
				AppContainer.Container.Resolve<Obbezo.WM.Models.Interfaces.IErrorHandler>().HandleError(e);
			}
		}

		public SelectStockAdvanced(string binName, string title)
			: this(binName)
		{
			try
			{
				// Puts the bin in brackets after the title, e.g. title "Move" and bin "A1" give
				// "Move (A1)".
				Title = title + " (" + binName + ")";
			}
			catch (Exception e)
			{
				AppContainer.Container.Resolve<Obbezo.WM.Models.Interfaces.IErrorHandler>().HandleError(e);
			}
		}

		public SelectStockAdvanced(string binName, List<BinItemSelection> BinItemSelections, string title)
			: this(binName, BinItemSelections)
		{
			try
			{
				Title = title + " (" + binName + ")";
			}
			catch (Exception e)
			{
				AppContainer.Container.Resolve<Obbezo.WM.Models.Interfaces.IErrorHandler>().HandleError(e);
			}
		}

		public SelectStockAdvanced(string binName, string title, StockListReason StockListReason = StockListReason.Default, string DestinationBinName = null, TransferModel transferModel = null)
			: this(binName, title)
		{
			try
			{
				// The chained constructors have already started LoadData by the time these are
				// assigned.
				ViewModel.EnquiryMode = StockListReason;
				ViewModel.DestinationBinName = DestinationBinName;
				ViewModel.TransferModel = transferModel;
			}
			catch (Exception e)
			{
				AppContainer.Container.Resolve<Models.Interfaces.IErrorHandler>().HandleError(e);
			}
		}

		/// <summary>
		/// Because this is async void, nothing awaits it, so load exceptions must be caught here.
		/// </summary>
		private async void LoadData()
		{
			try
			{
				await ViewModel.LoadData(true);
			}
			catch (Exception e) { AppContainer.Container.Resolve<Obbezo.WM.Models.Interfaces.IErrorHandler>().HandleError(e); }
		}
		
		public async System.Threading.Tasks.Task HandleScan(Models.Infrastructure.Barcode barcode)
		{
			try
			{
				// Errors are reported to the error handler rather than rethrown to the caller that
				// raised the scan.
				await ViewModel.HandleScan(barcode);
			}
			catch (Exception e) { AppContainer.Container.Resolve<Obbezo.WM.Models.Interfaces.IErrorHandler>().HandleError(e); }
		}
	} //Class
} //Namespace
