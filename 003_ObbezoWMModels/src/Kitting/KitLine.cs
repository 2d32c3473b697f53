/*
 * A kit component line: a BinItemSelection plus a KitLineID. KitLineID is serialized as a
 * DataMember and raises change notification only when its value really changes.
 */
using System.Runtime.Serialization;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Kitting
{
    [DataContract]
    public class KitLine : BinItemSelection
    {
        public KitLine() : base(null, null)
        {
        }

        public KitLine(StockItem oStockitem, BinItem oBinItem) : base(oStockitem, oBinItem)
        {
        }

        private long _kitLineID;
        [DataMember]
        public long KitLineID
        {
            get => _kitLineID;
            set
            {
                if (_kitLineID == value) return;

                _kitLineID = value;
                OnPropertyChanged();
            }
        }
    }
}
