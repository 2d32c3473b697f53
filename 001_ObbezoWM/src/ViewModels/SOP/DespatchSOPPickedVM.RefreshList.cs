/*
 * Rebuilds the visible pick list from despatch bin names held in the local repository. One of
 * three filters is applied, chosen by the packer role and packing flags on DespatchSOPVM.
 * Afterwards the count label is updated and the bin location properties are re-announced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Objects.Stock;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;

namespace Obbezo.WM.ViewModels.SOP
{
    public partial class DespatchSOPPickedVM : WHListVM<PickListItem>, IScanHandler
    {
        private async Task RefreshListItemsAsync()
        {
            if (DespatchBins == null)
                DespatchBins = new List<string>();

            // Bin names are upper-cased here and the item bin names are upper-cased in the
            // filters, so the Contains checks ignore case.
            var loaclBarcdes = await LocalRepo.QueryList<Obbezo.WM.Models.Infrastructure.Barcode>(c=> c.DespatchBin,false);
            DespatchBins = loaclBarcdes.Select(s => s.DisplayName.ToUpper()).ToList();

            // When packing is disabled for the user's role, keep stock lines sitting in a pick or
            // despatch bin but not a pack bin. Picked serial lines are also kept, and the Hide and
            // date checks do not apply to them.
            if ((DespatchSOPVM.IsVanPacker && !DespatchSOPVM.EnableVanPacking) ||
                (!DespatchSOPVM.IsVanPacker && !DespatchSOPVM.EnablePacking)
                )
                ListItems.Filter(
                    c =>
                        !c.Hide &&
                        (DespatchSOPVM.DateFilter == null || DespatchSOPVM.DateFilter == c.PromisedDate) &&
                        ((c.LineType == PickListItem.LineTypeEnum.Stock &&
                          (PickingTools.IsAPickBin(c.BinItem?.Name) || DespatchBins.Contains(c.BinItem?.Name.ToUpper())) &&
                          !PickingTools.IsAPackBin(c.BinItem?.Name)) ||
                         (c.LineType == PickListItem.LineTypeEnum.Serial && c.IsPicked)));
            else if (DespatchSOPVM.IsVanPacker)
                ListItems.Filter(
                    c => !c.Hide &&
                         (DespatchSOPVM.DateFilter == null || DespatchSOPVM.DateFilter == c.PromisedDate) &&
                         c.LineType == PickListItem.LineTypeEnum.Stock &&
                         !PickingTools.IsAPackBin(c.BinItem?.Name) &&
                         c.QuantityRequested > 0 &&
                         !DespatchBins.Contains(c.BinItem?.Name.ToUpper())
                        );
            else
                ListItems.Filter(
                    c =>
                        (!c.Hide &&
                         (DespatchSOPVM.DateFilter == null || DespatchSOPVM.DateFilter == c.PromisedDate) &&
                         c.LineType == PickListItem.LineTypeEnum.Stock &&
                         PickingTools.IsAPickBin(c.BinItem?.Name) && !PickingTools.IsAPackBin(c.BinItem?.Name) &&
                         !DespatchBins.Contains(c.BinItem?.Name.ToUpper())) ||
                        (c.LineType == PickListItem.LineTypeEnum.Serial && c.IsPicked));
            
            // Footer and serial lines are not counted, so three stock lines plus one footer show
            // "3". A count of zero shows an empty label.
            var count = ListItems.Where(l => l.LineType != PickListItem.LineTypeEnum.Footer && l.LineType != PickListItem.LineTypeEnum.Serial).ToList().Count;
            ListItemsCount = count == 0 ? "" : count.ToString();

            OnPropertyChanged(nameof(BinLocations));
            OnPropertyChanged(nameof(IsBinLocationsVisible));
        }
    }
}
