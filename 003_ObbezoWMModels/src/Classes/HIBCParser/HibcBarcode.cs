/*
 * Parses a HIBC barcode string into a Barcode, or returns null when the text is empty, too short,
 * has more than three '/'-separated segments, or a segment fails to parse. Parse strips the '*'
 * and '+' delimiters, then runs ParsePrimary, ParseSecondary and ParseSupplemental on the segments
 * in that order. The helpers take no result parameter: they write into the static result object
 * and fields, so Parse must reset these before any helper runs. ParseSecondary uses
 * ExtractExpirationDate to take a flagged date off the front of its text and keep the rest as the
 * batch or serial number.
 */
using Obbezo.WM.Models.Infrastructure;

namespace Obbezo.WM.Models.Classes.HIBCParser;

public static class HibcBarcode
{
   #region "Public methods"
   /// <summary>
   /// Parse a HIBC barcode
   /// </summary>
   /// <param name="barcode">The HIBC barcode</param>
   public static Barcode Parse(string barcode)
   {
      // Only the step for the last segment sets this, and only after every earlier step returned
      // true. With four or more segments no branch runs, so Parse returns null.
      bool success = false;

      try
      {
         // The new Barcode and the field reset come before the empty check, so nothing from an
         // earlier call survives even when this call returns null.
         result = new Barcode();
         result.BarCodeUseByDate = DateTime.MinValue;
         result.BarCodeSellByDate = DateTime.MinValue;
         m_LabellerIdentificationCode = "";
         m_UnitOfMeasureQuantity = 1;
         m_ManufactureDate = new DateTime();
         if (String.IsNullOrEmpty(barcode)) return null;
         // Stars are trimmed before plus signs, so "*+A123PROD1*" becomes "A123PROD1". But
         // "+*A123PROD1" keeps its '*', because the leading '+' stops the first trim.
         barcode = barcode.TrimStart('*');
         barcode = barcode.TrimEnd('*');
         barcode = barcode.TrimStart('+');
         barcode = barcode.TrimEnd('+');
         if (barcode.Length < 4) return null;
         string[] segs = barcode.Split('/');
         if (segs.Length == 1) success = ParsePrimary(barcode);
         else if (segs.Length == 2)
         {
            if (ParsePrimary(segs[0])) success = ParseSecondary(segs[1]);
         }
         else if (segs.Length == 3)
         {
            // && short-circuits, so the secondary segment is skipped when the primary fails, and
            // the supplemental segment is parsed only when both succeed.
            if (ParsePrimary(segs[0]) && ParseSecondary(segs[1])) success = ParseSupplemental(segs[2]);
         }
         if (success) return result;
         return null;
      }
      catch
      {
         throw;
      }

   }
   #endregion
   #region "Private methods"
   /// <summary>
   /// The first four characters become the labeller code and the last character must parse as an
   /// integer unit quantity. What lies between becomes the stock code, value and display name.
   /// Example: "A123PROD1" gives "A123", 1 and "PROD"; "A1231" gives an empty stock code;
   /// "A123PRODX" fails.
   /// </summary>
   private static bool ParsePrimary(string barcode)
   {
      try
      {
         if (barcode.Length < 4) return false;
         m_LabellerIdentificationCode = barcode.Substring(0, 4);
         barcode = barcode.Remove(0, 4);
         if (barcode.Length < 1) return false;
         if (int.TryParse(barcode.Substring(barcode.Length - 1), out m_UnitOfMeasureQuantity))
         {
            barcode = barcode.Remove(barcode.Length - 1);
         }
         else return false;
         result.BarCodeStockCode = barcode;
         result.Value = barcode;
         result.DisplayName = barcode;
         // Stock code doesn't need parsing
         return true;
      }
      catch
      {
         throw;
      }
   }

