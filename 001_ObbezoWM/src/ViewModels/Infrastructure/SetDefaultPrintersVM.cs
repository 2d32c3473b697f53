/*
 * Lets the user pick default printers for four kinds of output (label, packing list, despatch note
 * and courier label) and stores the choices both locally and through the data service. LoadData
 * reads the four choices from local settings into a new DefaultPrinters object. It then fetches
 * the selectable printer names from the data service and appends a sentinel entry that means "no
 * default". The save command turns any sentinel choice into an empty string, writes all four
 * settings to the local repository, sends the same object to the data service and leaves the page.
 * LoadData must run before saving, because saving reads the object it creates.
 */
using Autofac;
using Obbezo.WM.Models;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Infrastructure;
using Obbezo.WM.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Obbezo.WM.ViewModels.Infrastructure
{
    public class SetDefaultPrintersVM : WHNavigationViewModel
    {
        /// <summary>
        /// Sentinel appended to the printer list; a slot holding exactly this text is saved as an
        /// empty string, e.g. choosing it for the courier label stores "" under
        /// DefaultUserCourierLabelPrinter and sends "" to the server.
        /// </summary>
        const string _RemoveDefaultPrinterText = "None - Remove Default Printer";

        /// <summary>
        /// Autofac can supply this delegate, so callers create a new instance with its constructor
        /// dependencies resolved.
        /// </summary>
        public delegate SetDefaultPrintersVM Factory();

        public SetDefaultPrintersVM(IWABDataService ds
            , IAsyncLocalRepository repo
            , IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
        }

        DefaultPrinters _DefaultPrinters;
        /// <summary>
        /// The setter is private, so only LoadData replaces the object; saving edits its properties
        /// in place without raising a change for this property.
        /// </summary>
        public DefaultPrinters DefaultPrinters
        {
            get => _DefaultPrinters;
            private set
            {
                if (Equals(_DefaultPrinters, value))
                    return;
                _DefaultPrinters = value;
                OnPropertyChanged();
            }
        }

        List<string> _ListOfPrinters;
        /// <summary>
        /// LoadData assigns a new list and then appends the sentinel to that same instance, after
        /// the change notification has already fired.
        /// </summary>
        public List<string> ListOfPrinters
        {
            get => _ListOfPrinters;
            set
            {
                if (Equals(_ListOfPrinters, value))
                    return;
                _ListOfPrinters = value;
                OnPropertyChanged();
            }
        }

        public async Task LoadData()
        {
            try
            {
                await LoadAction(async () =>
                {
                    // A fresh object is built on every load, so unsaved edits are dropped. A key
                    // with no stored setting leaves its slot null through ?.Value. A slot cleared
                    // earlier comes back as an empty string, not as the sentinel.
                    DefaultPrinters = new DefaultPrinters();
                    var DefaultUserLabelPrinter = await LocalRepo.SingleOrDefault<Models.Infrastructure.Setting>(c => c.Key == "DefaultUserLabelPrinter");
                    var DefaultUserPackingListPrinter = await LocalRepo.SingleOrDefault<Models.Infrastructure.Setting>(c => c.Key == "DefaultUserPackingListPrinter");
                    var DefaultUserDespatchPrinter = await LocalRepo.SingleOrDefault<Models.Infrastructure.Setting>(c => c.Key == "DefaultUserDespatchPrinter");
                    var DefaultUserCourierLabelPrinter = await LocalRepo.SingleOrDefault<Models.Infrastructure.Setting>(c => c.Key == "DefaultUserCourierLabelPrinter");

                    DefaultPrinters.DefaultLabelPrinter = DefaultUserLabelPrinter?.Value;
                    DefaultPrinters.DefaultPackingListPrinter = DefaultUserPackingListPrinter?.Value;
                    DefaultPrinters.DefaultDespatchNotePrinter = DefaultUserDespatchPrinter?.Value;
                    DefaultPrinters.DefaultCourierLabelPrinter = DefaultUserCourierLabelPrinter?.Value;

                    ListOfPrinters = await DataService.GetPrinterList();
                    ListOfPrinters.Add(_RemoveDefaultPrinterText);
                },
                "Loading User Default Printers");
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        #region Commands

        public ICommand OnSaveCommand => new Command(async () =>
        {
            await OnSave();
        });

        /// <summary>
        /// Sentinel values are blanked first so that both the local settings and the server update
        /// get the empty string. The local writes finish before the server call, so if that call
        /// throws, the new values are already stored locally and PopAsync is never reached. If
        /// LoadData never ran, DefaultPrinters is null, the first check throws and the catch
        /// reports it.
        /// </summary>
        async Task OnSave()
        {
            try
            {
                if (DefaultPrinters.DefaultLabelPrinter == _RemoveDefaultPrinterText)
                {
                    DefaultPrinters.DefaultLabelPrinter = string.Empty;
                }
                if (DefaultPrinters.DefaultPackingListPrinter == _RemoveDefaultPrinterText)
                {
                    DefaultPrinters.DefaultPackingListPrinter = string.Empty;
                }
                if (DefaultPrinters.DefaultDespatchNotePrinter == _RemoveDefaultPrinterText)
                {
                    DefaultPrinters.DefaultDespatchNotePrinter = string.Empty;
                }
                if (DefaultPrinters.DefaultCourierLabelPrinter == _RemoveDefaultPrinterText)
                {
                    DefaultPrinters.DefaultCourierLabelPrinter = string.Empty;
                }

                // Each key string must match the one LoadData queries, or the saved value will not
                // be read back on the next load.
                await LocalRepo.CreateUpdateRecord<Models.Infrastructure.Setting>(c => c.Key == "DefaultUserLabelPrinter", (Models.Infrastructure.Setting setting) =>
                {
                    setting.Key = "DefaultUserLabelPrinter";
                    setting.Value = DefaultPrinters.DefaultLabelPrinter;
                });

                await LocalRepo.CreateUpdateRecord<Models.Infrastructure.Setting>(c => c.Key == "DefaultUserPackingListPrinter", (Models.Infrastructure.Setting setting) =>
                {
                    setting.Key = "DefaultUserPackingListPrinter";
                    setting.Value = DefaultPrinters.DefaultPackingListPrinter;
                });

                await LocalRepo.CreateUpdateRecord<Models.Infrastructure.Setting>(c => c.Key == "DefaultUserDespatchPrinter", (Models.Infrastructure.Setting setting) =>
                {
                    setting.Key = "DefaultUserDespatchPrinter";
                    setting.Value = DefaultPrinters.DefaultDespatchNotePrinter;
                });

                await LocalRepo.CreateUpdateRecord<Models.Infrastructure.Setting>(c => c.Key == "DefaultUserCourierLabelPrinter", (Models.Infrastructure.Setting setting) =>
                {
                    setting.Key = "DefaultUserCourierLabelPrinter";
                    setting.Value = DefaultPrinters.DefaultCourierLabelPrinter;
                });

                await LoadAction(async () =>
                        {
                            await DataService.UpdateUserDefaultPrinters(DefaultPrinters);
                            await PopAsync();
                        },
                        "Updating user default printers");
            }
            catch (Exception ex)
            {
                AppContainer.Container.Resolve<IErrorHandler>().HandleError(ex);
            }
        }

        #endregion
    }
}
