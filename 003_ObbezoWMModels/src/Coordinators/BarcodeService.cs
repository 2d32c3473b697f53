/*
 * Turns a scanned string into a Barcode by looking it up in the app's barcode data, and falls back
 * in turn to a configured custom format, a leading-'+' parse and GS1 element parsing. Resolve is
 * the entry point: it normalises the scan, takes a few early exits, and then calls ResolveBarcode
 * for each candidate code it pulls from the scan. ResolveBarcode does the lookup itself; when
 * several distinct records match, it sends a choice message through WeakReferenceMessenger and
 * waits for the user's pick. Every Barcode this class returns carries the raw, untrimmed scan in
 * FullScannedBarcode, and parsed fields such as batch, quantity and dates are copied onto the
 * matched record.
 */
using CommunityToolkit.Mvvm.Messaging;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.GS1Parser;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Stock;

namespace Obbezo.WM.Models.Coordinators
{
    /// <summary>
    /// Uses two injected dependencies: the local repository for settings, stock items and batch
    /// attributes, and the app data coordinator for barcode lookups and boolean settings.
    /// </summary>
    public class BarcodeService : IBarcodeService
    {
        IAsyncLocalRepository LocalRepo;
        IAppDataCoordinator AppData;

        public BarcodeService(IAsyncLocalRepository repo, IAppDataCoordinator appData)
        {
            this.LocalRepo = repo;
            this.AppData = appData;
        }