   /// <summary>
   /// "$$8" and "$$9" are followed by a two- or five-digit quantity, then a flagged date and a
   /// batch or serial. Any other start goes straight to date extraction. Text of three characters
   /// or fewer sets nothing and still counts as success.
   /// </summary>
   private static bool ParseSecondary(string barcode)
   {
      decimal qty = 1;
      try
      {
         if (barcode.Length > 3)
         {
            // The first 3 characters are removed; the default case puts back all but a leading
            // "$$", so its first character is the date format flag.
            string prefix = barcode.Substring(0, 3);
            barcode = barcode.Remove(0, prefix.Length);
            switch (prefix)
            {
               case "$$8":
                  // Example: "$$805" followed by more text sets quantity 5. Fewer than two
                  // characters after the prefix, or nothing after the quantity, makes Substring
                  // throw, and the exception leaves Parse.
                  if (decimal.TryParse(barcode.Substring(0, 2), out qty))
                  {
                     barcode = barcode.Remove(0, 2);
                     result.BarCodeQuantity = qty;
                     barcode = ExtractExpirationDate(barcode);
                     if (barcode.Length > 0)
                     {
                        result.BarCodeBatchSerialNumber = barcode;
                     }
                  }
                  else return false;
                  break;
               case "$$9":
                  if (decimal.TryParse(barcode.Substring(0, 5), out qty))
                  {
                     barcode = barcode.Remove(0, 5);
                     result.BarCodeQuantity = qty;
                     barcode = ExtractExpirationDate(barcode);
                     if (barcode.Length > 0)
                     {
                        result.BarCodeBatchSerialNumber = barcode;
                     }
                  }
                  else return false;
                  break;
               default:
                  // Extract expiration if any
                  barcode = ExtractExpirationDate(prefix.Substring(prefix.StartsWith("$$") ? 2 : 0) + barcode);
                  if (barcode.Length > 0)
                  {
                     result.BarCodeBatchSerialNumber = barcode;
                  }
                  break;
            }
         }
         return true;
      }
      catch
      {
         throw;
      }
   }
   /// <summary>
   /// Looks at the three-character prefix: "14D" sets the use-by date and "16D" the manufacture
   /// date, each read from the eight yyyyMMdd characters that follow. Any other text, or three
   /// characters or fewer, changes nothing and returns true.
   /// </summary>
   private static bool ParseSupplemental(string barcode)
   {
      int qty = 0;
      string date;
      try
      {
         if (barcode.Length > 3)
         {
            string prefix = barcode.Substring(0, 3);
            switch (prefix)
            {
               // This runs after ParseSecondary, so a "14D" date replaces any use-by date taken
               // from the secondary segment.
               case "14D":
                  date = barcode.Substring(3, barcode.Length - 3);
                  try
                  {
                     // Too few characters or an invalid date throw inside this inner try and are
                     // swallowed, so the earlier use-by date stays.
                     result.BarCodeUseByDate = DateTime.ParseExact(date.Substring(0, 8), "yyyyMMdd", null);
                  }
                  catch
                  {

                  }
                  break;
               case "16D":
                  date = barcode.Substring(3, barcode.Length - 3);
                  try
                  {
                     m_ManufactureDate = DateTime.ParseExact(date.Substring(0, 8), "yyyyMMdd", null);
                  }
                  catch
                  {

                  }
                  break;
               case "S":
                  result.BarCodeBatchSerialNumber = barcode.Substring(3, barcode.Length - 3);
                  break;
               case "Q":
                  if (int.TryParse(barcode.Substring(3, barcode.Length - 3), out qty))
                  {
                     result.BarCodeQuantity = qty;
                  }
                  break;
            }
         }
         return true;
      }
      catch
      {
         throw;
      }
   }

   /// <summary>
   /// The first character picks the date format and is always removed. The date is taken from the
   /// front, as long as its format. Example: "3250630LOT1" gives 30 Jun 2025 and "LOT1". An empty
   /// input throws.
   /// </summary>
   private static string ExtractExpirationDate(string Barcode)
   {
      string format = "";
      string dateStr = "";

      try
      {
         string workingBarcode = Barcode;
         string prefix = workingBarcode.Substring(0, 1);
         workingBarcode = workingBarcode.Remove(0, prefix.Length);
         // A flag outside 1-6 leaves dateStr empty, so no date is read and only the flag character
         // is removed.
         switch (prefix)
         {
            case "1":
               format = "MMyy";
               // Text shorter than the format throws here, outside the inner try, and the
               // exception reaches Parse's caller.
               dateStr = workingBarcode.Substring(0, 4);
               break;
            case "2":
               format = "MMddyy";
               dateStr = workingBarcode.Substring(0, 6);
               break;
            case "3":
               format = "yyMMdd";
               dateStr = workingBarcode.Substring(0, 6);
               break;
            case "4":
               format = "yyMMddHH";
               dateStr = workingBarcode.Substring(0, 8);
               break;
            case "5":
               format = "yyDDD";
               // Example: "525032" reads year 25 and day 032, which gives 1 January plus 31 days,
               // that is 1 February.
               dateStr = workingBarcode.Substring(0, 5);
               break;
            case "6":
               format = "yyDDDHH";
               // The two hour digits are removed along with the date, but the Julian calculation
               // reads only the year and day digits.
               dateStr = workingBarcode.Substring(0, 7);
               break;
         }
         // The Julian forms (DDD, day of the year) are counted from 1 January. On parse failure
         // the text is returned with only the flag character removed.
         if (dateStr.Length > 0)
         {
            try
            {
               result.BarCodeUseByDate = format.Contains("DDD")
                  ? DateTime.ParseExact(dateStr.Substring(0, 2), "yy", null).AddDays(int.Parse(dateStr.Substring(2, 3)) - 1)
                  : DateTime.ParseExact(dateStr, format, null);
               workingBarcode = workingBarcode.Remove(0, dateStr.Length);
            }
            catch
            {

            }
         }
         return workingBarcode;
      }
      catch
      {
         throw;
      }

   }
   #endregion

   #region "Private field members"
   /// <summary>
   /// Every call shares these: Parse resets them and the private helpers write to them, so the
   /// helpers only make sense inside a Parse call.
   /// </summary>
   private static Barcode result = new Barcode();
   private static string m_LabellerIdentificationCode = "";
   private static int m_UnitOfMeasureQuantity = 1;
   private static DateTime m_ManufactureDate = new DateTime();
   #endregion
}
