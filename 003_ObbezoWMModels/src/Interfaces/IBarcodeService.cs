/*
 * Resolves a barcode string to a Barcode or null, optionally narrowed by expected types and a view
 * name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Obbezo.WM.Models.Infrastructure;

namespace Obbezo.WM.Models.Interfaces
{
    public interface IBarcodeService
    {
        Task<Barcode?> Resolve(string barcodeValue, List<BarcodeType>? expectedTypes = null, string? viewName = null);
    }
}
