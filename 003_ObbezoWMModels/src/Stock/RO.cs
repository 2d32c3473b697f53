/*
 * Constant names of ReceiveListItem properties, used when that class raises its change
 * notifications. Each value comes from nameof, so it always equals the property's simple name.
 * Renaming a property through the IDE updates the constant, and removing the property stops the
 * build. Because they are const, the values can also appear in switch cases and attribute
 * arguments.
 */
namespace Obbezo.WM.Models.Stock
{
    /// <summary>
    /// Names of the ReceiveListItem properties it raises changes for.
    /// </summary>
    public static class RO
    {
        /// <summary>
        /// nameof gives only the last identifier, so this constant is
        /// "AllowAttributeInputFromStockItem" and not
        /// "ReceiveListItem.AllowAttributeInputFromStockItem". That matches the property name a
        /// binding listens for.
        /// </summary>
        public const string AllowAttributeInputFromStockItem = nameof(ReceiveListItem.AllowAttributeInputFromStockItem);
        public const string AllowDefaultAttributeInputFromStockItem = nameof(ReceiveListItem.AllowDefaultAttributeInputFromStockItem);
        public const string AlternateReference = nameof(ReceiveListItem.AlternateReference);
        public const string BoxSecondReference = nameof(ReceiveListItem.BoxSecondReference);
        public const string BoxVisible = nameof(ReceiveListItem.BoxVisible);
        public const string CanExceedExpectedQuantity = nameof(ReceiveListItem.CanExceedExpectedQuantity);
        /// <summary>
        /// POPOrderReturnLine.IncreaseQuantityAllowed reads CanIncreaseQuantity and
        /// ExpectedQuantity, so changes to either of them affect that derived value.
        /// </summary>
        public const string CanIncreaseQuantity = nameof(ReceiveListItem.CanIncreaseQuantity);
        public const string CanReceive = nameof(ReceiveListItem.CanReceive);
        public const string Code = nameof(ReceiveListItem.Code);
        public const string Description = nameof(ReceiveListItem.Description);
        public const string ExpectedQuantity = nameof(ReceiveListItem.ExpectedQuantity);
        /// <summary>
        /// POPOrderReturnLine exposes ForeignID as its POPOrderReturnLineID, so a change to
        /// ForeignID also changes that line's ID.
        /// </summary>
        public const string ForeignID = nameof(ReceiveListItem.ForeignID);
        public const string FunctionType = nameof(ReceiveListItem.FunctionType);
        public const string GoodsType = nameof(ReceiveListItem.GoodsType);
        public const string HasAttributes = nameof(ReceiveListItem.HasAttributes);
        public const string InspectionRequiredWhenReceive = nameof(ReceiveListItem.InspectionRequiredWhenReceive);
        public const string IsLabelRequiredPerBatch = nameof(ReceiveListItem.IsLabelRequiredPerBatch);
        public const string IsLimitToExpectedQuantity = nameof(ReceiveListItem.IsLimitToExpectedQuantity);
        public const string ItemNameOrDescription = nameof(ReceiveListItem.ItemNameOrDescription);
        public const string JobID = nameof(ReceiveListItem.JobID);
        public const string JobNumber = nameof(ReceiveListItem.JobNumber);
        public const string LabelQuantityOnGoodsReceived = nameof(ReceiveListItem.LabelQuantityOnGoodsReceived);
        public const string Labels = nameof(ReceiveListItem.Labels);
        public const string ObbezoDistContainerID = nameof(ReceiveListItem.ObbezoDistContainerID);
        public const string ObbezoWABBoxIDs = nameof(ReceiveListItem.ObbezoWABBoxIDs);
        /// <summary>
        /// POPOrderReturnLine returns this list again as POPOrderReturnLineIDList.
        /// </summary>
        public const string POPOrderReturnLineIDs = nameof(ReceiveListItem.POPOrderReturnLineIDs);
        public const string PackageNumber = nameof(ReceiveListItem.PackageNumber);
        /// <summary>
        /// The entries are in ordinal order, with upper case before lower case. That is why
        /// PreAllocationsExist comes before PreallocationTypeList, and PrintLabels before
        /// PrintedLabelQuantity.
        /// </summary>
        public const string PreAllocationsExist = nameof(ReceiveListItem.PreAllocationsExist);
        public const string PreallocationTypeList = nameof(ReceiveListItem.PreallocationTypeList);
        public const string Preallocations = nameof(ReceiveListItem.Preallocations);
        public const string PrintLabels = nameof(ReceiveListItem.PrintLabels);
        public const string PrintedLabelQuantity = nameof(ReceiveListItem.PrintedLabelQuantity);
        public const string QuantityForContainer = nameof(ReceiveListItem.QuantityForContainer);
        public const string ReceiptType = nameof(ReceiveListItem.ReceiptType);
        public const string SellByDate = nameof(ReceiveListItem.SellByDate);
        public const string ShowCurrentStockQuantityFigure = nameof(ReceiveListItem.ShowCurrentStockQuantityFigure);
        public const string ShowQuantityAllocatedFigure = nameof(ReceiveListItem.ShowQuantityAllocatedFigure);
        public const string ShowQuantityPickedFigure = nameof(ReceiveListItem.ShowQuantityPickedFigure);
        public const string SingleLabel = nameof(ReceiveListItem.SingleLabel);
        public const string StockUnitExpectedQuantity = nameof(ReceiveListItem.StockUnitExpectedQuantity);
        public const string TraceItemBatchAttributes = nameof(ReceiveListItem.TraceItemBatchAttributes);
        public const string Type = nameof(ReceiveListItem.Type);
        /// <summary>
        /// The last of the 43 constants. A new entry keeps the ordinal order and must name an
        /// existing ReceiveListItem property, or nameof will not compile.
        /// </summary>
        public const string UseByDate = nameof(ReceiveListItem.UseByDate);
    }
}
