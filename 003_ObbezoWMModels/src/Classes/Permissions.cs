/*
 * Thirty-eight permission values numbered implicitly from 0 in declaration order, with no explicit
 * values.
 */
namespace Obbezo.WM.Models.Classes
{
    public enum Permissions
    {
        /// <summary>
        /// AccessAddStock is 0, so an unassigned Permissions value equals it.
        /// </summary>
        AccessAddStock,
        AccessInternalIssue,
        AccessJobIssue,
        AccessKitting,
        AccessPOP,
        AccessContainers,
        AccessPutAway,
        InspectStock,
        AccessSOP,
        AccessTilted,
        AccessWavePick,
        AccessWavePack,
        AccessTotePack,
        AccessStocktake,
        AccessDynamicStocktake,
        AccessWOP,
        AccessWOPPicking,
        AccessWOPIssue,
        AccessWOPBooking,
        AccessWOPWeighingScales,
        AccessWOPBackflush,
        AccessStockTransferDespatch,
        AccessStockTransferReceipt,
        AccessStockTransfer,
        AccessSOPReturns,
        AccessPOPDespatch,
        AccessWriteOffStock,
        AccessReplenishment,
        AccessVanPacker,
        AccessVanPicker,
        AccessHireTransfer,
        AccessDespatchPackages,
        AccessSOPDespatchPOD,
        AllocateIssueToWorksOrderLine,
        AccessWeighingScales,
        AccessMultiItemTransfer,
        AccessSingleItemTransfer,
        /// <summary>
        /// Inserting or reordering members renumbers every later one, which changes the meaning of
        /// any value already stored or compared as an integer.
        /// </summary>
        AccessWarehouseTransfer,
    }
}
