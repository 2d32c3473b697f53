/*
 * A view model for scanning or typing serial numbers or batch items against a stock record, built
 * on SerialRequiredBaseVM and acting as a scan handler. For reverse actions the constructor shows
 * the items passed in the args and validates each one. For other actions it subtracts their
 * selected quantities from the remaining Quantity instead. The args also set an override for the
 * empty-list message and which stock figures are shown. When sequential handling is on and exactly
 * two entries are listed, a command can fill in the serials between them after a yes/no prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using FormsToolkit;
using Newtonsoft.Json;
using Obbezo.WM.Classses;
using Obbezo.WM.Models.Coordinators;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;
using Plugin.Media.Abstractions;
using Obbezo.WM.Models;
using Obbezo.WM.ViewModels.Base;
using Xamarin.Forms;
using static Obbezo.WM.Models.Coordinators.SerialGenerationCoordinator;
using Plugin.Badge.Abstractions;

namespace Obbezo.WM.ViewModels.Stock
{
    public class SerialRequiredScanVM : SerialRequiredBaseVM, IScanHandler
    {
        private string ListEmptyMessageOverride
        {
            get => _listEmptyMessageOverride;
            set
            {
                // Returning early on an equal value avoids raising change notifications when
                // nothing changed.
                if (string.Equals(_listEmptyMessageOverride, value))
                    return;

                _listEmptyMessageOverride = value;

                // ListEmptyMessage reads this override, so bound views must be told that it
                // changed too.
                OnPropertyChanged(nameof(ListEmptyMessage));
                OnPropertyChanged(nameof(ListEmptyMessageOverride));
            }
        }
        private bool _ShowCurrentStockQuantityFigure = true;
        private bool _ShowQuantityAllocatedFigure = true;
        private bool _ShowQuantityPickedFigure = true;
        private string _listEmptyMessageOverride;
        public override string ListEmptyMessage
        {
            get
            {
                if (!string.IsNullOrEmpty(ListEmptyMessageOverride))
                    return ListEmptyMessageOverride;

                // With no stock record, or any type other than batch items, the serial prompt is
                // shown; otherwise the item code and name appear above the batch prompt.
                return StockQuantityRecord == null || TraceableType != TraceableType.BatchItem
                    ? "No Serials Selected - Scan serial numbers or type them manually above."
                    : $"{StockQuantityRecord.StockItem.ItemCode}{Environment.NewLine}" +
                      $"{StockQuantityRecord.StockItem.ItemName}{Environment.NewLine}{Environment.NewLine}" +
                      "No Batch Items Selected - Scan batch items or type them manually above.";
            }
        }

        /// <summary>
        /// Only the Reverse and ReversePick actions show the existing items in the list.
        /// </summary>
        protected override bool ShowExistingSerials => Action == SerialsRequiredArgs.Action.Reverse || Action == SerialsRequiredArgs.Action.ReversePick;

        /// <summary>
        /// The range handler needs exactly two entries, which act as the first and last serial.
        /// </summary>
        public override bool ShowSequentialSerialHandler => SequentialSerialHandling && ListItems.Count == 2;

        /// <summary>
        /// Action None hides this figure whatever the args flag says; the two figures below follow
        /// the same rule.
        /// </summary>
        public bool ShowCurrentStockQuantityFigure => _ShowCurrentStockQuantityFigure && Action != SerialsRequiredArgs.Action.None;

        public bool ShowQuantityPickedFigure => _ShowQuantityPickedFigure && Action != SerialsRequiredArgs.Action.None;

        public bool ShowQuantityAllocatedFigure => _ShowQuantityAllocatedFigure && Action != SerialsRequiredArgs.Action.None;

        public SerialRequiredScanVM(
            IWABDataService ds,
            IAsyncLocalRepository repo,
            IErrorHandler errorHandler,
            IAppDataCoordinator coord,
            SerialsRequiredArgs args)
            : base(ds, repo, errorHandler, coord, args)
        {
            if (ShowExistingSerials)
            {
                ListItems.Reset(args.CurrentItems, false);

                foreach (var item in args.CurrentItems)
                    ValidateItem(item);
            }
            else
            {
                // Example: a Quantity of 10 with current items selecting 3 and 2 leaves 5 to scan.
                Quantity -= args.CurrentItems.Sum(c => c.QuantitySelected);
            }

            Title = TraceableType == TraceableType.BatchItem ? "Scan Batch Items" : "Scan Serial Numbers";

            ListEmptyMessageOverride = args.ListEmptyMessageOverride;

            _ShowCurrentStockQuantityFigure = args.ShowCurrentStockQuantityFigure;
            _ShowQuantityAllocatedFigure    = args.ShowQuantityAllocatedFigure;
            _ShowQuantityPickedFigure       = args.ShowQuantityPickedFigure;
        }

        protected override async Task<IEnumerable<TraceableItem>> LoadDataInternal()
        {
            await base.LoadDataInternal();

            // Returns ListItems, so items placed in the list by the constructor are the loaded
            // data.
            return ListItems;
        }

        public ICommand AttemptSequentialSerialHandling =>
            new Xamarin.Forms.Command(async () =>
            {
                try
                {
                    if (ListItems.Count == 2)
                    {
                        // The first and second list entries are the bounds, in list order.
                        var results = Obbezo.WM.Models.Coordinators.SerialGenerationCoordinator.CalculateBetweenFirstAndLastSerials(ListItems[0].IdentificationNo, ListItems[1].IdentificationNo);

                        // The total adds 2 for the two scanned bounds: 3 generated serials give a
                        // total of 5.
                        if (await RequestYesNo("Serials", $"{results.Count()} Serials were generated between the two scanned items for a total of {results.Count() + 2}. Proceed?"))
                        {
                            foreach (var result in results)
                            {
                                // Each generated serial goes through SerialEntry and OnAddSerial,
                                // the same path as a manual entry.
                                SerialEntry = result;
                                OnAddSerial();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures while generating or adding serials are passed to the error handler
                    // instead of escaping the command.
                    ErrorHandler.HandleError(ex);
                }
            });

        internal override void RemoveItem(TraceableItem item) => ListItems.Remove(item);

        /// <summary>
        /// The new modifier hides the base class Factory, so this delegate builds this type from
        /// the args alone.
        /// </summary>
        public new delegate SerialRequiredScanVM Factory(SerialsRequiredArgs args);
    }
}
