using System;
using System.Linq;

namespace Obbezo.WM.Models.Classes
{
    /// <summary>
    /// Parses the barcodes according to the config defined in ws_config.cfw
    /// </summary>
    /// <remarks>In order to keep compatibility with Version 1 Format barcodes (which don't support Use By Date) 
    /// the parser has overloads for different types of outputs.
    /// i.e. If you want to use it in the Miinivan VM then you'll just need the StockCode and Quantity, 
    /// whereas if you want to use it in the PutAway VM you'll need the StockCode, Quantity and UBD</remarks>
    public class CustomBarcodeParser
    {
        /// <summary>
        /// Parses the barcodes output format firstly used by Mini Van VM
        /// </summary>
        /// <param name="barcode"></param>
        /// <returns></returns>
        public static CustomBarcode Parse(string barcode, string CustomBarcodeFormat)
        {
            // Positions of each named field within the format; -1 means the format lacks that
            // field and it keeps its default.
            int nPosStart = -1;
            int nPosEnd = -1;
            int nCurrentField = 0;

            int nStockCodePosition = -1;
            int nIDNumberPosition = -1;
            int nQuantityPosition = -1;
            int nUseByDatePosition = -1;

            try
            {
                // No format means no parsing; null is also returned for any exception, so callers
                // must handle null.
                if (string.IsNullOrEmpty(CustomBarcodeFormat))
                {
                    return null;
                }


                // The format uses the same separators as barcodes, e.g. "StockCode@Quantity" gives
                // two fields, StockCode at 0 and Quantity at 1.
                int nNumFields = CustomBarcodeFormat.Split(GroupSeparators).Count();
                while (nCurrentField < nNumFields)
                {
                    nPosStart = nPosEnd + 1;
                    // The last field has no trailing separator, so it runs to the end of the
                    // string.
                    nPosEnd = CustomBarcodeFormat.IndexOfAny(GroupSeparators, nPosStart) > -1 ? CustomBarcodeFormat.IndexOfAny(GroupSeparators, nPosStart) : CustomBarcodeFormat.Length;
                    string substring = CustomBarcodeFormat.Substring(nPosStart, nPosEnd - nPosStart);

                    switch (CustomBarcodeFormat.Substring(nPosStart, nPosEnd - nPosStart))
                    {
                        // Field names are matched case-sensitively; unknown names occupy a
                        // position but are ignored.
                        case "StockCode": nStockCodePosition = nCurrentField;
                            break;
                        case "IDNumber": nIDNumberPosition = nCurrentField;
                            break;
                        case "Quantity": nQuantityPosition = nCurrentField;
                            break;
                        case "UseByDate": nUseByDatePosition = nCurrentField;
                            break;
                        default:
                            break;
                    }
                    nCurrentField = nCurrentField + 1;
                }

                CustomBarcode result = new CustomBarcode();
                // Defaults used when the barcode has no such field or its value does not parse.
                result.Quantity = 1;
                result.StockCode = "";
                result.IDNumber = "";

                nCurrentField = 0;
                // Empty pieces from doubled separators are dropped, so fields shift left; a
                // barcode with fewer pieces than the format throws on indexing and yields null.
                string[] barcodeSplitted = barcode.Split(GroupSeparators);

                // Remove empty entries
                barcodeSplitted = barcodeSplitted.Where(w => !string.IsNullOrEmpty(w)).ToArray();

                while (nCurrentField < nNumFields)
                {
                    string substring = barcodeSplitted[nCurrentField];
                    if (nCurrentField == nStockCodePosition)
                    {
                        result.StockCode = substring;
                    }
                    if (nCurrentField == nIDNumberPosition)
                    {
                        result.IDNumber = substring;

                    }
                    if (nCurrentField == nQuantityPosition)
                    {
                        decimal qty;
                        decimal.TryParse(substring, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out qty);
                        // Zero, negative or unparsable quantities become 1.
                        qty = qty > 0 ? qty : 1;
                        result.Quantity = qty;
                    }
                    if (nCurrentField == nUseByDatePosition)
                    {
                        DateTime ubd;
                        // Six digits as year, month, day, e.g. "250131" is 31 Jan 2025; a failed
                        // parse leaves DateTime.MinValue.
                        DateTime.TryParseExact(substring, "yyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out ubd);
                        result.UseByDate = ubd;
                    }

                    nCurrentField = nCurrentField + 1;
                }

                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Shared static state: setting GroupSeparators changes parsing for every caller.
        /// </summary>
        private static char[] groupSeparators = new char[] { '@', (char)29, (char)32, ',' };
        /// <summary>
        /// The character used to separate Barcode Groups
        /// </summary>
        public static char[] GroupSeparators
        {
            get { return groupSeparators; }
            set { groupSeparators = value; }
        }
    }

    public class CustomBarcode
    {
        public string StockCode { get; set; }
        public decimal Quantity { get; set; }
        public string IDNumber { get; set; }
        public DateTime UseByDate { get; set; }
    }
}
