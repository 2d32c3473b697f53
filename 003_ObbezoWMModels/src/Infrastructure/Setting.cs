/*
 * Defines the key names under which the app stores its configuration options and permission flags,
 * and maps one key/value pair to a SQLite table row through the sqlite-net attributes on ID. Each
 * constant is a string that a row's Key can hold, and Value carries that key's data as text.
 * Readers therefore look a row up by one of these constants and convert Value themselves. The
 * constants are compile-time values, so code in other assemblies copies the text when it builds,
 * and changing any string here leaves existing rows under the old Key unmatched.
 */
using SQLite;

namespace Obbezo.WM.Models.Infrastructure
{
    /// <summary>
    /// Each instance is one row: Key names the setting and Value holds it. Nothing in the class
    /// ties Key to the constants, so any string can be stored, and a row keyed by text not listed
    /// here is read and written like the rest.
    /// </summary>
    public class Setting
    {
        /// <summary>
        /// Several constants differ from their stored text: this one, RECEIVE_INTO_BIN and
        /// QUANTITY_TYPE_LIMIT. When adding a key or moving data, copy
        /// the quoted value, not the identifier.
        /// </summary>
        public const string CURRENT_USER_LOGIN = "UserLogin";
        /// <summary>
        /// The stored text is LastBTDevice in PascalCase, not the upper-case spelling of the
        /// identifier, so a lookup built from the identifier's spelling would not match.
        /// </summary>
        public const string LAST_BT_DEVICE = "LastBTDevice";
        public const string RECEIVE_INTO_BIN = "ReceivePOsIntoBin";
        /// <summary>
        /// Same pattern as its neighbours: the stored text is InspectionRequiredBin, which differs
        /// from the identifier in case and underscores.
        /// </summary>
        public const string INSPECTION_REQUIRED_BIN = "InspectionRequiredBin";
        public const string QUANTITY_TYPE_LIMIT = "AllowQuantityTypeLimit";
        /// <summary>
        /// From here down, each identifier and its string are spelled alike, so the identifier can
        /// be read as the stored key. For the constants above, only the quoted text counts.
        /// </summary>
        public const string SoftAPIVersionNumber = "SoftAPIVersionNumber";
        /// <summary>
        /// Like every Value, the interval is kept as text and must be parsed before use; the unit
        /// is whatever the reading code treats it as.
        /// </summary>
        public const string AutoLogoutInterval = "AutoLogoutInterval";
        public const string DisablePODueThisWeekOverdue = "DisablePODueThisWeekOverdue";
        public const string AutoPopulateSOPDespatchCounts = "AutoPopulateSOPDespatchCounts";
        public const string AllowReceiptIntoSelectedBin = "AllowReceiptIntoSelectedBin";
        public const string NCUserID = "NCUserID";
        public const string EnableMoveToButtonOnSOPDespatch = "EnableMoveToButtonOnSOPDespatch";
        public const string AllowPrintPackingList = "AllowPrintPackingList";
        public const string RestrictMultipleUsersSelectingSO = "RestrictMultipleUsersSelectingSO";
        public const string HideInfoTabOnSOPDespatch = "HideInfoTabOnSOPDespatch";
        public const string EnterNumberOfBoxesAtDespatch = "EnterNumberOfBoxesAtDespatch";
        public const string DisablePackageDimensionPrompt = "DisablePackageDimensionPrompt";
        public const string PromptBoxEntrySelectionAtDespatch = "PromptBoxEntrySelectionAtDespatch";
        public const string AllowLabelPrintingAtPutAway = "AllowLabelPrintingAtPutAway";
        /// <summary>
        /// BinScanEnforcement and BarcodeScanEnforcementStockItem are separate Key strings, so each
        /// is stored and changed in its own row.
        /// </summary>
        public const string BinScanEnforcement = "BinScanEnforcement";
        public const string BarcodeScanEnforcementStockItem = "BarcodeScanEnforcementStockItem";
        public const string AllowOverReceive = "AllowOverReceive";
        public const string AllowPicking = "AllowPicking";
        public const string AllowPacking = "AllowPacking";
        public const string AllowDespatching = "AllowDespatching";
        public const string AllowChangeBin = "AllowChangeBin";

