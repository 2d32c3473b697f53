/*
 * Keeps the device's local repository in step with the remote data service and reads cached
 * settings back. UpdateCache starts seven loaders at once, waits for all of them and records which
 * ones faulted in TaskFaultedErrors. Each loader fetches one kind of reference data and replaces
 * the matching local table. UpdateCache then broadcasts a message whose name is the success or
 * failure result string, and UpdateWarehouseItemsCache does the same for stock items alone. The
 * loaders share the LocalRepo, DataService and ErrorHandler supplied to the base class, and
 * settings are also mirrored into Xamarin.Essentials Preferences. The setting readers and the
 * barcode lookup only query the local repository, so they see data only after a loader has filled
 * it.
 */
using Xamarin.Forms;
using Xamarin.Essentials;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Objects.Courier;
using Obbezo.WM.Models.Objects.SOP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Obbezo.WM.Models.Context;
using Obbezo.WM.Models.Stock;
using CommunityToolkit.Mvvm.Messaging;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.SOP;
using AppContext = Obbezo.WM.Models.Context.AppContext;


namespace Obbezo.WM.Models.Coordinators
{
    public class AppDataCoordinator : DataCoordinator, IAppDataCoordinator
    {
        #region Public Properties

        public bool IsUpdateCacheRunning { get; set; }
        /// <summary>
        /// Holds one entry per faulted loader: the loader name, a colon and the exception message.
        /// UpdateCache clears it first, while UpdateWarehouseItemsCache appends to whatever it
        /// already holds.
        /// </summary>
        public List<string> TaskFaultedErrors { get; set; } = new List<string>();
        #endregion

        #region Constructors

        /// <summary>
        /// Passes the three dependencies to the base class, which exposes them here as DataService,
        /// LocalRepo and ErrorHandler; no further setup is done.
        /// </summary>
        public AppDataCoordinator(IWABDataService ds, IAsyncLocalRepository repo, IErrorHandler errorHandler) : base(ds, repo, errorHandler)
        {
            
        }
        #endregion

        #region Public Update Cache Methods

