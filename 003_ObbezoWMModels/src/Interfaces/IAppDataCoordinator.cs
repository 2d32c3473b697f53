/*
 * Contract for barcode and setting lookups plus cache refresh operations. It also exposes a
 * settable running flag and a settable list of fault messages, so callers can read or reset that
 * state directly.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Obbezo.WM.Models.Infrastructure;

namespace Obbezo.WM.Models.Interfaces
{
    public interface IAppDataCoordinator
    {
        bool IsUpdateCacheRunning { get; set; }
        List<string> TaskFaultedErrors { get; set; }
        /// <summary>
        /// The type defaults to Unknown when the caller does not narrow the lookup.
        /// </summary>
        Task<List<Barcode>> GetBarcodes(string barcodeValue, BarcodeType BarcodeType = BarcodeType.Unknown);
        Task<Setting> GetSetting(string key);
        Task<bool> GetBoolSetting(string key);
        Task<int> GetIntSetting(string key);
        Task UpdateCache();
        Task UpdateWarehouseItemsCache();
    }
}
