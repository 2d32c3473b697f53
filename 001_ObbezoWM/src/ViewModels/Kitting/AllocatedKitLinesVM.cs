/*
 * Shows the kit lines allocated to the kit and opens a kitting pick for one of them. A line opens
 * either when it is tapped and its bin item allows the tap, or when a bin location is scanned.
 * PickBinItem builds a kitting copy of the line and pushes a PickItem page with two delegates. One
 * posts the pick through the data service. The other broadcasts "KitLinesRefresh" so subscribers
 * can reload.
 */
using Autofac;
using FFImageLoading.Forms;
using Microsoft.AppCenter.Crashes;
using Obbezo.WM.Classses;
using Obbezo.WM.Controls;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using Obbezo.WM.ViewModels.Stock;
using Obbezo.WM.Views.Stock;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Kitting
{
    public class AllocatedKitLinesVM : WHListVM<Models.Stock.PickListItem>, IScanHandler
    {
        private IPickCoordinator PickCoordinator;

        public AllocatedKitLinesVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, IPickCoordinator pickCoordinator) : base(ds, repo, errorHandler)
        {
            this.PickCoordinator = pickCoordinator;
        }

        public override string LoadingMessage => "Loading Allocated Kit Lines";

        public override ICommand ItemSelectedCommand => new Command(async item =>
        {
            var line = item as PickListItem;
            // Lines without a bin item ignore the tap. The bin item's own tap handler can also
            // veto the pick before any page opens.
            if (line?.BinItem != null)
            {
                if (await line?.BinItem.ItemCanTapHandler.CanTapSelection(line?.BinItem))
                    await PickBinItem(line);
            }
        });

        public async Task HandleScan(Barcode barcode)
        {
            try
            {
                switch (barcode.Type)
                {
                    case BarcodeType.Location:
                        // Only the first matching line is picked when several lines share the
                        // scanned bin.
                        var lines = ListItems.Where(c => c.BinItem.Name == barcode.DisplayName).ToList(); // assuming displayname id bin name
                        if (lines.Count == 0)
                        {
                            RequestAlert("Not Required.", $"No Items in Bin '{barcode.DisplayName}' are allocated against this Kit.", "OK", WMSoundPlayer.Sounds.Error);
                            return;
                        }
                        await PickBinItem(lines.First());
                        break;
                    case BarcodeType.StockItem:
                        // A stock item scan is rejected here because this screen needs a bin scan
                        // first.
                        RequestAlert("No Bin Selected", "You must scan the Bin before the Stock Item", "OK", WMSoundPlayer.Sounds.Attention);
                        break;
                    case BarcodeType.Unknown:
                    case BarcodeType.Order:
                        RequestAlert("Unrecognised", $"The barcode was not recognised.", $"OK", WMSoundPlayer.Sounds.Attention);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex) { AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex); }
        }

        protected override Task<IEnumerable<PickListItem>> LoadDataInternal()
        {
            // Yields a completed task whose result is null, so this method loads no lines itself.
            return Task.FromResult<IEnumerable<PickListItem>>(null);
        }

        public async Task PickBinItem(PickListItem line)
        {
            // Copies the line as a kitting pick line, keeping its allocation and foreign IDs and
            // the requested quantity. Code and Description stay null when the line has no stock
            // item.
            var pickLine = new Models.Stock.PickListItem(line.StockItem, line.BinItem)
            {
                ForeignID = line.ForeignID,
                PickType = Models.Stock.PickListItem.PickTypeEnum.Kitting,
                StockUnitQuantityRequested = line.StockUnitQuantityRequested,
                Code = line.StockItem?.ItemCode,
                AllocationID = line.AllocationID,
                Description = line.StockItem?.ItemDescription
            };
            // The first delegate posts the picked item as a kitting pick. The second sends the
            // refresh message without a payload.
            await PushAsync(new PickItem(pickLine,
                async (item) =>
                {
                    await DataService.WABPick_PickItem(item, Models.Stock.PickListItem.PickTypeEnum.Kitting, 0);
                }
                ,
                () =>
                {
                    MessagingCenter.Send<object>(new object(), "KitLinesRefresh");
                }
                ));
        }
    }
}
