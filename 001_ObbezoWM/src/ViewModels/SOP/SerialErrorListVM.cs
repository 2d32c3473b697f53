/*
 * Shows the serial or batch selections that failed for one stock item, taken from the
 * SerialSelectionExceptionDetails supplied when the model is created. Loading reads that stock
 * item from the local repository to fill in the code, name and heading. It then returns the
 * failure list carried in the details, so nothing is fetched from the data service. Tapping a row
 * does nothing, and the OK command pops the modal page.
 */
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.SOP
{
    public class SerialErrorListVM : WHListVM<SerialSelectionExceptionDetails.SerialSelectionFailure>
    {
        /// <summary>
        /// Lets a caller create the model by passing only the details; the other constructor
        /// arguments come from whatever supplies the delegate.
        /// </summary>
        public delegate SerialErrorListVM Factory(SerialSelectionExceptionDetails details);

        private string stockItemCode;
        public string StockItemCode
        {
            get { return stockItemCode; }
            set
            {
                // Each setter here returns early on an equal value, so PropertyChanged fires only
                // on a real change.
                if (string.Equals(stockItemCode, value))
                    return;

                stockItemCode = value;
                OnPropertyChanged("StockItemCode");
            }
        }

        private string stockItemName;
        public string StockItemName
        {
            get { return stockItemName; }
            set
            {
                if (string.Equals(stockItemName, value))
                    return;

                stockItemName = value;
                OnPropertyChanged("StockItemName");
            }
        }

        private string unavailableText;
        public string UnavailableText
        {
            get { return unavailableText; }
            set
            {
                if (string.Equals(unavailableText, value))
                    return;

                unavailableText = value;
                OnPropertyChanged("UnavailableText");
            }
        }

        private SerialSelectionExceptionDetails details;
        public SerialSelectionExceptionDetails Details
        {
            get { return details; }
            set
            {
                // Uses object.Equals, so this is reference equality unless the details type
                // overrides Equals.
                if (Equals(details, value))
                    return;

                details = value;
                OnPropertyChanged("Details");
            }
        }

        public SerialErrorListVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler, SerialSelectionExceptionDetails details) : base(ds, repo, errorHandler)
        {
            this.Details = details;
        }

        public override string LoadingMessage => "Loading Errors";

        protected override async Task<IEnumerable<SerialSelectionExceptionDetails.SerialSelectionFailure>> LoadDataInternal()
        {
            try
            {
                // Details must be set before loading, because the lookup uses its ItemID; a
                // missing item leaves the code and name null.
                StockItem item = await LocalRepo.SingleOrDefault<StockItem>(c => c.StockItemID == Details.ItemID);
                StockItemCode = item?.ItemCode;
                StockItemName = item?.ItemName;

                // Only a found item whose type is Batch gets the batch wording; a missing item
                // falls back to the serial text.
                UnavailableText = item != null && item.TraceableType == TraceableType.Batch ? "Unavailable Batch Items" : "Unavailable Serials";

                return await Task.FromResult(Details.SerialSelectionFailures);
            }
            catch(Exception ex)
            {
                // Any exception, including one from the lookup, yields an empty list; fields set
                // before the exception keep their values.
                return new List<SerialSelectionExceptionDetails.SerialSelectionFailure>();
            }
        }

        public override ICommand ItemSelectedCommand
        {
            get
            {
                // The command ignores its argument, so selecting a row has no effect.
                return new Command((item) => { });
            }
        }

        public ICommand OKCommand
        {
            get
            {
                // Pops the top modal page, which closes this list when it was shown modally.
                return new Command(async () =>
                {
                    await PopModalAsync();
                });
            }
        }
    }
}
