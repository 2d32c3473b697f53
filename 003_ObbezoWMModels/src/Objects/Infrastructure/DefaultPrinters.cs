/*
 * Holds the names of four default printers and raises PropertyChanged only when one of them really
 * changes. Each setter compares the old and new strings ordinally, then stores the value and
 * routes the property's name through OnPropertyChanged. So case matters: "Zebra" to "zebra" raises
 * a notification, while assigning the same string again raises none.
 */
using System.ComponentModel;

namespace Obbezo.WM.Models.Objects.Infrastructure
{
    /// <summary>
    /// Contains a user's default printers.
    /// </summary>
    public class DefaultPrinters : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the four printer names; they start null until a setter assigns them.
        /// </summary>
        private string _defaultLabelPrinter;
        private string _defaultPackingListPrinter;
        private string _defaultDespatchNotePrinter;
        private string _defaultCourierLabelPrinter;

        /// <summary>
        /// Raised once per real change, with the name of the property that changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets the default label printer.
        /// </summary>
        public string DefaultLabelPrinter
        {
            get => this._defaultLabelPrinter;
            set
            {
                // string.Equals with two nulls returns true, so clearing an already-null printer
                // raises nothing; null to "" counts as a change.
                if (string.Equals(this._defaultLabelPrinter, value, StringComparison.Ordinal))
                    return;

                this._defaultLabelPrinter = value;
                this.OnPropertyChanged(nameof(this.DefaultLabelPrinter));
            }
        }

        /// <summary>
        /// Gets or sets the default packing list printer.
        /// </summary>
        public string DefaultPackingListPrinter
        {
            get => this._defaultPackingListPrinter;
            set
            {
                if (string.Equals(this._defaultPackingListPrinter, value, StringComparison.Ordinal))
                    return;

                this._defaultPackingListPrinter = value;
                this.OnPropertyChanged(nameof(this.DefaultPackingListPrinter));
            }
        }

        /// <summary>
        /// Gets or sets the default despatch note printer.
        /// </summary>
        public string DefaultDespatchNotePrinter
        {
            get => this._defaultDespatchNotePrinter;
            set
            {
                if (string.Equals(this._defaultDespatchNotePrinter, value, StringComparison.Ordinal))
                    return;

                this._defaultDespatchNotePrinter = value;
                this.OnPropertyChanged(nameof(this.DefaultDespatchNotePrinter));
            }
        }

        /// <summary>
        /// Gets or sets the default shipping label printer.
        /// </summary>
        public string DefaultCourierLabelPrinter
        {
            get => this._defaultCourierLabelPrinter;
            set
            {
                if (string.Equals(this._defaultCourierLabelPrinter, value, StringComparison.Ordinal))
                    return;

                this._defaultCourierLabelPrinter = value;
                this.OnPropertyChanged(nameof(this.DefaultCourierLabelPrinter));
            }
        }

        /// <summary>
        /// The null-conditional invoke makes this a no-op when nothing is subscribed, and it reads
        /// the delegate only once.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