        /// <summary>
        /// The blank line carries no meaning: these keys share one table and one space of Key text
        /// with everything above. Every string in the class is distinct, and must stay so, or two
        /// settings would land on the same rows.
        /// </summary>
        public const string AllowAddSOPLine = "AllowAddSOPLine";
        /// <summary>
        /// The four DefaultUser...Printer keys each store one value as text; as separate rows,
        /// clearing one leaves the others in place.
        /// </summary>
        public const string DefaultUserLabelPrinter = "DefaultUserLabelPrinter";
        public const string DefaultUserPackingListPrinter = "DefaultUserPackingListPrinter";
        public const string DefaultUserDespatchPrinter = "DefaultUserDespatchPrinter";
        public const string DefaultUserCourierLabelPrinter = "DefaultUserCourierLabelPrinter";
        /// <summary>
        /// Kept as text like any Value, so a numeric rate must be parsed, and text that does not
        /// parse has to be handled by the reader.
        /// </summary>
        public const string BaudRate = "BaudRate";
        /// <summary>
        /// Stored here as a Setting row, apart from the CalendarPickerStyle property that UserLogin
        /// keeps in its own table.
        /// </summary>
        public const string DatePickerStyle = "DatePickerStyle";
        
        //PickingV2
        public const string ContinuousManual = "ContinuousManual";
        /// <summary>
        /// The identifier and the stored text share the spelling Inteval. The string must stay
        /// exactly so, or rows already saved under it stop matching.
        /// </summary>
        public const string ContinuousReadInteval = "ContinuousReadInteval";
        public const string WeighingMask = "WeighingMask";
        //ObbezoLookup
        public const string IsPhaseEnabled = "IsPhaseEnabled";
        public const string IsStageEnabled = "IsStageEnabled";
        public const string IsActivityEnabled = "IsActivityEnabled";

        //WavePicking and SOP Shared
        public const string AllowStockItemScanningOnPick = "AllowStockItemScanningOnPick";
        public const string AutoSelectBinAfterStockItemScanOnPick = "AutoSelectBinAfterStockItemScanOnPick";
        public const string AutoSetPickQuantityToRequiredQuantity = "AutoSetPickQuantityToRequiredQuantity";
        public const string CustomBarcodeFormat = "CustomBarcodeFormat";
        public const string AllowPickingUnallocatedSalesOrders = "AllowPickingUnallocatedSalesOrders";
        public const string AllowPickingUnallocatedSOAllocate = "AllowPickingUnallocatedSOAllocate";
        public const string SwapUseByAndSellByDates = "SwapUseByAndSellByDates";
        public const string EnablePacking = "EnablePacking";
        public const string EnableZonePacking = "EnableZonePacking";
        public const string IgnoreEnforcementOnReceive = "IgnoreEnforcementOnReceive";
        public const string EnableSmartPicking = "EnableSmartPicking";
        public const string EnableShippingContainers = "EnableShippingContainers";

        //ManufacturingBooking
        public const string DefaultBatchNoToWONo = "DefaultBatchNoToWONo";
        public const string ReduceLineQuantitiesWhenBooking = "ReduceLineQuantitiesWhenBooking";
        public const string RemoveUnneededLinesWhenBooking = "RemoveUnneededLinesWhenBooking";
        public const string DefaultToBackFlush = "DefaultToBackFlush";
        public const string DefaultBinToUnspecified = "DefaultBinToUnspecified";
        /// <summary>
        /// The heading comments have no effect on storage: this key and the stock transfer keys
        /// below sit under the ManufacturingBooking heading but are read like any other key.
        /// </summary>
        public const string UseSOPDespatchLabelWhenPickingSO = "UseSOPDespatchLabelWhenPickingSO";
        public const string SignAtStockTransferDespatch = "SignAtStockTransferDespatch";
        public const string LockStockTransferWhileBeingAccessed = "LockStockTransferWhileBeingAccessed";
        public const string HideAddNewLinesToNewObbezoStockTransfer = "HideAddNewLinesToNewObbezoStockTransfer";
        public const string SingleStkTfrSetRequiredToBatchToAvailableQuantity = "SingleStkTfrSetRequiredToBatchToAvailableQuantity";
        public const string PrintBoxSingleLabelMessaging = "PrintBoxSingleLabelMessaging";
        //SOPDespatch
        public const string PickIntoToteCompulsory = "PickIntoToteCompulsory";
        public const string AllowDespatchSalesOrderWave = "AllowDespatchSalesOrderWave";
        public const string ShowCourierOptionAtDespatch = "ShowCourierOptionAtDespatch";
        public const string ShowDeliveryServiceFilter = "ShowDeliveryServiceFilter";
        public const string ShowPrintCourierLabelOnPick = "ShowPrintCourierLabelOnPick";
        public const string EnableClosePackages = "EnableClosePackages";
        public const string EnableLoadPackages = "EnableLoadPackages";
        public const string EnableCachedPicking = "EnableCachedPicking";
        public const string IsPromptUserToConfirmEmptyBin = "IsPromptUserToConfirmEmptyBin";
        public const string AllocateIssueToWorksOrderLine = "AllocateIssueToWorksOrderLine";
        public const string IsBackflushPromptTraceableComponents = "IsBackflushPromptTraceableComponents";
        public const string IsSelectComponentWarehouseWhenAddingBuiltItemStock = "IsSelectComponentWarehouseWhenAddingBuiltItemStock";
        public const string ForceScanOfPackageOnWave = "ForceScanOfPackageOnWave";
        public const string IsBackflushDefaultToUsualPalletQuantity = "IsBackflushDefaultToUsualPalletQuantity";

