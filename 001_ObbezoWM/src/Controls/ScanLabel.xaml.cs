/*
 * Implements a tappable label that lets the user type a barcode by hand instead of scanning it,
 * and passes the result to the top page if that page handles scans. A tap takes the top modal
 * page, or the top navigation page when no modal is open, and goes on only if that page implements
 * IScanHandler. CheckTap then applies the barcode-scan enforcement level, which is read once and
 * cached per instance. Depending on that level, it may block, warn or question the user before the
 * input box opens. The typed value is resolved by IBarcodeService, unresolved stock items go
 * through a stock selection page, and failure reasons gathered by the question flow are posted
 * through RestService.
 */
using Autofac;
using FormsToolkit;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Crashes;

using MvvmHelpers;

using Obbezo.WM.Classses;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Web;
using Obbezo.WM.Views.Stock;
using System;
using System.Threading.Tasks;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Controls
{
    public partial class ScanLabel : ContentView
    {
        /// <summary>
        /// Caches the enforcement level from the first BarcodeScanEnforcement call; null means not
        /// yet loaded. It is per instance and never cleared.
        /// </summary>
        private BarcodeScanEnforcementOptions? _BarcodeScanEnforcement = null;
        IAppDataCoordinator AppDataCoordinator;

        /// <summary>
        /// Encouraged-mode progress: set after the first tap shows the 'needs to be scanned' alert.
        /// Neither this flag nor lastEncouragedQuestionAsked is ever reset, so the prompt sequence
        /// runs once per control instance.
        /// </summary>
        bool firstEncouragedQuestionAsked = false;
        /// <summary>
        /// Set once the user answers Yes and then picks or cancels a reason; from then on CheckTap
        /// lets every tap through in encouraged mode.
        /// </summary>
        bool lastEncouragedQuestionAsked = false;
        /// <summary>
        /// Button labels for the 'is there a problem' question: the positive answer leads to the
        /// reason list, the negative one ends the tap.
        /// </summary>
        const string PROBLEM = "Yes";
        const string TRY_AGAIN = "No";
        /// <summary>
        /// True only if the user picked a reason other than Cancel; together with
        /// lastEncouragedQuestionAsked it makes each later manual entry post a scan-failure record.
        /// </summary>
        bool reasonProvided = false;


        /// <summary>
        /// Bindings and XAML assign bindable properties through SetValue directly, so the equality
        /// guards in the CLR setters below only apply when code sets the property.
        /// </summary>
        public static BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(ScanLabel), "", BindingMode.TwoWay);

        public static BindableProperty TextColorProperty =
            BindableProperty.Create("TextColor", typeof(Color), typeof(ScanLabel), Color.Accent, BindingMode.TwoWay);

        /// <summary>
        /// Chooses which enforcement setting CheckTap reads and how a resolved match is handled:
        /// StockItem enables the stock selection fallback, Location forces the match type to
        /// Location.
        /// </summary>
        public static BindableProperty BarcodeTypeProperty =
            BindableProperty.Create("BarcodeType", typeof(BarcodeType), typeof(ScanLabel), default(BarcodeType), BindingMode.TwoWay);

        /// <summary>
        /// When true, CheckTap skips both the enforcement check and DisableTapGesture, so the input
        /// box always opens.
        /// </summary>
        public static BindableProperty IgnoreEnforcementProperty =
            BindableProperty.Create("IgnoreEnforcement", typeof(bool), typeof(ScanLabel), false, BindingMode.TwoWay);

        /// <summary>
        /// Blocks manual entry on tap unless IgnoreEnforcement is also true, since that check runs
        /// first.
        /// </summary>
        public static BindableProperty DisableTapGestureProperty =
            BindableProperty.Create("DisableTapGesture", typeof(bool), typeof(ScanLabel), false, BindingMode.TwoWay);

        /// <summary>
        /// Only forwarded to the SelectStockItem page opened for unresolved stock items.
        /// </summary>
        public static BindableProperty IsShowFreeStockQuantityProperty =
            BindableProperty.Create("IsShowFreeStockQuantity", typeof(bool), typeof(ScanLabel), false, BindingMode.TwoWay);

        public bool DisableTapGesture
        {
            get
            {
                return (bool)GetValue(DisableTapGestureProperty);
            }
            set
            {

                if (DisableTapGesture == value)
                    return;

                SetValue(DisableTapGestureProperty, value);
                OnPropertyChanged();

            }
        }

        public bool IgnoreEnforcement
        {
            get
            {
                return (bool)GetValue(IgnoreEnforcementProperty);
            }
            set
            {

                if (IgnoreEnforcement == value)
                    return;

                SetValue(IgnoreEnforcementProperty, value);
                OnPropertyChanged();

            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {

                if (string.Equals(Text, value, StringComparison.Ordinal))
                    return;

                SetValue(TextProperty, value);
                OnPropertyChanged();

            }
        }

        public Color TextColor
        {
            get
            {
                return (Color)GetValue(TextColorProperty);
            }
            set
            {

                if (TextColor == value)
                    return;

                SetValue(TextColorProperty, value);
                OnPropertyChanged();

            }
        }

        public BarcodeType BarcodeType
        {
            get
            {
                return (BarcodeType)GetValue(BarcodeTypeProperty);
            }
            set
            {

                if (BarcodeType == value)
                    return;

                SetValue(BarcodeTypeProperty, value);
                OnPropertyChanged();

            }
        }

        public bool IsShowFreeStockQuantity
        {
            get
            {
                return (bool)GetValue(IsShowFreeStockQuantityProperty);
            }
            set
            {

                if (IsShowFreeStockQuantity == value)
                    return;

                SetValue(IsShowFreeStockQuantityProperty, value);
                OnPropertyChanged();

            }
        }

        public static BindableProperty SelectedBinNameProperty =
            BindableProperty.Create("SelectedBinName", typeof(string), typeof(ScanLabel), "", BindingMode.TwoWay);

        public string SelectedBinName
        {
            get
            {
                // A null value reads back as an empty string, so callers such as the
                // SelectStockItem constructor get an empty string rather than null.
                if (GetValue(SelectedBinNameProperty) != null)
                    return (string)GetValue(SelectedBinNameProperty);
                else
                    return "";
            }
            set
            {

                if (string.Equals(SelectedBinName, value, StringComparison.Ordinal))
                    return;

                SetValue(SelectedBinNameProperty, value);
                OnPropertyChanged();

            }
        }

        /// <summary>
        /// Static, so shared by every ScanLabel: it holds the ForeignID of the last stock item
        /// chosen through SelectStockItem in any instance and is sent with each scan-failure
        /// record; it stays 0 until such a choice is made.
        /// </summary>
        static long _SelectedStockItemID = 0;

        /// <summary>
        /// Item label used in alerts and failure records; CheckTap overwrites it from BarcodeType,
        /// and other types keep the last value, starting with Bin.
        /// </summary>
        string itemType = "Bin";

        /// <summary>
        /// The reason chosen in the blocking question, later posted with the failure record.
        /// </summary>
        string inputResult = string.Empty;
        public ScanLabel()
        {
            this.InitializeComponent();

            // Points the inner element's bindings at this control's own properties, leaving the
            // view's BindingContext to the page so outer bindings on this control still resolve.
            internals.BindingContext = this;

            label.FontAttributes = FontAttributes.Italic | FontAttributes.Bold;

            GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async (view) =>
                {

                    //we need to find the current top page to perform the action

                    IScanHandler handler = null;
                    // Modal pages sit above the navigation stack, so the top modal is checked
                    // first; a top page that is not an IScanHandler makes the tap do nothing.
                    int numberOfModalPages = Navigation.ModalStack.Count;

                    if (numberOfModalPages > 0)
                    {
                        if (Navigation.ModalStack[Navigation.ModalStack.Count - 1] is IScanHandler)
                        {
                            handler = Navigation.ModalStack[Navigation.ModalStack.Count - 1] as IScanHandler;
                        }
                    }
                    else
                    {
                        if (Navigation.NavigationStack[Navigation.NavigationStack.Count - 1] is IScanHandler)
                        {
                            handler = Navigation.NavigationStack[Navigation.NavigationStack.Count - 1] as IScanHandler;
                        }
                    }

                    if (handler != null)
                    {

                        //just allow for manual barcode entry



                        if (await CheckTap())
                        {
                            var barcode = await InputControls.InputBox(Navigation, "Barcode Value",
                                            "Enter the text value:", "", "", "");

                            // An empty entry ends the tap without resolving or posting anything.
                            if (!string.IsNullOrEmpty(barcode))
                            {


                                var service = AppContainer.Container.Resolve<IBarcodeService>();
                                var match = await service.Resolve(barcode);

                                //Write down a record of a failed barcode scan
                                if(reasonProvided && lastEncouragedQuestionAsked)
                                {
                                    // Because the flags are never reset, once a reason is given
                                    // every later manual entry in this instance posts a failure
                                    // record with the same reason and the shared stock item ID.
                                    await new RestService().PostBinScanFailure(barcode, inputResult, itemType, _SelectedStockItemID);
                                }

                                //Stock item and no code, present the stock item screen
                                if (match.ForeignID == 0 && BarcodeType == BarcodeType.StockItem)
                                {




                                    // A ForeignID of 0 on a stock-item label sends the user to
                                    // pick the item, with the typed barcode and bin name passed to
                                    // the picker; the callback re-resolves by the chosen item's
                                    // code and hands that match to the handler instead of the
                                    // first one.
                                    var page = new SelectStockItem(async (item) =>
                                    {

                                        match = await service.Resolve(item.StockItem.ItemCode);

                                        if (match != null)
                                        {
                                            // Updates the static ID shared by all instances, which
                                            // the next failure record sends.
                                            _SelectedStockItemID = match.ForeignID;
                                        }

                                        // HandleScan is queued on the main thread so the handler
                                        // runs there whatever thread the picker callback uses.
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            await handler.HandleScan(match);
                                        });

                                    }, barcode, false, null, IsShowFreeStockQuantity, SelectedBinName);

                                    await Navigation.PushAsync(page);


                                }
                                else
                                {
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {

                                        // A Location label forces the match type to Location
                                        // whatever the service returned; other labels keep the
                                        // resolved type. For example, a barcode resolved as
                                        // StockItem on a bin label reaches the handler as
                                        // Location.
                                        match.Type = this.BarcodeType == BarcodeType.Location ? BarcodeType.Location : match.Type;


                                        await handler.HandleScan(match);
                                    });
                                }

                            }

                        }

                    }





                })
            });



            label.VerticalTextAlignment = TextAlignment.Center;


        }

        /// <summary>
        /// Decides whether the manual-entry box may open. IgnoreEnforcement wins over
        /// DisableTapGesture, then the enforcement level picks Enforced (an alert and false),
        /// Encourage (a tap sequence) or anything else (true). Worked example in encouraged mode:
        /// tap 1 shows an alert and returns false; tap 2 asks about a problem, where No returns
        /// false and Yes then 'No barcode' returns true; tap 3 and later return true without
        /// prompts.
        /// </summary>
        async Task<bool> CheckTap()
        {

            //No prompts when enforcement is ignored
            if (IgnoreEnforcement)
                return true;

            if (DisableTapGesture)
                return false;

            // Default setting name, kept for BarcodeType values not matched below.
            var setting = "BinScanEnforcement";

            switch (BarcodeType)
            {
                case BarcodeType.StockItem:
                    itemType = "Stock Item";
                    setting = "BarcodeScanEnforcementStockItem";
                    break;
                case BarcodeType.Location:
                    itemType = "Bin";
                    setting = "BinScanEnforcement";
                    break;
                case BarcodeType.TraceableItem:
                    itemType = "Serial";
                    setting = "BarcodeScanEnforcementStockItem";
                    break;
            }

            //If for the barcode type scanning is mandatory, manual entry is not allowed
            if (await BarcodeScanEnforcement(setting) == BarcodeScanEnforcementOptions.Enforced)
            {
                // Enforced mode: alert naming the item type and refuse manual entry.
                MessagingService.Current.SendMessage("DisplayAlert", new MessagingServiceAlert
                {
                    Title = "Scan " + itemType,
                    Message = "You must scan the " + itemType,
                    Cancel = "OK",
                });

                return false;
            }
            else
            {

                //Question block for encouraged scanning

                if (await BarcodeScanEnforcement("BinScanEnforcement") == BarcodeScanEnforcementOptions.Encourage)
                {
                    // Completed by whichever prompt path runs, so the single await at the end
                    // covers both immediate results and answers delivered later through
                    // OnCompleted callbacks.
                    TaskCompletionSource<bool> resultCompletionSouce = new TaskCompletionSource<bool>();

                    if (!firstEncouragedQuestionAsked)
                    {
                        MessagingService.Current.SendMessage("DisplayAlert", new MessagingServiceAlert
                        {
                            Title = "Scan " + itemType,
                            Message = "This " + itemType + " needs to be scanned",
                            Cancel = "OK",
                        });

                        firstEncouragedQuestionAsked = true;
                        // The first encouraged tap only warns; returning false keeps the input box
                        // closed.
                        resultCompletionSouce.TrySetResult(false);
                    }
                    else
                    {
                        if (!lastEncouragedQuestionAsked)
                        {
                            // Second tap: a Yes/No question whose answer arrives through
                            // OnCompleted.
                            MessagingService.Current.SendMessage("DisplayQuestion", new MessagingServiceQuestion()
                            {
                                Title = "Scan Bin",
                                Question = "Is there a problem scanning the " + itemType + "'s barcode?",
                                Positive = PROBLEM,
                                Negative = TRY_AGAIN,
                                OnCompleted = (result) =>
                                {

                                    if (result)
                                    {
                                        // Yes leads to a reason choice.
                                        // lastEncouragedQuestionAsked is set even on Cancel, so
                                        // later taps pass without prompting but post no failure
                                        // record because reasonProvided stays false.
                                        MessagingService.Current.SendMessage("DisplayBlockingQuestion", new MessagingServiceChoice()
                                        {
                                            Title = "What's the problem with the barcode?",
                                            Items = new string[] { "No barcode", "Barcode incorrect" },
                                            Cancel = "Cancel",
                                            OnCompleted = (InputResult) =>
                                            {

                                                // Cancel or an empty choice counts as no reason.
                                                reasonProvided = !string.IsNullOrEmpty(InputResult) && InputResult != "Cancel";
                                                inputResult = InputResult;

                                                lastEncouragedQuestionAsked = true;
                                                resultCompletionSouce.TrySetResult(reasonProvided);
                                            }
                                        });
                                    }
                                    else
                                    {
                                        resultCompletionSouce.TrySetResult(false);
                                    }
                                }
                            });
                        }
                        else
                        {
                            // After the question sequence has finished, every tap opens the input
                            // box.
                            resultCompletionSouce.TrySetResult(true);
                        }

                    }

                    return await resultCompletionSouce.Task;
                }


                // Enforcement levels other than Enforced and Encourage allow manual entry with no
                // prompt.
                return true;
            }
        }

        /// <summary>
        /// Reads an integer setting through IAppDataCoordinator on first use and casts it to
        /// BarcodeScanEnforcementOptions. The result is cached for the instance, and later calls
        /// return it whatever Setting they pass. CheckTap's second lookup, by BinScanEnforcement,
        /// therefore returns the level already loaded for the type-specific setting.
        /// </summary>
        async Task<BarcodeScanEnforcementOptions> BarcodeScanEnforcement(string Setting)
        {
            if (_BarcodeScanEnforcement == null)
            {
                AppDataCoordinator = AppContainer.Container.Resolve<IAppDataCoordinator>();

                var setting = await AppDataCoordinator.GetIntSetting(Setting);

                _BarcodeScanEnforcement = (BarcodeScanEnforcementOptions)setting;
            }

            return _BarcodeScanEnforcement.Value;

        }

    }
}
