/*
 * Holds one TCM attribute value and supports binding through INotifyPropertyChanged; it can also
 * be backed by a pick list of AttributeListValue items. Assigning AttributeValue converts the text
 * into the typed copy chosen by AttributeDataType, compared with the .NET full type name while
 * ignoring case, so AttributeDataType must be set first. IsAttributeList is derived from
 * ObbezoTCMAttributeListID, and that ID's setter raises notification for both. Each setter returns
 * early when the value has not changed, so listeners see only real changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SQLite;

namespace Obbezo.WM.Models.TCM
{
    public class ObbezoTCMAttribute : INotifyPropertyChanged
    {
        private long _obbezoTCMTaskAtrributeID;

        /// <summary>
        /// Backing field for ObbezoTCMAttributeID, declared further down.
        /// </summary>
        private long _obbezoTCMAttributeID;




        private long _obbezoTCMTaskID;



        /// <summary>
        /// Any value other than 0 or long.MinValue marks the attribute as list-backed through
        /// IsAttributeList.
        /// </summary>
        private long _obbezoTCMAttributeListID;




        private string _attributeValue;
        public string AttributeValue
        {
            get { return _attributeValue; }
            set
            {
                // The comparison is ordinal, so a change in case only, such as "yes" to "Yes",
                // still converts and notifies.
                if (string.Equals(_attributeValue, value, StringComparison.Ordinal)) return;

                _attributeValue = value;

                // With no data type set, only the raw text is stored and none of the typed copies
                // change.
                if(AttributeDataType != null)
                {
                    // Matches "System.String" in any case. The string copy is taken even for null
                    // or empty text, so clearing AttributeValue clears it too.
                    if (AttributeDataType.ToUpper() == typeof(System.String).FullName.ToUpper())
                    {
                        AttributeValueString = value;
                    }
                    // Null or empty text leaves the decimal copy at its previous value. The
                    // conversion uses the current culture, so "1,5" and "1.5" can read differently
                    // by locale. Text that cannot be parsed throws FormatException after
                    // _attributeValue is already stored, and no notification for AttributeValue is
                    // raised.
                    if(!string.IsNullOrEmpty(value)&& AttributeDataType.ToUpper() == typeof(decimal).FullName.ToUpper())
                    {
                        AttributeValueDecimal = Convert.ToDecimal(value);
                    }
                    // With "System.Int32", "42" sets AttributeValueInteger to 42, while "4.5" or
                    // "abc" throws FormatException.
                    if (!string.IsNullOrEmpty(value) && AttributeDataType.ToUpper() == typeof(int).FullName.ToUpper())
                    {
                        AttributeValueInteger = Convert.ToInt32(value);
                    }
                    // The date text is parsed with the current culture, so day and month order
                    // follow the device locale.
                    if (!string.IsNullOrEmpty(value) && AttributeDataType.ToUpper() == typeof(DateTime).FullName.ToUpper())
                    {
                        AttributeValueDateTime = Convert.ToDateTime(value);
                    }
                    // Accepts "true" or "false" in any case, with surrounding whitespace; "1" or
                    // "yes" throws FormatException.
                    if (!string.IsNullOrEmpty(value) && AttributeDataType.ToUpper() == typeof(bool).FullName.ToUpper())
                    {
                        AttributeValueBool = Convert.ToBoolean(value);
                    }
                }
                // This is raised after any typed copy has raised its own notification.
                OnPropertyChanged();

            }
        }

        private string _attributeValueString;
        public string AttributeValueString
        {
            get { return _attributeValueString; }
            set
            {
                if (string.Equals(_attributeValueString, value, StringComparison.Ordinal)) return;

                _attributeValueString = value;
                OnPropertyChanged();

            }
        }

        private DateTime _attributeValueDateTime;
        public DateTime AttributeValueDateTime
        {
            get { return _attributeValueDateTime; }
            set
            {
                // DateTime.Equals compares ticks only, so a change only in Kind does not notify.
                if (DateTime.Equals(_attributeValueDateTime, value)) return;

                _attributeValueDateTime = value;
                OnPropertyChanged();

            }
        }

        private int _attributeValueInteger;
        public int AttributeValueInteger
        {
            get { return _attributeValueInteger; }
            set
            {
                if (_attributeValueInteger == value) return;

                _attributeValueInteger = value;
                OnPropertyChanged();

            }
        }

        private decimal _attributeValueDecimal;
        public decimal AttributeValueDecimal
        {
            get { return _attributeValueDecimal; }
            set
            {
                // Decimal equality is by value, so 2.0 and 2.00 count as the same and do not
                // notify.
                if (decimal.Equals(_attributeValueDecimal, value)) return;

                _attributeValueDecimal = value;
                OnPropertyChanged();

            }
        }

        private bool _attributeValueBool;
        public bool AttributeValueBool
        {
            get { return _attributeValueBool; }
            set
            {
                if (_attributeValueBool == value) return;

                _attributeValueBool = value;
                OnPropertyChanged();

            }
        }

        private string _attributeFriendlyName;
        public string AttributeFriendlyName
        {
            get { return _attributeFriendlyName; }
            set
            {
                if (string.Equals(_attributeFriendlyName, value, StringComparison.Ordinal)) return;

                _attributeFriendlyName = value;
                OnPropertyChanged();

            }
        }

        private string _attributeName;
        public string AttributeName
        {
            get { return _attributeName; }
            set
            {
                if (string.Equals(_attributeName, value, StringComparison.Ordinal)) return;

                _attributeName = value;
                OnPropertyChanged();

            }
        }
        private string _attributeDataType;
        public string AttributeDataType
        {
            get { return _attributeDataType; }
            set
            {
                // Changing the type does not convert the current AttributeValue again; set
                // AttributeValue afterwards to refresh the typed copies.
                if (string.Equals(_attributeDataType, value, StringComparison.Ordinal)) return;

                _attributeDataType = value;
                OnPropertyChanged();

            }
        }

        public long ObbezoTCMAttributeID
        {
            get { return _obbezoTCMAttributeID; }
            set
            {
                if (_obbezoTCMAttributeID == value) return;

                _obbezoTCMAttributeID = value;
                OnPropertyChanged();
            }
        }

        public long ObbezoTCMAttributeListID
        {
            get { return _obbezoTCMAttributeListID; }
            set
            {
                if (_obbezoTCMAttributeListID == value) return;

                _obbezoTCMAttributeListID = value;
                // IsAttributeList is computed and has no setter of its own, so it is announced
                // here; without this, bound views would keep showing its old value. For example,
                // going from 0 to 7 flips it from false to true.
                OnPropertyChanged(nameof(IsAttributeList));
                OnPropertyChanged();
            }
        }

        private List<AttributeListValue> _attributeListValues;
        public List<AttributeListValue> AttributeListValues
        {
            get { return _attributeListValues; }
            set
            {
                // For List, Equals compares references. Assigning a new list with the same items
                // therefore still notifies, while adding to or removing from the current list
                // raises nothing.
                if (Equals(_attributeListValues, value)) return;

                _attributeListValues = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Both 0 and long.MinValue mean no list; for example, an ID of 7 gives true and 0 gives
        /// false.
        /// </summary>
        public bool IsAttributeList => ObbezoTCMAttributeListID != long.MinValue && ObbezoTCMAttributeListID != 0;

        #region INotify Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when none is passed, as in every
        /// setter here except the IsAttributeList call.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }

}