        public const string PickingSplitQuantityInUse = "PickingSplitQuantityInUse";
        //StockTransfer
        public const string StockTransferPriorityFilter = "StockTransferPriorityFilter";
        public const string StockTransferTodaySelectedFilter = "StockTransferTodaySelectedFilter";
        public const string StockTransferWarehouseFilter = "StockTransferWarehouseFilter";
        //SOPDespatch
        public const string SOPPriorityFilter = "SOPPriorityFilter";
        public const string SOPPickPackFilter = "SOPPickPackFilter";
        public const string WavePickPackFilter = "WavePickPackFilter";
        public const string SOPCountryCodeFilter = "SOPCountryCodeFilter";
        public const string SOPTodaySelectedFilter = "SOPTodaySelectedFilter";
        /// <summary>
        /// The numbered filter keys run from 1 to 20 with no gaps, each spelled as its identifier;
        /// no constant exists for a number outside that range.
        /// </summary>
        public const string SOPAnalysisCode1Filter = "SOPAnalysisCode1Filter";
        public const string SOPAnalysisCode2Filter = "SOPAnalysisCode2Filter";
        public const string SOPAnalysisCode3Filter = "SOPAnalysisCode3Filter";
        public const string SOPAnalysisCode4Filter = "SOPAnalysisCode4Filter";
        public const string SOPAnalysisCode5Filter = "SOPAnalysisCode5Filter";
        public const string SOPAnalysisCode6Filter = "SOPAnalysisCode6Filter";
        public const string SOPAnalysisCode7Filter = "SOPAnalysisCode7Filter";
        public const string SOPAnalysisCode8Filter = "SOPAnalysisCode8Filter";
        public const string SOPAnalysisCode9Filter = "SOPAnalysisCode9Filter";
        public const string SOPAnalysisCode10Filter = "SOPAnalysisCode10Filter";
        public const string SOPAnalysisCode11Filter = "SOPAnalysisCode11Filter";
        public const string SOPAnalysisCode12Filter = "SOPAnalysisCode12Filter";
        public const string SOPAnalysisCode13Filter = "SOPAnalysisCode13Filter";
        public const string SOPAnalysisCode14Filter = "SOPAnalysisCode14Filter";
        public const string SOPAnalysisCode15Filter = "SOPAnalysisCode15Filter";
        public const string SOPAnalysisCode16Filter = "SOPAnalysisCode16Filter";
        public const string SOPAnalysisCode17Filter = "SOPAnalysisCode17Filter";
        public const string SOPAnalysisCode18Filter = "SOPAnalysisCode18Filter";
        public const string SOPAnalysisCode19Filter = "SOPAnalysisCode19Filter";
        public const string SOPAnalysisCode20Filter = "SOPAnalysisCode20Filter";

