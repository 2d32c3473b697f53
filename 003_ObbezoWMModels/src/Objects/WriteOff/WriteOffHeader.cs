/*
 * Holds the category, date and two references shared by write-offs, and raises PropertyChanged
 * when a value really changes. Both reference setters cut input to 20 characters before storing
 * it. WriteOff's header constructor copies these values into each line.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Objects.WriteOff
{
    public class WriteOffHeader : INotifyPropertyChanged
    {
        private WriteOffCategory _writeOffCategory;
        private DateTime _writeOffDate;
        private string _reference;
        private string _secondReference;

        /// <summary>
        /// Raised only by OnPropertyChanged, and only after a stored value changes or a reference
        /// is reset.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public WriteOffCategory WriteOffCategory
        {
            get => _writeOffCategory;

            set
            {
                // The static object.Equals treats two nulls as equal, so clearing an empty
                // category raises no event.
                if (Equals(_writeOffCategory, value))
                {
                    return;
                }

                _writeOffCategory = value;
                OnPropertyChanged();
            }
        }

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

        /// <summary>
        /// Always true, so the references are always editable.
        /// </summary>
        public bool CanEditReference => true;

        /// <summary>
        /// Stores at most 20 characters, so a 25-character value keeps only its first 20. The guard
        /// compares the incoming value before truncation, so setting the same long string again
        /// stores the same text and still raises an event.
        /// </summary>
        public string Reference
        {
            get => _reference;

            set
            {
                if (_reference == value)
                {
                    return;
                }

                if (value != null && value.Length > 20)
                {
                    _reference = value.Substring(0, 20);
                    OnPropertyChanged();
                }
                else
                {
                    _reference = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Applies the same 20-character limit and the same guard as Reference.
        /// </summary>
        public string SecondReference
        {
            get => _secondReference;

            set
            {
                if (_secondReference == value)
                {
                    return;
                }

                if (value != null && value.Length > 20)
                {
                    _secondReference = value.Substring(0, 20);
                    OnPropertyChanged();
                }
                else
                {
                    _secondReference = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name when no name is passed. The
        /// null-conditional call skips the event when there are no subscribers.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
