using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Objects;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Views.Stock;
using Xamarin.Forms;

namespace Obbezo.WM.Factories
{
    /// <summary>
    /// Opens the transfer of stock taken from one bin: one line goes straight to TransferStock,
    /// several lines (the same stock under different allocations) are chosen from first on
    /// TransferStockAllocations.
    /// </summary>
    public class TransferStockPageFactory
    {
        public Task<Page> GetPage(List<BinItemSelection> binItemSelections, string binName, Barcode barcode,
            string destinationBin = null, TransferModel transferModel = null,
            StockListReason stockListReason = StockListReason.None, bool isScanned = false)
        {
            if (binItemSelections.Count > 1)
                return Task.FromResult<Page>(new TransferStockAllocations(binItemSelections, binName, barcode));

            return Task.FromResult<Page>(new TransferStock(binItemSelections.First(), "Putting Stock Away", barcode,
                destinationBin, transferModel, stockListReason, isScanned));
        }
    }
}
