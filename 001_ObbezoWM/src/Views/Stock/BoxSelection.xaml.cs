/*
 * Passes the constructor's arguments into the page's view model, then loads data and forwards
 * barcode scans to it. An exception thrown while handling a scan goes to the error handler
 * resolved from the Autofac container and does not reach the caller.
 */
using Autofac;
using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.ViewModels.Stock;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.Stock
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BoxSelection : Controls.ViewPage<BoxSelectionVM>, IScanHandler
	{
		#region Constructors

		public BoxSelection(Models.Classes.Enums.BoxForeignType ForeignType, long ForeignID, string reference, bool ShowToteOption, List<ShippingContainer> Boxes, Func<ShippingContainer, Task> boxSelectedAction, int DefaultQuantityForAutoGenerateLabels = 1)
		{
			InitializeComponent();

			ViewModel.ForeignType = ForeignType;
			ViewModel.ForeignID = ForeignID;
			ViewModel.Reference = reference;
			ViewModel.ShowToteOption = ShowToteOption;
			ViewModel.Boxes = Boxes;
			ViewModel.BoxSelectedAction = boxSelectedAction;
			ViewModel.DefaultQuantityForAutoGenerateLabels = DefaultQuantityForAutoGenerateLabels;

			// For SOP boxes the foreign ID is also used as the return ID, and it is set before
			// LoadData runs.
			if (ForeignType == Models.Classes.Enums.BoxForeignType.SOP)
				ViewModel.SOPOrderReturnID = ForeignID;

			ViewModel.LoadData(true);
		}

		#endregion

		#region Properties

		public string StoreID
		{
			get
			{
				return ViewModel.StoreID;
			}
			set
			{
				// An unchanged value skips both the write and the change notification; two nulls
				// count as equal.
				if (string.Equals(StoreID, value))
					return;

				ViewModel.StoreID = value;
				OnPropertyChanged();
			}
		}

		#endregion

		#region Functions

		public async Task HandleScan(Barcode barcode)
		{
			try
			{
				await ViewModel.HandleScan(barcode);
			}
			catch (Exception ex)
			{
				// The exception is reported here and not rethrown, so the caller awaiting
				// HandleScan always sees it complete.
				AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
			}
		}

		#endregion
	}
}