        /// <summary>
        /// A second numbered run, 1 to 20, without the Filter suffix. SOPAnalysisCode1 and
        /// SOPAnalysisCode1Filter are different Key strings and therefore different rows.
        /// </summary>
        public const string SOPAnalysisCode1 = "SOPAnalysisCode1";
        public const string SOPAnalysisCode2 = "SOPAnalysisCode2";
        public const string SOPAnalysisCode3 = "SOPAnalysisCode3";
        public const string SOPAnalysisCode4 = "SOPAnalysisCode4";
        public const string SOPAnalysisCode5 = "SOPAnalysisCode5";
        public const string SOPAnalysisCode6 = "SOPAnalysisCode6";
        public const string SOPAnalysisCode7 = "SOPAnalysisCode7";
        public const string SOPAnalysisCode8 = "SOPAnalysisCode8";
        public const string SOPAnalysisCode9 = "SOPAnalysisCode9";
        public const string SOPAnalysisCode10 = "SOPAnalysisCode10";
        public const string SOPAnalysisCode11 = "SOPAnalysisCode11";
        public const string SOPAnalysisCode12 = "SOPAnalysisCode12";
        public const string SOPAnalysisCode13 = "SOPAnalysisCode13";
        public const string SOPAnalysisCode14 = "SOPAnalysisCode14";
        public const string SOPAnalysisCode15 = "SOPAnalysisCode15";
        public const string SOPAnalysisCode16 = "SOPAnalysisCode16";
        public const string SOPAnalysisCode17 = "SOPAnalysisCode17";
        public const string SOPAnalysisCode18 = "SOPAnalysisCode18";
        public const string SOPAnalysisCode19 = "SOPAnalysisCode19";
        public const string SOPAnalysisCode20 = "SOPAnalysisCode20";

        /// <summary>
        /// These keys hold single values as text like the rest; AutoConfirmPick and
        /// AutoSetPickQuantityToRequiredQuantity are separate rows and are not linked here.
        /// </summary>
        public const string AutoConfirmPick = "AutoConfirmPick";
        public const string IsDMSAvailable = "IsDMSAvailable";
        public const string ShowSerialListOnPick = "ShowSerialListOnPick";
        public const string AllowAddBarcodeAtPick = "AllowAddBarcodeAtPick";
        public const string SequentialSerialHandling = "SequentialSerialHandling";
        public const string AllocateSerials = "AllocateSerials";
        public const string IsUpdateStockOnDespatch = "IsUpdateStockOnDespatch";
        public const string IsPOPUpdateStockCostPricesOnInvoice = "IsPOPUpdateStockCostPricesOnInvoice";
        //WavePicking
        public const string SequentialWaveDespatch = "SequentialWaveDespatch";
        //PickingV2
        public const string SalesOrderSetPickToBatchAvailableQuantity = "SalesOrderSetPickToBatchAvailableQuantity";

        //Bin zone settings
        public const string PreventPickingFromPutAwayBin = "PreventPickingFromPutAwayBin";
        /// <summary>
        /// Each Prevent...Bins key is its own row, so storing a value under one leaves the other
        /// three unchanged.
        /// </summary>
        public const string PreventPickingFromInspectionBin = "PreventPickingFromInspectionBin";
        public const string PreventPickingFromBulkStorageBins = "PreventPickingFromBulkStorageBins";
        public const string PreventPickingFromReturnBins = "PreventPickingFromReturnBins";

        public const string ShowExpectedQuantityOnDynamicStocktake = "ShowExpectedQuantityOnDynamicStocktake";
        public const string StocktakePerBatch = "StocktakePerBatch";
        public const string AllowTransferDuringDynamicStocktake = "AllowTransferDuringDynamicStocktake";
        /// <summary>
        /// LastSelectedShippingContainerType and its OnTransfer variant are separate keys, so each
        /// keeps its own value.
        /// </summary>
        public const string LastSelectedShippingContainerType = "LastSelectedShippingContainerType";
        public const string LastSelectedShippingContainerTypeOnTransfer = "LastSelectedShippingContainerTypeOnTransfer";
        public const string EnableSOPZonePickingRestriction = "EnableSOPZonePickingRestriction";
        public const string IsLockSalesOrdersWhilePickingOrAmendingInSage = "IsLockSalesOrdersWhilePickingOrAmendingInSage";
        public const string IsLockSalesOrderPickSelectionWhileAmendingInSage = "IsLockSalesOrderPickSelectionWhileAmendingInSage";
        public const string IsDisableSOPDespatchCreateAWavePrompt = "IsDisableSOPDespatchCreateAWavePrompt";

        // Inspection Settings
        public const string IsInspectionPromptForFailedBin          = "IsInspectionPromptForFailedBin";
        /// <summary>
        /// InspectionFailedWarehouseName and InspectionFailedWarehouseID are separate rows, so
        /// whoever writes one must write the other to keep the pair in step. The ID is kept as text
        /// and has to be parsed on read.
        /// </summary>
        public const string InspectionFailedWarehouseName = "InspectionFailedWarehouseName";
        public const string InspectionFailedWarehouseID = "InspectionFailedWarehouseID";
        public const string InspectionFailedBinName = "InspectionFailedBinName";
        public const string IsEnableContainerLoadingManagement = "IsEnableContainerLoadingManagement";

