/*
 * Holds one selectable value of a TCM attribute list and supports binding through
 * INotifyPropertyChanged. Assigning ListValue also fills the typed copy that matches
 * AttributeDataType: string, decimal, int, DateTime or bool. The type is chosen by comparing
 * AttributeDataType with the .NET full type name, ignoring case. Because the type is read only at
 * the moment ListValue is set, AttributeDataType must be assigned first; changing it later does
 * not convert again. Every setter returns early on an unchanged value, so PropertyChanged fires
 * only on real changes.
 */
using System;
using System.ComponentModel;
using SQLite;

namespace Obbezo.WM.Models.TCM
{ 
    public class AttributeListValue : INotifyPropertyChanged
    {
        private long _obbezoTCMAttributeListValueID;
        public long ObbezoTCMAttributeListValueID
        {
            get { return _obbezoTCMAttributeListValueID; }
            set
            {
                if (_obbezoTCMAttributeListValueID == value) return;

                _obbezoTCMAttributeListValueID = value;
                OnPropertyChanged();
            }
        }

        private long _obbezoTCMAttributeListID;
        public long ObbezoTCMAttributeListID
        {
            get { return _obbezoTCMAttributeListID; }
            set
            {
                if (_obbezoTCMAttributeListID == value) return;

                _obbezoTCMAttributeListID = value;
                OnPropertyChanged();
            }
        }

        private string _listValue;
        public string ListValue
        {
            get { return _listValue; }
            set
            {
                // The comparison is ordinal, so "yes" to "Yes" counts as a change, while assigning
                // identical text skips both conversion and notification.
                if (string.Equals(_listValue, value, StringComparison.Ordinal)) return;

                _listValue = value;

                // With no data type set, only the raw text is kept and no typed copy changes.
                if (AttributeDataType != null)
                {
                    // Matches "System.String" in any case, such as "system.string". The string
                    // copy is taken even for null or empty text, so it can be cleared this way.
                    if (AttributeDataType.ToUpper() == typeof(System.String).FullName.ToUpper())
                    {
                        ListValueString = value;
                    }
                    // The typed conversions skip null or empty text, which leaves the previous
                    // typed value in place. Convert.ToDecimal uses the current culture. On text
                    // like "abc" it throws FormatException after _listValue is already stored, and
                    // then PropertyChanged for ListValue is not raised.
                    if (!string.IsNullOrEmpty(value) && AttributeDataType.ToUpper() == typeof(decimal).FullName.ToUpper())
                    {
                        ListValueDecimal = Convert.ToDecimal(value);
                    }
                    // With "System.Int32", "42" sets ListValueInteger to 42, while "4.5" throws
                    // FormatException.
                    if (!string.IsNullOrEmpty(value) && AttributeDataType.ToUpper() == typeof(int).FullName.ToUpper())
                    {
                        ListValueInteger = Convert.ToInt32(value);
                    }
                    // The date text is parsed with the current culture, so "03/04/2024" yields a
                    // different month depending on locale.
                    if (!string.IsNullOrEmpty(value) && AttributeDataType.ToUpper() == typeof(DateTime).FullName.ToUpper())
                    {
                        ListValueDateTime = Convert.ToDateTime(value);
                    }
                    // Convert.ToBoolean accepts "true" or "false" in any case, with surrounding
                    // whitespace; text such as "1" throws FormatException.
                    if (!string.IsNullOrEmpty(value) && AttributeDataType.ToUpper() == typeof(bool).FullName.ToUpper())
                    {
                        ListValueBool = Convert.ToBoolean(value);
                    }
                }
                // This is raised last, after any typed copy has raised its own notification.
                OnPropertyChanged();
            }
        }

        private string _listValueString;
        public string ListValueString
        {
            get { return _listValueString; }
            set
            {
                if (string.Equals(_listValueString, value, StringComparison.Ordinal)) return;

                _listValueString = value;
                OnPropertyChanged();

            }
        }

        private DateTime _listValueDateTime;
        public DateTime ListValueDateTime
        {
            get { return _listValueDateTime; }
            set
            {
                // DateTime.Equals compares ticks only, so a value that differs only in Kind does
                // not notify.
                if (DateTime.Equals(_listValueDateTime, value)) return;

                _listValueDateTime = value;
                OnPropertyChanged();

            }
        }

        private int _listValueInteger;
        public int ListValueInteger
        {
            get { return _listValueInteger; }
            set
            {
                if (_listValueInteger == value) return;

                _listValueInteger = value;
                OnPropertyChanged();

            }
        }

        private decimal _listValueDecimal;
        public decimal ListValueDecimal
        {
            get { return _listValueDecimal; }
            set
            {
                // Decimal equality is by value, so going from 1.0 to 1.00 does not notify.
                if (decimal.Equals(_listValueDecimal, value)) return;

                _listValueDecimal = value;
                OnPropertyChanged();

            }
        }

        private bool _listValueBool;
        public bool ListValueBool
        {
            get { return _listValueBool; }
            set
            {
                if (_listValueBool == value) return;

                _listValueBool = value;
                OnPropertyChanged();

            }
        }

        private string _attributeDataType;
        public string AttributeDataType
        {
            get { return _attributeDataType; }
            set
            {
                // Changing the type does not convert the current ListValue again; assign ListValue
                // afterwards to refresh the typed copies.
                if (string.Equals(_attributeDataType, value, StringComparison.Ordinal)) return;

                _attributeDataType = value;
                OnPropertyChanged();

            }
        }

        #region INotify Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name when none is passed.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
