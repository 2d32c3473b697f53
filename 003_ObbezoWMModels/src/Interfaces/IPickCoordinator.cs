/*
 * Pick-handling contract that processes picking an item from a list into a bin. It also checks
 * whether a tappable item may be selected and reports the bin scan enforcement option.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Interfaces
{
    public interface IPickCoordinator
    {
        System.Threading.Tasks.Task<bool> HandleItemPick(Collection<PickListItem> list, PickListItem pickItem, BinItem intoBin);
        Task<bool> CanTapSelection(ITapValidation item);
        Task<BarcodeScanEnforcementOptions> BinScanEnforcement();
    }
}