        /// <summary>
        /// Returns the single matching record, a record the user picks when matches differ, or null
        /// when nothing matches or the user cancels. Each match gets fullScannedBarcode stamped
        /// onto it before it is returned.
        /// </summary>
        public async Task<Barcode?> ResolveBarcode(string barcodeValue, string fullScannedBarcode, BarcodeType BarcodeType = BarcodeType.Unknown)
        {
            var matches = await AppData.GetBarcodes(barcodeValue, BarcodeType);
            if (matches.Count == 1)
            {
                matches.First().FullScannedBarcode = fullScannedBarcode;
                return matches.First();
            }
            else if (matches.Count > 1)
            {
                // Matches are grouped by the "DisplayName - Type" label shown to the user. When
                // two matches share a label, the later one replaces the earlier, so records that
                // look the same collapse into one choice.
                var Items = new Dictionary<string, Barcode>();
                foreach (var c in matches)
                {
                    c.FullScannedBarcode = fullScannedBarcode; 
                    if (Items.ContainsKey($"{c.DisplayName} - {c.Type}"))
                    {
                        Items[$"{c.DisplayName} - {c.Type}"] = c;
                    }
                    else
                    {
                        Items.Add($"{c.DisplayName} - {c.Type}", c);
                    }
                }

                // The completion source lets one awaited task cover both cases: the result is set
                // at once when only one label remains, or later from the message callback.
                var tcs = new TaskCompletionSource<Barcode?>();
                if (Items.Count == 1)
                {
                    tcs.TrySetResult(Items.Values.First());
                }
                else
                { 
                    // The returned task stays pending until a recipient invokes OnCompleted. The
                    // keys go out as the choice list, so the label the recipient hands back is
                    // used to look up the record.
                    WeakReferenceMessenger.Default.Send(new Obbezo.WM.Models.Classes.Messaging.MessagingServiceChoice()
                    {
                        Title = $"Duplicate Barcode Recognised",
                        Cancel = $"Cancel",
                        Items = Items.Keys.ToArray(),
                        OnCompleted = result =>
                        {
                            if (Items.ContainsKey(result))
                            {
                                tcs.TrySetResult(Items[result]);
                            }
                            else
                            {
                                // Any result that is not one of the offered labels, such as the
                                // Cancel text, resolves to null.
                                tcs.TrySetResult(null);
                            }
                        }

                    });
                }

                return await tcs.Task;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Tries each interpretation in a fixed order and returns the first that succeeds: excluded
        /// view, login JSON, direct lookup, custom format, leading '+', then GS1 elements. A scan
        /// that fits none of them comes back as an Unknown barcode whose value is the scan text.
        /// </summary>
        public virtual async Task<Barcode?> Resolve(string barcodeValue, List<BarcodeType>? expectedTypes = null, string viewName = null)
        {
            // Scans from views in this list skip every lookup and are returned as Unknown with the
            // trimmed value.
            List<string> excludedVNames = new()
            {
                "Obbezo.WM.Views.POP.ReceivePO"
            };

            // Keeps the scan before trimming, so every result can report exactly what the scanner
            // sent.
            var thisFullScannedBarcode = barcodeValue;

            barcodeValue = barcodeValue.Trim();

            // Only the text before the first CRLF is used, except on the serial popup view, which
            // keeps every line. For example, "ABC\r\nDEF" becomes "ABC" on any other view.
            if (barcodeValue.Contains("\r\n") && viewName != "Obbezo.WM.Views.Stock.SerialRequiredPopup")
            {
                barcodeValue = barcodeValue.Substring(0, barcodeValue.IndexOf("\r\n"));
            }

            if (!string.IsNullOrWhiteSpace(viewName) && excludedVNames.Contains(viewName))
            {
                return new Barcode()
                {
                    Value = barcodeValue,
                    DisplayName = barcodeValue,
                    Type = BarcodeType.Unknown,
                    FullScannedBarcode = thisFullScannedBarcode

                };
            }

            // A login QR code holds the login's JSON.
            if (barcodeValue.StartsWith("{"))
                return new Barcode() { Value = barcodeValue, DisplayName = "Login Configuration", Type = BarcodeType.LoginConfiguration, FullScannedBarcode = thisFullScannedBarcode };

            // Tries the whole trimmed scan as a known barcode first. If it is found, none of the
            // parsers below run and it is returned at the end.
            Barcode? matches = await ResolveBarcode(barcodeValue, thisFullScannedBarcode);

            if (matches == null)
            {
                // The CustomBarcodeFormat setting drives CustomBarcodeParser. When the parser
                // yields a stock code, that code is looked up in place of the whole scan.
                var cbf = await LocalRepo.SingleOrDefault<Setting>(c => c.Key == "CustomBarcodeFormat");
                var CustomBarcodeFormat = cbf?.Value;

                if (CustomBarcodeFormat != string.Empty)
                {
                    var CustomBarcode = CustomBarcodeParser.Parse(barcodeValue, CustomBarcodeFormat);
                    if (CustomBarcode != null && CustomBarcode.StockCode != null)
                    {
                        matches = await ResolveBarcode(CustomBarcode.StockCode, thisFullScannedBarcode);
                        if (matches != null)
                        {
                            // Fields parsed from the scan are copied onto the looked-up record,
                            // and the record is marked Complex.
                            matches.BarCodeBatchSerialNumber = CustomBarcode.IDNumber;
                            matches.BarCodeQuantity = CustomBarcode.Quantity;
                            matches.BarCodeStockCode = CustomBarcode.StockCode;
                            matches.BarCodeUseByDate = CustomBarcode.UseByDate;
                            matches.Type = BarcodeType.Complex;

                            // The batch attributes of the stock item's product group are attached
                            // so callers can ask for them. This step is skipped when no stock item
                            // has the record's ForeignID.
                            var stockItem = await this.LocalRepo.SingleOrDefault<StockItem>(c => c.StockItemID == matches.ForeignID);

                            if (stockItem != null)
                            {
                                matches.ProductGroupBatchAttributes = await this.LocalRepo.QueryList<ProductGroupBatchAttribute>(c => c.ProductGroupID == stockItem.ProductGroupID);
                            }

                            return matches;
                        }
                        else
                        {
                            // Formats that carry an IDNumber but name no StockCode still give a
                            // result when the lookup fails: a new Complex barcode holding only the
                            // parsed fields.
                            if (CustomBarcodeFormat.Contains("IDNumber") && !CustomBarcodeFormat.Contains("StockCode"))
                            {
                                matches = new Barcode();
                                matches.BarCodeBatchSerialNumber = CustomBarcode.IDNumber;
                                matches.BarCodeQuantity = CustomBarcode.Quantity;
                                matches.BarCodeStockCode = CustomBarcode.StockCode;
                                matches.BarCodeUseByDate = CustomBarcode.UseByDate;
                                matches.Type = BarcodeType.Complex;
                                matches.FullScannedBarcode = thisFullScannedBarcode;
                                return matches;
                            }
                        }
                    }
                }


                // Scans starting with '+' go to HibcBarcode.Parse. A successful parse is looked up
                // by its Value, and if that lookup fails the parsed value is returned as Unknown.
                if (barcodeValue.StartsWith("+"))
                {
                    var hibcBarcode = Classes.HIBCParser.HibcBarcode.Parse(barcodeValue);
                    if (hibcBarcode != null)
                    {
                        matches = await ResolveBarcode(hibcBarcode.Value, thisFullScannedBarcode);
                        if (matches == null)
                        {
                            return new Barcode()
                            {
                                Value = hibcBarcode.Value,
                                DisplayName = hibcBarcode.DisplayName,
                                Type = BarcodeType.Unknown,
                                FullScannedBarcode = thisFullScannedBarcode

                            };
                        }

                        matches.BarCodeBatchSerialNumber = hibcBarcode.BarCodeBatchSerialNumber;
                        matches.BarCodeQuantity = hibcBarcode.BarCodeQuantity;
                        matches.BarCodeStockCode = hibcBarcode.BarCodeStockCode;
                        matches.BarCodeUseByDate = hibcBarcode.BarCodeUseByDate;
                        matches.Type = BarcodeType.Complex;

                        var stockItem = await this.LocalRepo.SingleOrDefault<StockItem>(c => c.StockItemID == matches.ForeignID);

                        if (stockItem != null)
                        {
                            matches.ProductGroupBatchAttributes = await this.LocalRepo.QueryList<ProductGroupBatchAttribute>(c => c.ProductGroupID == stockItem.ProductGroupID);
                        }

                        return matches;
                    }
                }



                // Any exception thrown while parsing or resolving GS1 elements is swallowed, and
                // the scan falls through to the Unknown result at the end.
                try
                {
                    // Whether "(00)" was written explicitly is checked before parsing, because
                    // only an unbracketed 00 element has its length tested below.
                    var HasBracket00 = barcodeValue.Contains("(00)");
                    // Leading group separators are stripped before parsing. This changed value is
                    // also what the Unknown fallback at the end reports.
                    barcodeValue = barcodeValue.TrimStart(GS1.GroupSeparators);
                    var ComplexBarcode = GS1.Parse(barcodeValue, true);
                    if (ComplexBarcode.Keys.Any(a => a.AI == "00") && !HasBracket00)
                    {
                        // An unbracketed 00 element whose value is not 18 characters long has its
                        // key renamed to "xx". It then no longer counts as 00 in any of the checks
                        // below, including the pallet checks.
                        if (ComplexBarcode.FirstOrDefault(f => f.Key.AI == "00").Value.Length != 18)
                        {
                            ComplexBarcode.Keys.FirstOrDefault(f => f.AI == "00").AI = "xx";
                        }
                    }

                    // GS1 handling only goes on when at least one of these elements is present.
                    // Otherwise control leaves the try block and the scan becomes Unknown.
                    if (ComplexBarcode.Keys.Any(a => a.AI == "00" || a.AI == "01" || a.AI == "02" || a.AI == "10" || a.AI == "21" || a.AI == "241"))
                    {
                        if (ComplexBarcode.Keys.Any(a => a.AI == "01" || a.AI == "02"))
                        {

                            // The 01 or 02 value is looked up with its leading zeros removed, so
                            // "00012345" is looked up as "12345". The lookup asks for the Complex
                            // type.
                            matches = await ResolveBarcode(ComplexBarcode.Where(w => w.Key.AI == "01" || w.Key.AI == "02").First().Value.Trim().TrimStart('0'), thisFullScannedBarcode, BarcodeType.Complex);
                            if (matches == null)
                            {
                                return new Barcode()
                                {
                                    Value = barcodeValue,
                                    DisplayName = ComplexBarcode.Where(w => w.Key.AI == "01" || w.Key.AI == "02").First().Value.Trim().TrimStart('0'),
                                    Type = BarcodeType.Unknown,
                                    FullScannedBarcode = thisFullScannedBarcode

                                };
                            }
                            else
                            {
                                if (ComplexBarcode.Keys.Any(a => a.AI == "00"))
                                {
                                    // When a 00 element is also present, the shipping container
                                    // becomes the display name. The Pallet type set here is later
                                    // replaced by Complex before the record is returned.
                                    matches.Value = barcodeValue;
                                    matches.DisplayName = ComplexBarcode.Where(w => w.Key.AI == "00").First().Value.Trim();
                                    matches.BarCodeShippingContainer = matches.DisplayName;
                                    matches.Type = BarcodeType.Pallet;
                                }
                            }
                        }
                        else if (ComplexBarcode.Keys.Any(a => a.AI == "241"))
                        {
                            // A 241 element is used as the stock code when neither 01 nor 02 is
                            // present, and it is looked up as is, without stripping zeros.
                            matches = await ResolveBarcode(ComplexBarcode.Where(w => w.Key.AI == "241").First().Value.Trim(), thisFullScannedBarcode, BarcodeType.Complex);
                            if (matches == null)
                            {
                                return new Barcode()
                                {
                                    Value = barcodeValue,
                                    DisplayName = ComplexBarcode.Where(w => w.Key.AI == "241").First().Value.Trim(),
                                    Type = BarcodeType.Unknown,
                                    FullScannedBarcode = thisFullScannedBarcode
                                };
                            }
                            else
                            {
                                if (ComplexBarcode.Keys.Any(a => a.AI == "00"))
                                {
                                    matches.Value = barcodeValue;
                                    matches.DisplayName = ComplexBarcode.Where(w => w.Key.AI == "00").First().Value.Trim();
                                    matches.BarCodeShippingContainer = matches.DisplayName;
                                    matches.Type = BarcodeType.Pallet;
                                }
                            }
                        }
                        else 
                        {
                            // A scan whose only element is 00 is returned straight away as a
                            // Pallet barcode, with the 00 value as both display name and shipping
                            // container.
                            if (ComplexBarcode.Keys.Any(a => a.AI == "00") && ComplexBarcode.Keys.Count == 1)
                            {
                                return new Barcode()
                                {
                                    Value = barcodeValue,
                                    DisplayName = ComplexBarcode.Where(w => w.Key.AI == "00").First().Value.Trim(),
                                    BarCodeShippingContainer = ComplexBarcode.Where(w => w.Key.AI == "00").First().Value.Trim(),
                                    Type = BarcodeType.Pallet,
                                    FullScannedBarcode = thisFullScannedBarcode
                                };
                            }
                            else if (barcodeValue.Any(a =>GS1.GroupSeparators.Contains(a)))
                            {
                                // A scan with other elements and a group separator, but no stock
                                // code, still has its parsed fields filled in, on a new Barcode
                                // with no record behind it.
                                matches = new Barcode();
                            }
                            else
                            {
                                return new Barcode()
                                {
                                    Value = barcodeValue,
                                    DisplayName = barcodeValue,
                                    Type = BarcodeType.Unknown,
                                    FullScannedBarcode = thisFullScannedBarcode

                                };
                            }

                       
                        }


                        matches.ComplexBarcode = ComplexBarcode;

                            // Batch or serial takes the 10 or 21 element that comes first in parse
                            // order. Any element that is missing yields null, because
                            // FirstOrDefault returns a default pair.
                            matches.BarCodeBatchSerialNumber = ComplexBarcode.Where(w => w.Key.AI == "10" || w.Key.AI == "21").FirstOrDefault().Value;


                        matches.BarCodeBatchNumber = ComplexBarcode.Where(w => w.Key.AI == "10").FirstOrDefault().Value;
                        matches.BarCodeSerialNumber = ComplexBarcode.Where(w => w.Key.AI == "21").FirstOrDefault().Value;

                        // For a four-digit element starting with "3", the last digit gives the
                        // number of decimal places. For example, element 3103 with value "001500"
                        // gives 1500 / 10^3 = 1.5. A quantity that is zero or fails to parse
                        // becomes 1.
                        if (ComplexBarcode.Any(a => a.Key.LengthOfAI == 4 && a.Key.AI.StartsWith("3")))
                        {
                            double.TryParse(ComplexBarcode.Where(w => w.Key.LengthOfAI == 4 && w.Key.AI.StartsWith("3")).FirstOrDefault().Value, out var d);
                            double.TryParse((ComplexBarcode.Where(w => w.Key.LengthOfAI == 4 && w.Key.AI.StartsWith("3")).FirstOrDefault().Key.AI.Last()).ToString(), out var a);
                            if (d > 0 && a > 0)
                            {
                                d = d / Math.Pow(10, a);
                            }

                            d = d > 0 ? d : 1;

                            matches.BarCodeQuantity = (decimal)d;
                        }
                        else
                        {
                            decimal _q = 0;
                            // Without such an element, the quantity comes from element 30 or 37
                            // and also defaults to 1 when it is zero, missing or unparsable.
                            decimal.TryParse(ComplexBarcode.Where(w => w.Key.AI == "30" || w.Key.AI == "37").FirstOrDefault().Value, out _q);
                            matches.BarCodeQuantity = _q > 0 ? _q : 1;
                        }

                        if (ComplexBarcode.Any(a => a.Key.AI == "01" || a.Key.AI == "02"))
                        {
                            matches.BarCodeStockCode = ComplexBarcode.Where(w => w.Key.AI == "01" || w.Key.AI == "02").FirstOrDefault().Value.Trim().TrimStart('0');
                        }
                        else if (ComplexBarcode.Any(a => a.Key.AI == "241"))
                        {
                            matches.BarCodeStockCode = ComplexBarcode.Where(w => w.Key.AI == "241").FirstOrDefault().Value.Trim();
                        }

                        // In "yyMM00" the trailing zeros are literal characters, so a day of "00"
                        // parses as the first of the month. It is then moved to the month's last
                        // day, so "250300" gives 31 March 2025.
                        if(DateTime.TryParseExact(ComplexBarcode.Where(w => w.Key.AI == "17").FirstOrDefault().Value, "yyMM00", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d1))
                        {
                            d1 = d1.AddMonths(1).AddDays(-1);
                            matches.BarCodeUseByDate = d1;
                        }

                        // A real day overrides the month-end value set above. "250315" fails the
                        // first pattern and gives 15 March here, while "250300" fails this pattern
                        // and keeps the month-end date.
                        if (DateTime.TryParseExact(ComplexBarcode.Where(w => w.Key.AI == "17").FirstOrDefault().Value, "yyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out d1))
                        {
                            matches.BarCodeUseByDate = d1;
                        }

                        // The sell-by date follows the same two-pattern rule as the use-by date,
                        // applied to element 15.
                        if (DateTime.TryParseExact(ComplexBarcode.Where(w => w.Key.AI == "15").FirstOrDefault().Value, "yyMM00", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d2))
                        {
                            d2 = d2.AddMonths(1).AddDays(-1);
                            matches.BarCodeSellByDate = d2;
                        }

                        if (DateTime.TryParseExact(ComplexBarcode.Where(w => w.Key.AI == "15").FirstOrDefault().Value, "yyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out d2))
                        {
                            matches.BarCodeSellByDate = d2;
                        }


                        // When this setting is on, the two dates are swapped after both have been
                        // parsed, and this includes swapping in a null value.
                        if ((await this.AppData.GetBoolSetting("SwapUseByAndSellByDates")))
                        {
                            var _temp = matches.BarCodeUseByDate;
                            matches.BarCodeUseByDate = matches.BarCodeSellByDate;
                            matches.BarCodeSellByDate = _temp;
                        }

                        // Every record that reaches this point is returned as Complex, whatever
                        // type was set on it earlier in this block.
                        matches.Type = BarcodeType.Complex;

                        // Batch attributes are loaded only for a record with a positive ForeignID,
                        // so a new Barcode created above without a record skips this step.
                        if (matches.ForeignID > 0)
                        {
                            var stockItem = await this.LocalRepo.SingleOrDefault<StockItem>(c => c.StockItemID == matches.ForeignID);

                            if (stockItem != null)
                            {
                                matches.ProductGroupBatchAttributes = await this.LocalRepo.QueryList<ProductGroupBatchAttribute>(c => c.ProductGroupID == stockItem.ProductGroupID);
                            }
                        }

                        return matches;
                    }
                }
                catch (Exception)
                {


                }
               
                // Reached when no GS1 element applied or an exception was caught. The value is the
                // trimmed scan with any leading group separators removed.
                return new Barcode()
                {
                    Value = barcodeValue,
                    DisplayName = barcodeValue,
                    Type = BarcodeType.Unknown,
                    FullScannedBarcode = thisFullScannedBarcode

                };
            }

            // Only a direct match from the first lookup gets here, unchanged apart from its
            // FullScannedBarcode.
            return matches;
        }

    }
}
