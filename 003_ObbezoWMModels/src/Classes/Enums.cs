
/*
 * Declares the enumerations the models use for stock-entry modes, bin priorities, pick and
 * allocation states, container and delivery kinds, list reasons and operation results. Many mix
 * explicit and implicit values: a member with no number takes the previous member's value plus
 * one, so inserting a member renumbers every later one.
 */
namespace Obbezo.WM.Models.Classes.Enums
{
    public enum AddStockMode
    {
        AddStock = 0,
        Backflush = 1,
        BuildKit = 2,
        DynamicStocktake = 3,
        WorksOrderBook = 4,
        /// <summary>
        /// From here on members have no explicit value and continue from 4, so AddFoundItem is 5
        /// and Standard is 10.
        /// </summary>
        AddFoundItem,
        BookIn,
        BookInFromWOPPurWOEntry,
        ManufacturingBackFlush,
        Navigation,
        Standard
    }

    public enum AllocatedStatus
    {
        None,
        Part,
        Full
    }

    public enum BarcodeScanEnforcementOptions
    {
        NoEnforcement = 0,
        Encourage = 1,
        Enforced = 2
    }
    /// <summary>
    /// Values start at 1, so default(BinAllocationPriority), which is 0, matches no member; the
    /// unnumbered tail continues at 10.
    /// </summary>
    public enum BinAllocationPriority
    {
        ReturnsBin = 1,
        DefaultBin = 2,
        Overflow = 3,
        Other4 = 4,
        Other5 = 5,
        PutAway = 6,
        InspectionBin = 7,
        PickBin = 8,
        BulkStorage = 9,
        CreatedLocationStandardIssue,
        DESIGNATED,
        NominatedReceiptsInspectionBin,
        Tomorrow
    }

    public enum BoxForeignType // Do not change the order of these enums
    {
        SOPOrderReturn = 0,
        StockTransfer = 1,
        None = 99,
        /// <summary>
        /// NoneSpecified follows None = 99, so the unnumbered tail runs from 100 to 105.
        /// </summary>
        NoneSpecified,
        SOP,
        SOPReturn,
        SOP_RETURN,
        SalesOrder,
        Unknown
    }

    public enum DeliveryServiceType
    {
        None = 0,
        RoyalMail = 1,
        DPD = 2,
        RoyalMailClickAndDrop = 3,
        DPDLocal = 4,
        Renlelin = 5,
        /// <summary>
        /// Takes 6, one after the explicit 5.
        /// </summary>
        RenleLinAccount
    }

    public enum PickStates
    {
        Unpicked,
        Partial,
        Picked,
        Packed,
        PartPacked,
        OutOfStock,
        Reallocated
    }

    /// <summary>
    /// Holds the same nine members as BinAllocationPriority's numbered ones but numbers them
    /// differently (BulkStorage is 1 here and 9 there, ReturnsBin the reverse), so casting between
    /// the two by value changes the member.
    /// </summary>
    public enum SmartPickingBinAllocationPriority
    {
        BulkStorage = 1,
        Other4 = 2,
        Other5 = 3,
        Overflow = 4,
        DefaultBin = 5,
        PutAway = 6,
        InspectionBin = 7,
        PickBin = 8,
        ReturnsBin = 9
    }

    public enum SOPSelectionMode
    {
        Standard = 0,
        AmendDespatch = 1,
        WeighingScales = 2,
        SOPDespatchPOD = 3
    }

    public enum STKShelfLifeType
    {
        Day,
        Week,
        Month,
        Year
    }

    public enum ShippingContainerType // Do not change the order of these enums
    {
        Bag = 0,
        Box = 1,
        Pallet = 2,
        Container = 3,
        Vehicle = 4,
        Tote = 5,
        None = 99,
        /// <summary>
        /// Any follows None = 99, so the unnumbered members run from 100 (Any) to 117 (Wildcard).
        /// </summary>
        Any,
        Boat,
        Courier,
        GoodsInTote,
        Manifest,
        NotAContainer,
        OSD,
        OrderPick,
        Package,
        Palletway,
        Sack,
        SalesOrderBox,
        Trailer,
        UnBoxed,
        Undefined,
        Unknown,
        Unspecified,
        Wildcard
    }

    /// <summary>
    /// Its values 0 to 5 line up one for one with ShippingContainerType's Bag to Tote; it has no
    /// counterpart for None or the unnumbered members.
    /// </summary>
    public enum ShippingContainerTypePlural // Do not change the order of these enums
    {
        Bags = 0,
        Boxes = 1,
        Pallets = 2,
        Containers = 3,
        Vehicles = 4,
        Totes = 5
    }

    public enum StockAttributeMode
    {
        Other = 0,
        AddStock,
        AmendWOFI,
        ReceivePO,
        ViewOnly,
        Edit,
        Entry,
        ExpiryDate,
        PickAdjust,
        PickingMode,
        Recieve,
        SerialEntry,
        TraceableAttributes
    }

    public enum StockListReason
    {
        // Please update the GetStockListReasonText if tou make changes to this enum
        Putaway = 0,
        Enquiry = 1,
        Inspection = 2,
        StockTransfer = 3,
        PutBack = 4,
        Replenishment = 5,
        WarehouseToWarehouseStockTransfer = 6,
        WavePutAway = 7,
        SingleItemStockTransfer = 8,
        WorksOrderUnissue = 9,
        Reconcile = 10,
        /// <summary>
        /// Continues from Reconcile = 10, so this member is 11, and PutAway, a separate member from
        /// Putaway = 0, is 28.
        /// </summary>
        AllocationTransferProductRecall,
        CrossWarehouseTransfer,
        Default,
        FGStockManaged,
        FGStockNonManaged,
        GoodsIn,
        GoodsInList,
        HandlingUnitEnquiry,
        InspectionRequired,
        InventoryMove,
        ItemEnquiry,
        JobOut,
        Location,
        None,
        Normal,
        POReceiveOffline,
        Picking,
        PutAway,
        PutAwayList,
        Replenish,
        ScanForInspection,
        StockItem,
        Stock_Adjustment,
        Transfer,
        TransferCreateOffline,
        TransferList,
        Unknown,
        ViewingStockBin,
        WarehouseTransfer,
        WarehouseTransferMulti,
        WaveByStockItem,
        WavePutAwayTask,
        WorksOrder,
        WorksOrderPutBack,
        /// <summary>
        /// An alias sharing the value 9 with WorksOrderUnissue, so the two compare equal and
        /// converting 9 to text may give either name.
        /// </summary>
        UnIssueWorksOrder = WorksOrderUnissue
    }

    public enum SuccessResult
    {
        /// <summary>
        /// Starts at 1, so an unassigned SuccessResult holds 0, which names no member.
        /// </summary>
        NoDespatchNote = 1,
        Success = 2,
        NoInvoice = 3,
        ProblemWithMessageService = 4,
        Error = 5,
        SuccessWithWarning = 6
    }
}
