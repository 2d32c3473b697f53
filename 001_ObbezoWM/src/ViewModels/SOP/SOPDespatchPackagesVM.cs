/*
 * Collects scanned shipping containers into a list and despatches their contents as sales-order
 * lines. HandleScan looks up each scanned container and rejects it if it is open, already
 * despatched or already listed. Otherwise it appends the container to ShippingContainers and
 * reloads, and LoadDataInternal feeds that list into ListItems. After a yes/no confirmation,
 * DespatchPackagesCommand flattens every container's items into PickListItems, groups them by
 * allocation reference and entry source, and sends each group to DespatchSOPLines concurrently.
 * Any failed group produces a single alert; otherwise a success toast appears, and the page is
 * popped in both cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using MvvmHelpers;
using Xamarin.Forms;

using FormsToolkit;
using Rg.Plugins.Popup.Services;
using Autofac;

using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using System.Threading.Tasks;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Objects.Stock.Responses;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Context;
using AppContext = Obbezo.WM.Models.Context.AppContext;

namespace Obbezo.WM.ViewModels.SOP
{
  public class SOPDespatchPackagesVM : WHListVM<ShippingContainer>, IScanHandler
  {
    /// <summary>
    /// Scan-built list that is the sole data source for the screen; entries are only ever appended,
    /// by HandleScan, and read by the despatch command.
    /// </summary>
    List<ShippingContainer> ShippingContainers;
    /// <summary>
    /// Reads ListItems rather than ShippingContainers, so it reflects the scanned list only as of
    /// the last LoadData.
    /// </summary>
    public bool IsListEmpty { get { return ListItems.Count == 0; } }

    #region Constructor

    public SOPDespatchPackagesVM(
      IWABDataService ds,
      IAsyncLocalRepository repo,
      IErrorHandler errorHandler,
      IStockItemCoordinator sic
      ) : base(ds, repo, errorHandler)
    {
      ShippingContainers = new List<ShippingContainer>();
    }
    #endregion

    #region Commands

    public override ICommand ItemSelectedCommand
    { get { return new Command<ShippingContainer>((item) => { }); } }



    public ICommand DespatchPackagesCommand
    {
      get
      {
        return new Command(async () =>
        {
          try
          {
            var ansDespatch = await RequestYesNo("Despatch", "Are you sure you want to despatch the list of packages");
            if (ansDespatch)
            {
              // Each item of every container becomes one PickListItem with PickType BinContent and
              // LineType SOP, carrying its identifiers, unit multiples, quantities and traceable
              // items into the despatch call.
              var pickList = new List<PickListItem>();
              foreach(var f in ShippingContainers)
              {
                foreach(BinItemSelection x in f.Items)
                {
                  var pickRow = new PickListItem(x.StockItem, x.BinItem)
                  {
                    ForeignID = x.ForeignID,
                    EntrySourceID = x.EntrySourceID,
                    AllocationReference = x.AllocationReference,
                    BoxItemID = x.BoxItemID,
                    PackageID = x.PackageID,
                    PackageNumber = x.PackageNumber,
                    ShippingContainerType = x.ShippingContainerType,
                    PickType = PickListItem.PickTypeEnum.BinContent
                  };

                  pickRow.SellingUnitName = x.SellingUnitName;
                  pickRow.BaseUnitMultiple = x.BaseUnitMultiple;
                  pickRow.StockUnitMultiple = x.StockUnitMultiple;
                  pickRow.StockUnitQuantityRequested = x.QuantityRequested;
                  pickRow.QuantitySelected = x.QuantitySelected;
                  pickRow.LineType = PickListItem.LineTypeEnum.SOP;
                  pickRow.TraceableItems = x.TraceableItems;

                  pickList.Add(pickRow);
                }
              }
              
              // Example: items with allocation references A, A and B under one entry source form
              // two groups, so DespatchSOPLines is called twice, once with two lines and once with
              // one.
              var GroupedSOPOrderReturns = pickList.GroupBy(g => new { g.AllocationReference, g.EntrySourceID });


              await LoadAction(async () => {
                var AnyErrors = false;
                var LastErrorMessage = "";

                // Groups are despatched concurrently. Any failure sets AnyErrors, and because
                // tasks can finish in any order, LastErrorMessage holds the message of whichever
                // failing group completed last.
                await Task.WhenAll(GroupedSOPOrderReturns.Select(async SOP =>
                {
                  // The group's line count is passed alongside its lines.
                  int cardinality = SOP.Select(s => s).Count();
                  var info = SOP.Select(s => s);
                  // Every group is despatched with the current time and the logged-in user's
                  // warehouse.
                  DespatchResult res = await DataService.DespatchSOPLines(info, true, DateTime.Now, AppContext.Instance.CurrentUserLogin.WarehouseID, null, cardinality, "", null);
                  if (res.Result != SuccessResult.Success)
                  {
                    AnyErrors = true;
                    LastErrorMessage = res.Message;
                  }
                }));

                // One alert covers all failed groups, so a partial failure is reported the same
                // way as a total one.
                if (AnyErrors)
                {
                  RequestAlert("Error", LastErrorMessage, "OK", WMSoundPlayer.Sounds.Error);
                }
                else
                {

                  FormsToolkit.MessagingService.Current.SendMessage("DisplayToast",
                                                        new ToastRequest(ToastRequest.ToastType.Success,
                                                                          "Success",
                                                                          "Packages Despatched",
                                                                          3));
                }

              }, "Despatching Sales Orders");

              // Reached after the despatch attempt whether it succeeded or not; declining the
              // confirmation skips this and keeps the page open.
              await PopAsync();
            }


          }
          catch (Exception ex)
          {
            // Exceptions from the confirmation, the flattening or the despatch are passed to the
            // error handler resolved from the app container.
            AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
          }
        });
      }
    }

    public override string LoadingMessage
    {
      get { return "Getting Packagess"; }
    }

    /// <summary>
    /// Returns the live scanned list, so each reload shows every container accepted so far.
    /// </summary>
    protected override async Task<IEnumerable<ShippingContainer>> LoadDataInternal()
    {
      return ShippingContainers;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Only the container-style barcode types listed below are looked up; every other type falls to
    /// the default case and is ignored.
    /// </summary>
    public async Task HandleScan(Barcode barcode)
    {
      try
      {
        switch (barcode.Type)
        {
          case BarcodeType.Carton:
          case BarcodeType.Trolley:
          case BarcodeType.PalletTag:
          case BarcodeType.ShippingContainer:
          case BarcodeType.HangingGarment:
          case BarcodeType.Bag:
          case BarcodeType.Box:
          case BarcodeType.Pallet:
          case BarcodeType.Container:
          case BarcodeType.Vehicle:
          case BarcodeType.Tote:
            await LoadAction(async () =>
            {
              // The container type is derived from the barcode type's offset from Bag, so the
              // scanned cases must keep the same order as the ShippingContainerType values.
              var pack = await DataService.GetShippingContainer(barcode.DisplayName, (ShippingContainerType)(barcode.Type - BarcodeType.Bag), 0, false);
              if (pack != null)
              {
                // Checks run in a fixed order: not closed, then already despatched (a positive
                // receipt ID), then already listed. The first match alerts and stops the scan.
                if (!pack.IsClosed)
                {
                  RequestAlert("Status", $"The {barcode.Type} is not closed. Please close the {barcode.Type} first.", "OK", WMSoundPlayer.Sounds.Attention);
                  return;
                }
                else
               if (pack.SOPDespatchReceiptID > 0)
                {
                  RequestAlert("Status", $"The {barcode.Type} is already despatched.", "OK", WMSoundPlayer.Sounds.Attention);
                  return;
                }
                // A container already in the list is not added again.
                if (ShippingContainers.Any(s => s.ShippingContainerID == pack.ShippingContainerID))
                {
                  RequestAlert("Status", $"The {barcode.Type} is already in the list.", "OK", WMSoundPlayer.Sounds.Attention);
                  return;
                }
                ShippingContainers.Add(pack);
                // Reloading copies the updated list into ListItems, which also refreshes
                // IsListEmpty's source.
                await LoadData(true);
              }
              else
              {
                // A null lookup result means no container matched the scanned display name.
                RequestAlert("Error", "Package " + barcode.DisplayName + " not found.", "OK", WMSoundPlayer.Sounds.Attention);
              }

            }, "Finding Package");
            break;
          default:
            break;
        }
      }
      catch (Exception ex)
      {
        // Lookup or reload failures are passed to the app-wide error handler, leaving the list as
        // it was before the failing step.
        AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
      }
    }
    #endregion
  }
}
