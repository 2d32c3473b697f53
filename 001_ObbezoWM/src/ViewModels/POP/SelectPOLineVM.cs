/*
 * Shows the lines of a purchase order return so the user can pick one to act on. Only lines of
 * type Normal are loaded. By default, lines with no expected quantity left are filtered out.
 * Toggling HideFullyReceivedLines reapplies the filter through the view model's own
 * PropertyChanged event. Choosing a line pops this page and then passes the line to the callback
 * supplied at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Obbezo.WM.Models.POP;
using Xamarin.Forms;
using Obbezo.WM.ViewModels.Base;

namespace Obbezo.WM.ViewModels.POP
{
    public class SelectPOLineVM : WHListWithSearchVM<POPOrderReturnLine>
    {
        private Action<POPOrderReturnLine> callback;

        /// <summary>
        /// The return supplies the lines, and the callback receives the line the user picks.
        /// </summary>
        public delegate SelectPOLineVM Factory(POPOrderReturn oPOrderReturn, Action<POPOrderReturnLine> selectedCallback);


        private POPOrderReturn pOPOrderReturn;
        private bool _hideFullyReceivedLines = true;
        private ICommand itemSelectedCommand;
        public SelectPOLineVM(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler,
            POPOrderReturn oPOrderReturn, Action<POPOrderReturnLine> selectedCallback)
            : base(ds, repo, errorHandler)
        {
            POPOrderReturn = oPOrderReturn;
            Callback = selectedCallback;
            // Subscribes to its own change notifications so that setting HideFullyReceivedLines
            // refilters the list without the setter calling FilterList directly.
            this.PropertyChanged += ReceivePOVM_PropertyChanged;

            // Pops first and invokes the callback afterwards, so the callback runs once this list
            // page has been removed.
            itemSelectedCommand = new Command<POPOrderReturnLine>(
                async (popline) =>
                {
                    await PopAsync();
                    Callback?.Invoke(popline);

                });
        }

        private Action<POPOrderReturnLine> Callback
        {
            get { return callback; }
            set
            {
                if (Equals(callback, value))
                    return;
                callback = value;
                OnPropertyChanged();
            }
        }

        public override string LoadingMessage => "Loading Purchase Order Lines";
        void ReceivePOVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(HideFullyReceivedLines))
            {
                FilterList();
            }
        }

        public POPOrderReturn POPOrderReturn
        {
            get { return pOPOrderReturn; }
            internal set
            {
                if (Equals(pOPOrderReturn, value))
                    return;
                pOPOrderReturn = value;
                OnPropertyChanged();
            }
        }
        public bool HideFullyReceivedLines
        {
            get { return _hideFullyReceivedLines; }
            set
            {
                if (_hideFullyReceivedLines == value)
                    return;
                _hideFullyReceivedLines = value;
                OnPropertyChanged();
            }
        }

        protected override void FilterList()
        {
            // A line with ExpectedQuantity 0 or less is hidden, while one with ExpectedQuantity 3
            // stays visible; turning the flag off restores every loaded line.
            if (_hideFullyReceivedLines)
                ListItems.Filter(c => c.ExpectedQuantity > 0);
            else
                ListItems.ClearFilter();
        }

        protected override async Task<IEnumerable<POPOrderReturnLine>> LoadDataInternal() =>
             POPOrderReturn.POPOrderReturnLines.Where(c => c.Type == ReceiveListItem.LineType.Normal).ToList();

        public override ICommand ItemSelectedCommand { get { return itemSelectedCommand; } }
    }
}
