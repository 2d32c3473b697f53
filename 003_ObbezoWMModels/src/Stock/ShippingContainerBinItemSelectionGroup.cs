/*
 * A bin item selection group that represents a shipping container. Its code and name both come
 * from BoxNumber, it always reports that quantity cannot be increased, and its icon follows the
 * container type. ContentsList renders the selections as a short text summary, and a search
 * predicate matches the filter against the group's text and its stock item's text.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Obbezo.WM.Models.Stock
{
    public class ShippingContainerBinItemSelectionGroup : BinItemSelectionGroup, ISearchable<BinItemSelectionGroup>
    {
        public override string ItemCode
        {
            get
            {
                return BoxNumber;
            }
        }
        public override string ItemName
        {
            get
            {
                return BoxNumber;
            }
        }
        public override bool CanIncreaseQuantity
        {
            get
            {
                return false;
            }
        }
        private ShippingContainerType shippingContainerType;
        public ShippingContainerType ShippingContainerType
        {
            get
            {
                return shippingContainerType;
            }
            // Changing the type also notifies ShippingContainerIcon, because that getter is
            // derived from this value.
            set
            {
                if (shippingContainerType != value)
                {
                    shippingContainerType = value;
                    OnPropertyChanged(nameof(ShippingContainerIcon));
                    OnPropertyChanged(nameof(ShippingContainerType));
                }
            }
        }
        public string ContentsList
        {
            get
            {
                // Each selection is shown as "code (qty)" with format "0.#", so 3 shows as "3" and
                // 2.5 as "2.5". With more than five entries, the first five are kept and a line
                // such as " + 3 more" is added (for eight). Null or empty Selections give "-".
                if (Selections != null)
                {
                    var _contentsList = from c in Selections select string.Format("{0} ({1})", c.ItemCode, c.QuantitySelected.ToString("0.#"));
                    if (_contentsList.Count() > 5)
                    {
                        return string.Concat(string.Join(Environment.NewLine, _contentsList.Take(5).ToArray()), $"{Environment.NewLine} + {_contentsList.Count() - 5} more");
                    }
                    else if (_contentsList.Count() == 0)
                    {
                        return "-";
                    }
                    else
                    {
                        return string.Join(Environment.NewLine, _contentsList.ToArray());
                    }
                }
                else
                {
                    return "-";
                }
            }
        }
        public override string ShippingContainerIcon
        {
            get
            {
                return MaterialIcons.ShippingConainterIcon(ShippingContainerType);
            }
        }
        public ShippingContainerBinItemSelectionGroup(List<BinItemSelection> selections) : base(selections)
        {
            // Takes the container type from the first selection. An empty list falls back to the
            // enum's default value.
            ShippingContainerType = selections.FirstOrDefault()?.ShippingContainerType ?? default(ShippingContainerType);
        }
        public ShippingContainerBinItemSelectionGroup(List<BinItemSelection> selections, ShippingContainerType shippingContainerType) : base(selections)
        {
            ShippingContainerType = shippingContainerType;
        }
        [JsonIgnore]
        public override Func<BinItemSelectionGroup, string, bool> SearchFunction
        {
            get
            {
                // Checks ItemCode, ItemName, StockItem.ItemName and StockItem.ItemCode in turn,
                // ignoring case and treating null text as empty, and returns true at the first
                // match. The parameter c can be any BinItemSelectionGroup, so its ItemCode is
                // BoxNumber only when it is this type.
                return new Func<BinItemSelectionGroup, string, bool>((c, filter) =>
                {
                    if (!(c.ItemCode ?? "").Contains(filter, StringComparison.OrdinalIgnoreCase))
                    {
                        if (!(c.ItemName ?? "").Contains(filter, StringComparison.OrdinalIgnoreCase))
                        {
                            if (!(c.StockItem.ItemName ?? "").Contains(filter, StringComparison.OrdinalIgnoreCase))
                            {
                                return (c.StockItem.ItemCode ?? "").Contains(filter, StringComparison.OrdinalIgnoreCase);
                            }
                        }
                    }
                    return true;
                });
            }
        }
    }
}
