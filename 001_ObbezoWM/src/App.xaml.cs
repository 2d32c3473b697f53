/*
 * Builds the dependency container, subscribes global messages and shows a login page as the root
 * of a NavigationPage whose push, pop and pop-to-root events are hooked here. Pushed pages that
 * implement IShippingContainer or IScanHandler get toolbar buttons, while popped pages, or their
 * binding contexts, are disposed on a background task. NFC tags and camera barcode scans are
 * turned into text and handed on, to the top page through INfcHandler or to any subscriber through
 * the "BarcodeScanned" message. OnStart starts App Center with analytics, crashes and
 * distribution, and GetErrorAttachs builds a JSON attachment for crash reports. The sleep and
 * resume handlers cancel Bluetooth, record the pause time and may force a logout when the app
 * comes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading.Tasks;

using Autofac;

using FormsToolkit;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Distribute;

using Newtonsoft.Json;

using Plugin.Media;

using Obbezo.WM.Classses;
using Obbezo.WM.Dependency;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Nfc;
using Obbezo.WM.Views;
using MessagingServiceAskInput = Obbezo.WM.Models.Classes.Messaging.MessagingServiceAskInput;

using Xamarin.Essentials;
using Xamarin.Forms;

using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace Obbezo.WM
{
    public partial class App : Application
    {
        public static double DisplayScaleFactor;

        /// <summary>
        /// Set at the end of OnSleep and passed to GlobalSubscriptions.IsAutoLogOut on resume;
        /// until the first sleep it holds DateTime.MinValue, and that value is what a resume would
        /// pass.
        /// </summary>
        private DateTime _LastPauseDateTime = DateTime.MinValue;
        /// <summary>
        /// The page that opened the camera scanner, kept statically so Item_Clicked, which only
        /// receives the toolbar item as sender, can list that page's navigation stack.
        /// </summary>
        private static Page _CurrentPage;

        /// <summary>
        /// Delegates to the setup-taking constructor with a fresh AppSetup.
        /// </summary>
        public App() : this(new AppSetup())
        {
            
        }

        /// <summary>
        /// The container is created before global subscriptions and before any handler resolves
        /// IErrorHandler from it. LoginPage is set as the NavigationPage root rather than pushed,
        /// so App_Pushed never runs for it.
        /// </summary>
        public App(AppSetup setup)
        {
            try
            {
                InitializeComponent();
                AppContainer.Container = setup.CreateContainer();

                GlobalSubscriptions.SubscribeToMessages();

                MainPage = new NavigationPage(new LoginPage());

                (MainPage as NavigationPage).Pushed += App_Pushed;
                (MainPage as NavigationPage).Popped += App_Popped;
                (MainPage as NavigationPage).PoppedToRoot += App_PoppedToRoot;

                // When no INfcForms implementation is registered, the lookup yields null and NFC
                // tags are simply not handled.
                var device = DependencyService.Get<INfcForms>();
                if (device != null)
                {
                    device.NewTag += Device_NewTag;
                }
            }
            catch (Exception ex)
            {
                // If the container was never built, resolving IErrorHandler throws as well, and
                // construction then ends with a new exception carrying a fixed message.
                try
                {
                    // try to log error, log may fail as some dependancies have not been assigned
                    AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "Initial App Constructor", true);

                }
                catch
                {
                    throw new Exception("Failed before Container resolution");
                }
            }
        }
        /// <summary>
        /// Ties later App Center reports and analytics to this user id; any exception from the call
        /// is rethrown unchanged.
        /// </summary>
        public static void AppCenterSetUserId(string UserId)
        {
            try
            {
                AppCenter.SetUserId(UserId);
            }
            catch
            {
                throw;  
            }

        }
        #region AppCenter Crashes Reporting
        /// <summary>
        /// Shape of the JSON crash attachment: messages from up to three levels of the exception
        /// chain, plus company, user and warehouse of the logged-in user. Fields that could not be
        /// filled stay null.
        /// </summary>
        public class CustomErrorReport
        {
            public string Message { get; set; }
            public string InnerMessage { get; set; }
            public string InnerInnerMessage { get; set; }
            public string Company { get; set; }
            public string User { get; set; }
            public string Warehouse { get; set; }
        }
        /// <summary>
        /// Example: an exception "A" wrapping "B" wrapping "C" gives Message A, InnerMessage B and
        /// InnerInnerMessage C; any deeper level is dropped. A failure while walking the chain or
        /// loading the login is ignored, so the report still carries whatever was filled before it.
        /// </summary>
        public static IEnumerable<ErrorAttachmentLog> GetErrorAttachs(ErrorReport report)
        {
            var jsonString = "";
            CustomErrorReport customReport = new CustomErrorReport
            {
                Message = report.Exception?.Message,
            };

            try
            {
                if (report.Exception?.InnerException != null)
                {
                    customReport.InnerMessage = report.Exception.InnerException.Message;

                    if (report.Exception.InnerException.InnerException != null)
                    {
                        customReport.InnerInnerMessage = report.Exception.InnerException.InnerException.Message;
                    }
                }

                // Waits on the login task synchronously through Result. A null login leaves the
                // three context fields null.
                var UserLogin = Models.Context.AppContext.Instance.GetCurrentUserLogin().Result;
                if (UserLogin != null)
                {
                    customReport.Company = UserLogin.CompanyName;
                    customReport.User = UserLogin.Username;
                    customReport.Warehouse = UserLogin.WarehouseName;
                }

            }
            catch (Exception)
            {
            }

            // Serializing a non-null object gives non-empty JSON, so the list ends up with one
            // "error.txt" entry.
            jsonString = JsonConvert.SerializeObject(customReport);

            var attachments = new List<ErrorAttachmentLog>();

            if (!string.IsNullOrEmpty(jsonString))
            {
                attachments.Add(ErrorAttachmentLog.AttachmentWithText(jsonString, "error.txt"));
            }

            return attachments.ToArray();
        }
        #endregion
        #region Global Subscriptions

        /// <summary>
        /// Decodes the NDEF message bytes as UTF-8 and forwards the text from the first '{' onwards
        /// to the top page. A tag without NDEF bytes is ignored, and every exception is passed to
        /// IErrorHandler instead of leaving the event handler.
        /// </summary>
        void Device_NewTag(object sender, NfcFormsTag e)
        {
            try
            {
                var data = e?.NdefMessage?.ToByteArray();

                if (data != null)
                {
                    var nfcString = Encoding.UTF8.GetString(data, 0, data.Length);

                    if (nfcString != null)
                    {

                        // Any prefix before the JSON body is cut off, e.g. "xx{...}" becomes
                        // "{...}"; text without a '{' is reported as a format error.
                        int index = nfcString.IndexOf('{');
                        if (index != -1)
                        {
                            nfcString = nfcString.Substring(index, nfcString.Length - index);

                            if (!string.IsNullOrEmpty(nfcString))
                            {
                                // A modal page, when one is open, takes precedence over the
                                // navigation stack's current page. If the chosen page does not
                                // implement INfcHandler, the tag is dropped.
                                var modals = MainPage.Navigation;
                                Page currentPage = null;

                                if (modals.ModalStack.Count > 0)
                                    currentPage = modals.ModalStack.Last();
                                else
                                    currentPage = ((NavigationPage)MainPage).CurrentPage;

                                if (currentPage is INfcHandler)
                                {
                                    // HandleNfc runs on the main thread because it works with a
                                    // page.
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        await ((INfcHandler)currentPage).HandleNfc(nfcString);
                                    });
                                }
                            }
                        }
                        else
                        { throw new Exception("NFC tag not in expected format: " + Environment.NewLine + nfcString); }
                    }
                    else
                    { throw new Exception("NFC tag contains no data, nfcString is null"); }
                }
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "NFC Tag Error", true);
            }

        }

        #endregion

        /// <summary>
        /// Disposes the popped page, or its binding context when the page itself is not disposable;
        /// never both. The work runs inside Task.Run, so Dispose is called off the UI thread.
        /// </summary>
        async void App_Popped(object sender, NavigationEventArgs e)
        {
           await Task.Run(() =>
            {
                Page currentPage = (MainPage as NavigationPage).CurrentPage;

                // https://forums.xamarin.com/discussion/11335/viewmodel-of-mainpage-not-disposed-in-navigationpage
                if (e.Page is IDisposable)
                {
                    (e.Page as IDisposable).Dispose();
                }
                else if (e.Page.BindingContext is IDisposable)
                {
                    (e.Page.BindingContext as IDisposable).Dispose();
                }
            });
        }
       
        /// <summary>
        /// Applies the same dispose rule as App_Popped to every page removed by a pop-to-root. The
        /// handler casts its arguments to PoppedToRootEventArgs to get that list.
        /// </summary>
        async void App_PoppedToRoot(object sender, NavigationEventArgs e)
        {
            await Task.Run(() =>
            {
                foreach (var page in ((PoppedToRootEventArgs)e).PoppedPages)
                {
                    if (page is IDisposable)
                    {
                        (page as IDisposable).Dispose();
                    }
                    else if (page.BindingContext is IDisposable)
                    {
                        (page.BindingContext as IDisposable).Dispose();
                    }
                }
            });
        }

        #region File Selection
        /// <summary>
        /// With a camera, pushes a ZXing scanner page with an About button and a one-second
        /// autofocus timer, and sends the first result as "BarcodeScanned". Without a camera, it
        /// asks whether to type the value instead, so subscribers receive the same message
        /// whichever input is used.
        /// </summary>
        public static async void ScanToolbarButtonClick(Page currentPage)
        {
            // Sent before the camera check, so it goes out on both paths.
            MessagingService.Current.SendMessage("BTConnectionRequested");

            if (CrossMedia.Current.IsCameraAvailable)
            {
                // Set by the scanner's Disappearing handler and read by the autofocus timer, which
                // stops once this becomes true.
                bool scannerClosed = false;
                ZXingScannerPage scanner = new ZXingScannerPage(MobileBarcodeScanningOptions.Default);

                if (!string.IsNullOrEmpty(currentPage.Title)) scanner.Title = currentPage.Title;

                // Stored for Item_Clicked, which is attached to the scanner's About button below.
                _CurrentPage = currentPage;

                ToolbarItem infoButton = new ToolbarItem
                {
                    Text = "About",
                    IconImageSource = ImageSource.FromFile("info.png"),
                    Order = ToolbarItemOrder.Secondary,
                    Priority = 0
                };

                infoButton.Clicked += Item_Clicked;
                scanner.ToolbarItems.Add(infoButton);
                scanner.Disappearing += (sender, e) => { scannerClosed = true; };

                // Scanning is switched off at once. The pop and the message then run on the main
                // thread, and the message is sent even when the scanner was no longer on top and
                // therefore not popped.
                scanner.OnScanResult += (result) =>
                {
                    try
                    {
                        scanner.IsScanning = false;
                        
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            //Only navigate back, if current page is actually the ZXingScannerPage
                            if (currentPage.Navigation.NavigationStack.Last() == scanner)
                                await currentPage.Navigation.PopAsync();
                            
                            MessagingService.Current.SendMessage("BarcodeScanned", result.Text);    
                        });

                    }
                    catch (Exception) { }
                };

                // Every second while the scanner is shown, autofocus is retried. Returning false
                // on the first tick after Disappearing ends the timer. The timer is started before
                // the push, and scannerClosed is still false at that point.
                Device.StartTimer(new TimeSpan(0, 0, 0, 1, 0), () =>
                {
                    if (!scannerClosed)
                    {
                        try { scanner.AutoFocus(); }
                        catch
                        {
                            //This is draggy - skip if unable to fire.
                            //No inbuilt function to determine if, thus just try / catch!
                        }
                        return true;
                    }

                    //Stop Timer
                    return false;
                });

                await currentPage.Navigation.PushAsync(scanner);
            }
            else
            {
                // Without a camera the user is asked yes or no; "No" ends here. "Yes" opens a text
                // prompt, and only non-empty text is sent as "BarcodeScanned".
                MessagingService.Current.SendMessage("DisplayQuestion", new MessagingServiceQuestion()
                {
                    Title = "Error",
                    Question = "No Camera detected. Would you like to enter a barcode?",
                    Positive = "Yes",
                    Negative = "No",
                    OnCompleted = new Action<bool>((proceed) =>
                    {
                        if (proceed)
                        {
                            MessagingService.Current.SendMessage("DisplayAskInput", new MessagingServiceAskInput()
                            {
                                Title = ("Enter Value"),
                                OnCompleted = new Action<string>((result) => 
                                {
                                    if (!string.IsNullOrEmpty(result))
                                    {
                                        MessagingService.Current.SendMessage<string>("BarcodeScanned", result);
                                    }

                                })
                            });
                        }
                    })
                });

            }
        }

        /// <summary>
        /// Shows the navigation stack of the page that opened the scanner in an alert whose title
        /// carries the IVersionNo version. Any error, including one from that lookup, goes to
        /// IErrorHandler.
        /// </summary>
        private static void Item_Clicked(object sender, EventArgs e)
        {
            try
            {
                string msg = "Navigation:" + Environment.NewLine;

                // Lists the stack without the scanner page. A ViewModel property is shown by its
                // PropertyInfo text with the namespace removed, e.g.
                // "Obbezo.WM.ViewModels.XViewModel ViewModel" becomes ".XViewModel ViewModel".
                foreach (Page p in _CurrentPage.Navigation.NavigationStack.ToList())
                {
                    // The scanner page is recognised by comparing its type name as a string.
                    if (p.GetType().ToString() != "ZXing.Net.Mobile.Forms.ZXingScannerPage")
                    {
                        msg += "> " + p.GetType().FullName + Environment.NewLine;

                        if (p.GetType().GetProperty("ViewModel") != null)
                        {
                            msg += p.GetType().GetProperty("ViewModel").ToString().Replace("Obbezo.WM.ViewModels", "") + Environment.NewLine;
                        }
                    }
                }

                MessagingService.Current.SendMessage("DisplayAlert", new MessagingServiceAlert()
                {
                    Title = "Version " + DependencyService.Get<IVersionNo>().Version,
                    Message = msg,
                    Cancel = "OK"
                });
            }
            catch(Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex, "", false);
            }

        }

        #endregion

        /// <summary>
        /// The release callback is assigned before AppCenter.Start, so the custom dialog is already
        /// in place when Distribute reports a release.
        /// </summary>
        protected override void OnStart()
        {
            Microsoft.AppCenter.Distribute.Distribute.ReleaseAvailable = OnReleaseAvailable;
            AppCenter.Start("<appcenter-app-secret>", typeof(Analytics), typeof(Crashes), typeof(Microsoft.AppCenter.Distribute.Distribute));
            base.OnStart();
        }

        /// <summary>
        /// Shows an alert for a new release and passes the user's choice to Distribute. A mandatory
        /// release gets a single button and always leads to Update; an optional one offers Update
        /// or Postpone.
        /// </summary>
        private static bool OnReleaseAvailable(ReleaseDetails releaseDetails)
        {
            // Look at releaseDetails public properties to get version information, release notes text or release notes URL

            string versionName = releaseDetails.ShortVersion;
            string versionCodeOrBuildNumber = releaseDetails.Version;
            string releaseNotes = releaseDetails.ReleaseNotes;
            Uri releaseNotesUrl = releaseDetails.ReleaseNotesUrl;

            // Custom dialog
            var title = "New version available";
            var message = $"Version {versionName} is now available to install";

            Task dialog;
            if (releaseDetails.MandatoryUpdate)
            {
                // The one-button DisplayAlert returns a plain Task with no answer, which is why
                // the mandatory case does not read a result.
                dialog = Current.MainPage.DisplayAlert(title, message, "Download and Install");
            }
            else
            {
                dialog = Current.MainPage.DisplayAlert(title, message, "Download and Install", "Maybe tomorrow...");
            }
            
            // On mandatory update, user cannot postpone
            dialog.ContinueWith(async (task) =>
            {
                // MandatoryUpdate is checked first, so the cast to Task<bool> is only evaluated
                // for the two-button dialog. There, true means the "Download and Install" button
                // was chosen.
                if (releaseDetails.MandatoryUpdate || (task as Task<bool>).Result)
                {
                    Microsoft.AppCenter.Distribute.Distribute.NotifyUpdateAction(UpdateAction.Update);
                }
                else
                {
                    Microsoft.AppCenter.Distribute.Distribute.NotifyUpdateAction(UpdateAction.Postpone);
                }
            });
         
            // Return true if you are using your own dialog, false otherwise
            return true;
        }

        /// <summary>
        /// Adds toolbar items to each newly pushed page, based on the interfaces it implements.
        /// Each push adds new items, and the command closures read nav.CurrentPage or the page
        /// captured at push time.
        /// </summary>
        private void App_Pushed(object sender, NavigationEventArgs e)
        {
            NavigationPage nav = sender as NavigationPage;

            if (nav != null)
            {
                Page currentPage = nav.CurrentPage;

                //Adds Shipping Container Button
                if (nav.CurrentPage is IShippingContainer)
                {
                    // The shipping-container setting is read from the local repository once per
                    // process, waiting on Result. A missing setting or a value that does not parse
                    // as a bool counts as false.
                    if (!_enableShippingContainers.HasValue)
                    {
                        var settingsRepository = AppContainer.Container.Resolve<IAsyncLocalRepository>();
                        var enalableShippingContainerSetting = settingsRepository.SingleOrDefault<Setting>(s => s.Key == "EnableShippingContainers").Result;

                        bool enabled = false;

                        bool.TryParse(enalableShippingContainerSetting?.Value, out enabled);
                        _enableShippingContainers = enabled;
                    }


                    // The icon needs both the cached setting and the page's own
                    // ShowShippingContainerIcon flag.
                    if (_enableShippingContainers.Value && ((IShippingContainer)nav.CurrentPage).ShowShippingContainerIcon)
                    {
                        nav.CurrentPage.ToolbarItems.Add(new ToolbarItem
                        {
                            Order = ToolbarItemOrder.Secondary,
                            Command = new Command(() =>
                            {
                                ((IShippingContainer)nav.CurrentPage).HandleShippingContainer();
                            }),
                            
                            IconImageSource = new FontImageSource()
                            {
                                FontFamily = "MaterialFontFamily",
                                Glyph = "\uF3D6",
                                Size = 44
                            }
                        });
                    }
                }

                // IScanHandler pages get a scan button that opens the scanner for the page that
                // was current when it was pushed.
                if (nav.CurrentPage is IScanHandler)
                {
                    nav.CurrentPage.ToolbarItems.Add(new ToolbarItem
                    {
                        Order = ToolbarItemOrder.Secondary,
                        Command = new Command(() =>
                        {
                            App.ScanToolbarButtonClick(currentPage);
                        }),
                        IconImageSource = new FontImageSource()
                        {
                            FontFamily = "MaterialFontFamily",
                            Glyph = "\uF072",
                            Size = 44
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Null until the first IShippingContainer page is pushed. After that it holds the parsed
        /// setting, so later pushes skip the repository read.
        /// </summary>
        public static bool? _enableShippingContainers = null;


        #region App Lifecycle

        /// <summary>
        /// After a short delay, asks the IBluetoothHandler to cancel and awaits that call; only
        /// then is the pause time recorded for OnResume.
        /// </summary>
        protected override async void OnSleep()
        {
            base.OnSleep();

            

            await Task.Delay(10);
            await DependencyService.Get<IBluetoothHandler>()?.Cancel();
            _LastPauseDateTime = DateTime.Now;
        }

        /// <summary>
        /// After a short delay, requests a Bluetooth connection again. If IsAutoLogOut accepts the
        /// last pause time, it broadcasts "ApplicationLogout" through MessagingCenter and shows a
        /// toast through the FormsToolkit messaging service.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();

            await Task.Delay(10);

            MessagingService.Current.SendMessage("BTConnectionRequested");

            if (GlobalSubscriptions.IsAutoLogOut(_LastPauseDateTime))
            {
                MessagingCenter.Send(new object(), "ApplicationLogout");
                FormsToolkit.MessagingService.Current.SendMessage<ToastRequest>("DisplayToast", new ToastRequest(ToastRequest.ToastType.Success, "Logout", "Automatically logged-out due to inactivity", 2));
            }
        }
        #endregion
    }
}
