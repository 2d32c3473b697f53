using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Stock;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Obbezo.WM.Classses
{
    /// <summary>
    /// Methods that are used in multiple views regarding barcodes
    /// </summary>
    public static class BarcodeClass
    {
        /// <summary>
        /// Validates a barcode for use in the application and if valid creates a new shipping box 
        /// </summary>
        /// <param name="Reference">Reference will be added to the shipping container</param>
        /// <param name="BarcodeValue">The value of the barcode</param>
        /// <param name="ShippingContainerType">The type of shipping container</param>
        /// <param name="StoreID">Optional.  The destination store for the box</param>
        /// <param name="SOPOrderReturnID">Optional.  Return ID for the shipping container</param>
        public static async Task<ShippingContainer> ValidateAndCreateNewBox(string Reference, string BarcodeValue, ShippingContainerType ShippingContainerType, string StoreID = "", long SOPOrderReturnID = 0)
        {
            try
            {
                IAppDataCoordinator i = AppContainer.Container.Resolve<IAppDataCoordinator>();
                IWABDataService WABDataService = AppContainer.Container.Resolve<IWABDataService>();
                // A null result skips every check and the box is still created.
                List<Barcode> b = await i.GetBarcodes(BarcodeValue, BarcodeType.All);
                if (b != null)
                {
                    List<Barcode> StockItemBarcodes = b.Where(w => w.Type == BarcodeType.StockItem).ToList();
                    // Stock item use is checked before bin location and batch/serial use, so a
                    // barcode in several uses reports only the first match in that order.
                    if (StockItemBarcodes.Count() > 0)
                    {
                        // This exception type is meant for user-facing rejections, and only the
                        // first matching item's name goes into the message.
                        throw new DontLogWithAppCenterException("Barcode cannot be used, it is already in use for stock item " + StockItemBarcodes[0].DisplayName);
                    }
                    List<Barcode> BinLocationBarcodes = b.Where(w => w.Type == BarcodeType.Location).ToList();
                    if (BinLocationBarcodes.Count() > 0)
                    {
                        throw new DontLogWithAppCenterException("Barcode cannot be used, it is already in use for bin location " + BinLocationBarcodes[0].DisplayName);
                    }
                    List<Barcode> BatchSerialBarcodes = b.Where(w => w.Type == BarcodeType.TraceableItem).ToList();
                    if (BatchSerialBarcodes.Count() > 0)
                    {
                        throw new DontLogWithAppCenterException("Barcode cannot be used, it is already in use for batch/serial item " + BatchSerialBarcodes[0].DisplayName);
                    }
                }
                // Creation happens only when no stock item, bin location or batch/serial barcode
                // matched; other barcode types do not block it.
                return await WABDataService.CreateNewBox(Reference, BarcodeValue, ShippingContainerType, StoreID, SOPOrderReturnID);
            }
            catch
            {
                // Rethrow keeps the original stack trace; exceptions pass to the caller unchanged.
                throw;
            }
        }

    }
}