        /// <summary>
        /// Refreshes all reference tables in parallel and ends by sending one MessagingCenter
        /// message named with the outcome string.
        /// </summary>
        public async Task UpdateCache()
        {
            // Carries the outcome string from the continuation or the catch block to the final
            // broadcast; TrySetResult keeps only the first outcome set.
            TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();

            try
            {
                
                TaskFaultedErrors.Clear();
                // The start is announced through the CommunityToolkit messenger while the end is
                // announced through MessagingCenter below, so a listener that wants both must
                // subscribe to both.
                WeakReferenceMessenger.Default.Send(new CommonMessageKeys.BackgroundDataLoading());
                // Each call starts its loader immediately, so the seven loaders run concurrently
                // against the same repository.
                var barcodes = GetBarcodes();
                var porductGroupAttributes = GetProductGroupAttributes();
                var settings = GetSettings();
                var labelDefinitions = GetLabelDefinitions();
                var SOPAnalysisCodes = GetSOPAnalysisCodes();
                var countryCodes = GetCountryCodes();
                var Couriers = GetCouriers();

                // The await is on the continuation, not on WhenAll itself, so a faulted or
                // cancelled loader does not throw here. Instead the continuation turns the outcome
                // into a string and passes each inner exception to the error handler.
                await Task.WhenAll(new[] 
                            {
                                barcodes, 
                                porductGroupAttributes,
                                settings,
                                labelDefinitions,
                                SOPAnalysisCodes,
                                countryCodes,
                                Couriers
                            })
                .ContinueWith((t) =>
                {
                    string result = "BackgroundDataLoadSuccess";

                    // One faulted loader is enough to report failure; for example, six successes
                    // and one fault in GetCouriers yields BackgroundDataLoadFailure.
                    if (t.IsFaulted == true || t.IsCanceled == true)
                    {
                        result = "BackgroundDataLoadFailure";
                    }

                    if (t.Exception != null && t.Exception.InnerExceptions != null)
                    {
                        foreach (var ex in t.Exception.InnerExceptions)
                        {
                            ErrorHandler.HandleError(ex, "", true);
                        }
                    }

                    tcs.TrySetResult(result);
                });

                // Once the continuation has run, every loader task has finished, so these checks
                // see final states. The same check repeats for each loader, using its name as the
                // prefix.
                if (barcodes.IsFaulted)
                {
                    if (barcodes.Exception != null)
                    {
                        TaskFaultedErrors.Add("GetBarcodes: " + barcodes.Exception.Message);
                    }
                    else
                    {
                        TaskFaultedErrors.Add("GetBarcodes: No exception returned");
                    }
                }
                if (porductGroupAttributes.IsFaulted)
                {
                    if (porductGroupAttributes.Exception != null)
                    {
                        TaskFaultedErrors.Add("GetProductGroupAttributes: " + porductGroupAttributes.Exception.Message);
                    }
                    else
                    {
                        TaskFaultedErrors.Add("GetProductGroupAttributes: No exception returned");
                    }
                }
                if (settings.IsFaulted)
                {
                    if (settings.Exception != null)
                    {
                        TaskFaultedErrors.Add("GetSettings: " + settings.Exception.Message);
                    }
                    else
                    {
                        TaskFaultedErrors.Add("GetSettings: No exception returned");
                    }
                }
                if (labelDefinitions.IsFaulted)
                {
                    if (labelDefinitions.Exception != null)
                    {
                        TaskFaultedErrors.Add("GetLabelDefinitions: " + labelDefinitions.Exception.Message);
                    }
                    else
                    {
                        TaskFaultedErrors.Add("GetLabelDefinitions: (no exception)");
                    }
                }
                if (SOPAnalysisCodes.IsFaulted)
                {
                    if (SOPAnalysisCodes.Exception != null)
                    {
                        TaskFaultedErrors.Add("GetSOPAnalysisCodes: " + SOPAnalysisCodes.Exception.Message);
                    }
                    else
                    {
                        TaskFaultedErrors.Add("GetSOPAnalysisCodes: No exception returned");
                    }
                }
                if (countryCodes.IsFaulted)
                {
                    if (countryCodes.Exception != null)
                    {
                        TaskFaultedErrors.Add("GetCountryCodes: " + countryCodes.Exception.Message);
                    }
                    else
                    {
                        TaskFaultedErrors.Add("GetCountryCodes: No exception returned");
                    }
                }
                if (Couriers.IsFaulted)
                {
                    if (Couriers.Exception != null)
                    {
                        TaskFaultedErrors.Add("GetCouriers: " + Couriers.Exception.Message);
                    }
                    else
                    {
                        TaskFaultedErrors.Add("GetCouriers: No exception returned");
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for exceptions raised outside the awaited loaders, such as one from
                // sending the start message. If the continuation already set a result, this
                // TrySetResult is ignored.
                tcs.TrySetResult("BackgroundDataLoadFailure");
                ErrorHandler.HandleError(ex, "Updating Cache", true);
            }

            // Awaits the outcome and uses it as the message name, with a new throwaway object as
            // sender.
            string data = await tcs.Task;
            MessagingCenter.Send(new object(), data);
        }

        /// <summary>
        /// Same flow as UpdateCache, for the stock item table only, bracketed by a
        /// WarehouseItemsLoading message and a result message.
        /// </summary>
        public async Task UpdateWarehouseItemsCache()
        {
            TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();

            try
            {
                

                MessagingCenter.Send(new object(), "WarehouseItemsLoading");

                var stockItems = GetStockItems();

                // Awaiting the continuation keeps a loader fault from throwing here; the result
                // becomes WarehouseItemsLoadSuccess or WarehouseItemsLoadFailure.
                await Task.WhenAll(new[] { stockItems }).ContinueWith((t) =>
                {
                    string result = "WarehouseItemsLoadSuccess";

                    if (t.IsFaulted == true || t.IsCanceled == true)
                    {
                        result = "WarehouseItemsLoadFailure";
                    }

                    if (t.Exception != null && t.Exception.InnerExceptions != null)
                    {
                        foreach (var ex in t.Exception.InnerExceptions)
                        {
                            ErrorHandler.HandleError(ex, "", true);
                        }
                    }

                    tcs.TrySetResult(result);
                });

                if (stockItems.IsFaulted)
                {
                    if (stockItems.Exception != null)
                    {
                        TaskFaultedErrors.Add("GetStockItems: " + stockItems.Exception.Message);
                    }
                    else
                    {
                        TaskFaultedErrors.Add("GetStockItems: No exception returned");
                    }
                }
            }
            catch (Exception ex)
            {
                tcs.TrySetResult("BackgroundDataLoadFailure");
                ErrorHandler.HandleError(ex, "Updating Warehouse Items Cache", true);
            }

            string data = await tcs.Task;
            MessagingCenter.Send(new object(), data);
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the locally cached setting with the exact key, or null when none is stored.
        /// </summary>
        public async Task<Setting> GetSetting(string key)
        {
            return await LocalRepo.SingleOrDefault<Setting>(c => c.Key == key);
        }
        /// <summary>
        /// Returns 0 both when the key is missing and when its value is not an integer, so a stored
        /// 0 cannot be told apart from either case.
        /// </summary>
        public async Task<int> GetIntSetting(string key)
        {
            int value = 0;

            var setting = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == key);

            if(int.TryParse(setting?.Value, out value))
            {
                return value;
            }

            return 0;
        }
        /// <summary>
        /// Returns false when the key is missing or the value does not parse. bool.TryParse accepts
        /// only true or false in any letter case, so a value like 1 or yes also gives false.
        /// </summary>
        public async Task<bool> GetBoolSetting(string key)
        {
            bool value = false;

            var setting = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == key);

            bool.TryParse(setting?.Value, out value);

            return value;
        }


        #endregion

        #region Get Cache Private Methods

        /// <summary>
        /// Replaces the local barcode table with the server list. An empty list leaves the existing
        /// rows in place, and the table is cleared only when a row with a non-empty value exists.
        /// </summary>
        private async Task GetBarcodes()
        {
            List<Barcode> barcodes = await DataService.GetBarcodes();

            if (barcodes.Count > 0)
            {
                if ((await LocalRepo.SingleOrDefault<Barcode>(c => c.Value != "")) != null)
                {
                    await LocalRepo.ClearTable<Barcode>();
                }

                await LocalRepo.InsertAll<Barcode>(barcodes);
            }
        }
        /// <summary>
        /// Looks up barcodes in the local table by value or display name, comparing trimmed,
        /// lower-cased text; a null barcodeValue throws on Trim.
        /// </summary>
        public async Task<List<Barcode>> GetBarcodes(string barcodeValue, BarcodeType BarcodeType = BarcodeType.Unknown)
        {
            try
            {
                List<Barcode> b = null;
                var barcodeTrimmed = barcodeValue.Trim().ToLower();

                // Complex barcodes also match one alternate form of the scanned value, with a
                // leading zero either removed or padded in.
                if (BarcodeType == BarcodeType.Complex)
                {
                    string thisLeadingZeroTrimmedOrPadded = barcodeTrimmed;

                    if (barcodeTrimmed.StartsWith("0"))
                    {
                        //If barcode has leading 0 then remove it for sql lite query
                        //because the hosted version does not seem to retain leading zeros 
                        //and the locally stored barcode that comes from sql lite does retain leading 0
                        thisLeadingZeroTrimmedOrPadded = barcodeTrimmed.Substring(1, ((barcodeTrimmed.Length - 1)));
                    }
                    else
                    {
                        //if barcode doesn't have a leading zero then add one
                        //This is to handle cases where user scans an ean13 with a leading 0
                        //that is not in the soft db
                        thisLeadingZeroTrimmedOrPadded = barcodeTrimmed.PadLeft(14, '0');
                    }

                    // For example, a scan of 0123 also matches a stored 123, and a scan of
                    // 5012345678900 also matches 05012345678900, since PadLeft fills to 14
                    // characters. A value already 14 or more characters long is left unchanged by
                    // the padding.
                    b = await LocalRepo.QueryList<Barcode>(c => c.Value.ToLower() == barcodeTrimmed
                                                                    || c.Value.ToLower() == thisLeadingZeroTrimmedOrPadded
                                                                    || c.DisplayName.ToLower() == barcodeTrimmed);
                }
                else
                {
                    // Other barcode types match only the exact lower-cased value or display name.
                    b = await LocalRepo.QueryList<Barcode>(c => c.Value.ToLower() == barcodeTrimmed ||
                                                                c.DisplayName.ToLower() == barcodeTrimmed);
                }

                return b;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Needs a logged-in user, since the warehouse ID comes from
        /// AppContext.Instance.CurrentUserLogin; a null login faults the task. The table is
        /// replaced only when the server returns at least one item.
        /// </summary>
        private async Task GetStockItems()
        {
            List<StockItem> stockItems = await DataService.GetStockItems(AppContext.Instance.CurrentUserLogin.WarehouseID);

            if (stockItems.Count > 0)
            {
                if ((await LocalRepo.SingleOrDefault<StockItem>(c => c.StockItemID > 0)) != null)
                {
                    await LocalRepo.ClearTable<StockItem>();
                }

                await LocalRepo.InsertAll(stockItems);
            }
        }

        /// <summary>
        /// Replaces both the analysis code table and its value table, after first checking that
        /// each AnalysisCodeID occurs only once.
        /// </summary>
        private async Task GetSOPAnalysisCodes()
        {
            List<SOPAnalysisCode> SOPAnalysisCodes = await DataService.GetSOPAnalysisCodes();

            if (SOPAnalysisCodes.Count > 0)
            {
                int totalSOPAnalysisCodes = SOPAnalysisCodes.Count();
                int totalDistinctSOPAnalysisCodes = SOPAnalysisCodes
                                                        .GroupBy(g => g.AnalysisCodeID)
                                                        .Count();

                // For example, five codes with four distinct IDs throw here before anything is
                // cleared, so the existing local rows survive and UpdateCache records the fault.
                if (totalSOPAnalysisCodes != totalDistinctSOPAnalysisCodes)
                {
                    throw new Exception("Multiple SOPAnalysisCode records are linked to the same AnalysisCodeID");
                }

                if ((await LocalRepo.SingleOrDefault<SOPAnalysisCode>(c => c.AnalysisCodeID > 0)) != null)
                {
                    await LocalRepo.ClearTable<SOPAnalysisCode>();
                }

                if ((await LocalRepo.SingleOrDefault<SOPAnalysisCodeValue>(c => c.AnalysisCodeID > 0)) != null)
                {
                    await LocalRepo.ClearTable<SOPAnalysisCodeValue>();
                }

                // Codes are inserted first, then each code's own value list, so both tables are
                // rebuilt from the same server response.
                await LocalRepo.InsertAll(SOPAnalysisCodes);

                foreach (SOPAnalysisCode sopAnalysisCode in SOPAnalysisCodes)
                {
                    await LocalRepo.InsertAll(sopAnalysisCode.SOPAnalysisCodeValues);
                }
            }
        }

        /// <summary>
        /// Same replace pattern: clear only if a row with a positive ID exists, then insert. An
        /// empty result keeps the old rows.
        /// </summary>
        private async Task GetCountryCodes()
        {
            List<CountryCode> countryCodes = await DataService.GetCountryCodes();

            if (countryCodes.Count > 0)
            {
                if ((await LocalRepo.SingleOrDefault<CountryCode>(c => c.CountryCodeID > 0)) != null)
                {
                    await LocalRepo.ClearTable<CountryCode>();
                }

                await LocalRepo.InsertAll(countryCodes);
            }
        }

        private async Task GetProductGroupAttributes()
        {
            List<ProductGroupBatchAttribute> ProductGroupBatchAttributes = await DataService.GetProductGroupAttributes();

            if (ProductGroupBatchAttributes.Count > 0)
            {
                if ((await LocalRepo.SingleOrDefault<ProductGroupBatchAttribute>(c => c.ProductGroupBatchAttributeID > 0)) != null)
                {
                    await LocalRepo.ClearTable<ProductGroupBatchAttribute>();
                }

                await LocalRepo.InsertAll(ProductGroupBatchAttributes);
            }
        }

        /// <summary>
        /// Unlike the other loaders, this one accepts a null result and empties the local courier
        /// table whenever the server returns no couriers.
        /// </summary>
        private async Task GetCouriers()
        {
            List<Courier> Couriers = await DataService.GetCouriers();

            if (Couriers != null && Couriers.Count > 0)
            {
                if ((await LocalRepo.SingleOrDefault<Courier>(s => s.ObbezoCourierDelServiceID > 0)) != null)
                {
                    await LocalRepo.ClearTable<Courier>();
                }

                await LocalRepo.InsertAll(Couriers);
            }
            else
            {
                await LocalRepo.ClearTable<Courier>();
            }
        }

        private async Task GetLabelDefinitions()
        {
            List<LabelDefinition> labelDefinitions = await DataService.GetLabelDefinitions();

            if (labelDefinitions.Count > 0)
            {
                if ((await LocalRepo.SingleOrDefault<LabelDefinition>(c => c.LabelDefinitionID > 0)) != null)
                {
                    await LocalRepo.ClearTable<LabelDefinition>();
                }

                await LocalRepo.InsertAll(labelDefinitions);
            }
        }

        /// <summary>
        /// Merges server settings into the local table key by key. Existing keys are updated, new
        /// ones are inserted, and keys the server no longer sends stay as they are.
        /// </summary>
        private async Task GetSettings()
        {
            List<Setting> Settings = (await DataService.GetSettings()).ToList();
            Setting setting;

            foreach (Setting s in Settings)
            {

                setting = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == s.Key);
                if (setting == null)
                {
                    setting = new Setting();
                    setting.Key = s.Key;
                    setting.Value = s.Value;
                    await LocalRepo.Insert<Setting>(setting);
                }
                else
                {
                    setting.Value = s.Value;
                    await LocalRepo.Update<Setting>(setting);
                }

                // The API version is mirrored into Preferences as an integer so the check after
                // the loop can read it.
                if (s.Key == "SoftAPIVersionNumber")
                {
                    if (int.TryParse(s.Value, out int id))
                    {
                        Preferences.Set("SoftAPIVersionNumber", id);
                    }
                }

                // Any setting whose value parses as a boolean is also mirrored into Preferences
                // under its own key.
                if (bool.TryParse(s.Value, out bool value))
                {
                    Preferences.Set(s.Key, value);
                }
            }

            // Runs after the loop, so it sees the version just stored; if no version was ever
            // stored, the default 0 applies. Below 57, the four access flags are copied from
            // AccessSOP or AccessPutAway, each defaulting to false.
            if (Preferences.Get("SoftAPIVersionNumber", 0) < 57)
            {
                Preferences.Set("AccessWeighingScales", Preferences.Get("AccessSOP", false));
                Preferences.Set("AccessMultiItemTransfer", Preferences.Get("AccessPutAway", false));
                Preferences.Set("AccessSingleItemTransfer", Preferences.Get("AccessPutAway", false));
                Preferences.Set("AccessWarehouseTransfer", Preferences.Get("AccessPutAway", false));
            }
        }
        #endregion
    }
}