        /// <summary>
        /// The Mfg prefix is part of the stored text, so these three keys read back only under
        /// these exact strings.
        /// </summary>
        public const string MfgIsAllowBookinBeforeIssue = "MfgIsAllowBookinBeforeIssue";
        public const string MfgIsEditFinishedItemQuantityOnBook = "MfgIsEditFinishedItemQuantityOnBook";
        public const string MfgIsUseSageSOPStockFulfilmentSetting = "MfgIsUseSageSOPStockFulfilmentSetting";

        // Obbezo Permissions        
        public const string AccessAddStock                  = "AccessAddStock";
        /// <summary>
        /// Permission keys share the table with the settings above and differ from them only in Key
        /// text. Each string matches its identifier, and the extra spaces before the equals signs
        /// are layout only.
        /// </summary>
        public const string AccessInternalIssue             = "AccessInternalIssue";
        public const string AccessJobIssue                  = "AccessJobIssue";
        public const string AccessKitting                   = "AccessKitting";
        public const string AccessPOP                       = "AccessPOP";
        public const string AccessContainers                = "AccessContainers";
        public const string AccessPutAway                   = "AccessPutAway";
        /// <summary>
        /// InspectStock has no Access prefix in either identifier or text, so anything that picks
        /// out permission keys by that prefix would skip it.
        /// </summary>
        public const string InspectStock                    = "InspectStock";
        public const string AccessSOP                       = "AccessSOP";
        public const string AccessTilted                    = "AccessTilted";
        public const string AccessWavePick                  = "AccessWavePick";
        public const string AccessWavePack                  = "AccessWavePack";
        public const string AccessTotePack                  = "AccessTotePack";
        public const string AccessStocktake                 = "AccessStocktake";
        public const string AccessDynamicStocktake          = "AccessDynamicStocktake";
        public const string AccessWOP                       = "AccessWOP";
        public const string AccessWOPPicking                = "AccessWOPPicking";
        public const string AccessWOPIssue                  = "AccessWOPIssue";
        public const string AccessWOPBooking                = "AccessWOPBooking";
        /// <summary>
        /// AccessWOPWeighingScales and the later AccessWeighingScales are different Key strings, so
        /// they are two separate permission rows.
        /// </summary>
        public const string AccessWOPWeighingScales         = "AccessWOPWeighingScales";
        public const string AccessWOPBackflush              = "AccessWOPBackflush";
        public const string AccessStockTransferDespatch     = "AccessStockTransferDespatch";
        public const string AccessStockTransferReceipt      = "AccessStockTransferReceipt";
        public const string AccessStockTransfer         = "AccessStockTransfer";
        public const string AccessSOPReturns            = "AccessSOPReturns";
        public const string AccessPOPDespatch           = "AccessPOPDespatch";
        public const string AccessWriteOffStock         = "AccessWriteOffStock";
        public const string AccessReplenishment         = "AccessReplenishment";
        public const string AccessVanPacker         = "AccessVanPacker";
        public const string AccessVanPicker         = "AccessVanPicker";
        public const string AccessHireTransfer      = "AccessHireTransfer";
        public const string AccessDespatchPackages      = "AccessDespatchPackages";
        public const string AccessSOPDespatchPOD      = "AccessSOPDespatchPOD";
        public const string AccessWeighingScales = "AccessWeighingScales";
        public const string AccessMultiItemTransfer = "AccessMultiItemTransfer";
        public const string AccessSingleItemTransfer = "AccessSingleItemTransfer";
        public const string AccessWarehouseTransfer = "AccessWarehouseTransfer";

        /// <summary>
        /// sqlite-net fills this from the table's auto-increment counter on insert. A new Setting
        /// holds 0 until then, and rows are told apart by ID, not by Key.
        /// </summary>
        [AutoIncrement][PrimaryKey]
        public int ID { get; set; }
        /// <summary>
        /// Holds one of the constant strings above, compared as exact text. It has no Unique or
        /// Indexed attribute, so the table accepts two rows with the same Key, and a lookup must
        /// settle which one wins.
        /// </summary>
        public string Key { get; set; }
        /// <summary>
        /// Every value is text whatever it means, so flags, numbers and IDs are converted by the
        /// code that reads or writes them, and both sides must use the same format. A missing row
        /// and a null Value are different cases.
        /// </summary>
        public string Value { get; set; }
    }
}
