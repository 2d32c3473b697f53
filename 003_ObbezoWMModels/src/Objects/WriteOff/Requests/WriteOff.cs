/*
 * Extends a bin-item selection into a write-off. It adds a warehouse, a category, a date and two
 * references, and it gates quantity changes and posting on having both a stock item and a bin
 * item. Change notification does the wiring: the object listens to its own PropertyChanged and
 * re-raises the properties that depend on what changed. The header constructor copies the shared
 * header values, so several write-offs can share one category, date and references.
 */
using System.Runtime.Serialization;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Objects.WriteOff.Requests
{
    using System;
    using System.ComponentModel;


    [DataContract]
    public class WriteOff : BinItemSelection
    {
        private long _warehouseId;
        private WriteOffCategory _writeOffCategory;
        private DateTime _writeOffDate;
        private string _reference;
        private string _secondReference;

        public bool IsWriteOff => true;

        

        /// <summary>
        /// Chains through the item constructor so that the self-subscription below is always
        /// attached.
        /// </summary>
        public WriteOff()
            :this(null, null)
        {
        }

        /// <summary>
        /// The header must not be null. WarehouseID is not copied, and each assignment raises its
        /// own change notification.
        /// </summary>
        public WriteOff(WriteOffHeader header)
            :this(null,null)
        {
            WriteOffCategory = header.WriteOffCategory;
            WriteOffDate = header.WriteOffDate;
            Reference = header.Reference;
            SecondReference = header.SecondReference;
        }

        public WriteOff(StockItem item, BinItem binItem)
            :base(item, binItem)
        {
            // Listens to its own events so that derived properties are refreshed when base-class
            // inputs change.
            PropertyChanged += WriteOff_PropertyChanged;
        }

        /// <summary>
        /// When we display allocated serials , this is the validation type we use
        /// </summary>
        public override StockQuantityRecord.AllocatedSerialValidationTypes AllocatedSerialValidationType 
            => StockQuantityRecord.AllocatedSerialValidationTypes.MustBeFree;

        /// <summary>
        /// A change to StockItem, QuantitySelected or BinItem may alter StockItemSelected and
        /// CanPost, so both are re-raised for bound views.
        /// </summary>
        void WriteOff_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(StockItem) || e.PropertyName == nameof(QuantitySelected) || e.PropertyName == nameof(BinItem))
            {
                OnPropertyChanged(nameof(StockItemSelected));
                OnPropertyChanged(nameof(CanPost));
            }

            // IsWriteOff is constant, but it is re-announced whenever Action changes.
            if (e.PropertyName == nameof(Action))
            {
                OnPropertyChanged(nameof(IsWriteOff));
            }
        }


        [DataMember]
        public long WarehouseID
        {
            get => _warehouseId;

            set
            {
                // Returning on an equal value stops redundant PropertyChanged events.
                if (_warehouseId == value)
                {
                    return;
                }

                _warehouseId = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Derived from the category: it is 0 when no category is set and has no setter.
        /// </summary>
        [DataMember]
        public long WriteOffCategoryID {
            get {
                if (WriteOffCategory != null)
                {
                    return WriteOffCategory.WriteOffCategoryID;
                }

                return 0;
            }
        }

        [DataMember]
        public WriteOffCategory WriteOffCategory
        {
            get => _writeOffCategory;

            set
            {
                // The static object.Equals handles a null on either side.
                if (Equals(_writeOffCategory, value))
                {
                    return;
                }

                _writeOffCategory = value;
                // Announces the derived ID as well, since it changes with the category.
                OnPropertyChanged(nameof(WriteOffCategoryID));
                OnPropertyChanged(nameof(WriteOffCategory));
            }
        }

        [DataMember]
        public DateTime WriteOffDate
        {
            get => _writeOffDate;

            set
            {
                if (_writeOffDate.Equals(value))
                {
                    return;
                }

                _writeOffDate = value;
                OnPropertyChanged();
            }
        }

        [DataMember]
        public string Reference
        {
            get => _reference;

            set
            {
                if (_reference == value)
                {
                    return;
                }

                _reference = value;
                OnPropertyChanged();
            }
        }

        [DataMember]
        public string SecondReference
        {
            get => _secondReference;

            set
            {
                if (_secondReference == value)
                {
                    return;
                }

                _secondReference = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Quantity cannot rise until both items are chosen. After that, the base-class rule
        /// decides.
        /// </summary>
        public override bool CanIncreaseQuantity
        {
            get
            {
                if (BinItem == null || StockItem == null)
                {
                    return false;
                }

                return base.CanIncreaseQuantity;
            }
        }

        /// <summary>
        /// Mirrors CanIncreaseQuantity for decreases.
        /// </summary>
        protected override bool CanDecreaseQuantity()
        {
            if (BinItem == null || StockItem == null)
            {
                return false;
            }

            return base.CanDecreaseQuantity();
        }

        public bool CanPost
        {
            get
            {
                // The selected quantity must be positive and no more than the requested quantity.
                // For example, with 5 requested, 3 passes while 0 or 6 fail.
                if (QuantitySelected <=0 || QuantityRequested < QuantitySelected)
                {
                    return false;
                }

                if (BinItem == null || StockItem == null)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Clears both items before the selection and the requested stock-unit quantity. Each step
        /// goes through a setter, so views are notified.
        /// </summary>
        public void Reset()
        {
            BinItem = null;
            StockItem = null;
            ClearSelected();
            StockUnitQuantityRequested=0;
        }
    }
}
