using System.Text.RegularExpressions;

namespace Obbezo.WM.Models.Classes.GS1Parser;

/// <summary>
/// Splits GS1 element strings (GS1-128, GS1 DataMatrix) into their application identifiers (AIs).
/// Both the scanned form, where a variable-length field ends at a group separator, and the
/// human-readable form with the AIs in brackets, e.g. "(01)05012345678900(10)AB12", are read.
/// Each result key is a new AII, so callers may change it.
/// </summary>
public static class GS1
{
   /// <summary>
   /// An application identifier: its code, name, length of code and the length of its data
   /// (the maximum when the data is variable-length, FNC1 ending the field).
   /// </summary>
   public class AII
   {
      public string AI { get; set; }
      public string Description { get; set; }
      public int LengthOfAI { get; set; }
      public int LengthOfData { get; set; }
      public bool FNC1 { get; set; }

      public AII(string ai, string description, int lengthOfAI, int lengthOfData, bool fnc1)
      {
         AI = ai; Description = description; LengthOfAI = lengthOfAI; LengthOfData = lengthOfData; FNC1 = fnc1;
      }

      public override string ToString() => $"({AI}) {Description}";
   }

   /// <summary>
   /// The group separator (ASCII 29) that ends a variable-length field.
   /// </summary>
   public static char[] GroupSeparators { get; } = { (char)29 };

   // Code, name, length of data, variable. The 4-digit measure AIs (310n-369n, the last digit
   // being the decimal places) are listed by their first three digits.
   static readonly (string AI, string Name, int Length, bool Variable)[] Table =
   {
      ("00", "SSCC", 18, false), ("01", "GTIN", 14, false), ("02", "CONTENT", 14, false),
      ("10", "BATCH/LOT", 20, true), ("11", "PROD DATE", 6, false), ("12", "DUE DATE", 6, false),
      ("13", "PACK DATE", 6, false), ("15", "BEST BEFORE", 6, false), ("16", "SELL BY", 6, false),
      ("17", "USE BY", 6, false), ("20", "VARIANT", 2, false), ("21", "SERIAL", 20, true),
      ("22", "CPV", 20, true), ("240", "ADDITIONAL ID", 30, true), ("241", "CUST. PART NO.", 30, true),
      ("242", "MTO VARIANT", 6, true), ("250", "SECONDARY SERIAL", 30, true), ("251", "REF. TO SOURCE", 30, true),
      ("30", "VAR. COUNT", 8, true), ("37", "COUNT", 8, true), ("400", "ORDER NUMBER", 30, true),
      ("401", "GINC", 30, true), ("402", "GSIN", 17, false), ("403", "ROUTE", 30, true),
      ("410", "SHIP TO LOC", 13, false), ("411", "BILL TO", 13, false), ("412", "PURCHASE FROM", 13, false),
      ("413", "SHIP FOR LOC", 13, false), ("414", "LOC No", 13, false), ("415", "PAY TO", 13, false),
      ("420", "SHIP TO POST", 20, true), ("421", "SHIP TO POST", 12, true), ("422", "ORIGIN", 3, false),
      ("7003", "EXPIRY TIME", 10, false), ("8005", "PRICE PER UNIT", 6, false), ("90", "INTERNAL", 30, true)
   };

   static AII Find(string data, int at)
   {
      foreach (var length in new[] { 2, 3, 4 })
      {
         if (at + length > data.Length)
            break;
         var code = data.Substring(at, length);
         if (length == 3 && code[0] == '3' && code[1] >= '1' && code[1] <= '6' && char.IsDigit(code[2]) && at + 4 <= data.Length)
            return new AII(data.Substring(at, 4), "MEASURE", 4, 6, false);
         if (length == 2 && code[0] == '9' && code[1] >= '1' && code[1] <= '9')
            return new AII(code, "INTERNAL", 2, 90, true);
         var entry = Table.FirstOrDefault(t => t.AI == code);
         if (entry.AI != null)
            return new AII(entry.AI, entry.Name, length, entry.Length, entry.Variable);
      }
      return null;
   }

   /// <summary>
   /// Reads every AI in data. An unknown AI or a fixed-length field cut short throws when
   /// throwException is set; otherwise the AIs read so far are returned.
   /// </summary>
   public static Dictionary<AII, string> Parse(string data, bool throwException)
   {
      var result = new Dictionary<AII, string>();
      if (string.IsNullOrEmpty(data))
         return result;
      if (data.StartsWith("("))
      {
         foreach (Match m in Regex.Matches(data, @"\((\d{2,4})\)([^(]*)"))
         {
            var ai = Find(m.Groups[1].Value, 0);
            if (ai == null || ai.AI != m.Groups[1].Value)
               ai = new AII(m.Groups[1].Value, "UNKNOWN", m.Groups[1].Value.Length, m.Groups[2].Value.Length, true);
            result.Add(ai, m.Groups[2].Value.TrimEnd(GroupSeparators));
         }
         return result;
      }
      var at = 0;
      while (at < data.Length)
      {
         if (GroupSeparators.Contains(data[at]))
         {
            at++;
            continue;
         }
         var ai = Find(data, at);
         if (ai == null)
         {
            if (throwException)
               throw new FormatException($"No GS1 application identifier at position {at} of '{data}'");
            break;
         }
         at += ai.LengthOfAI;
         var length = Math.Min(ai.LengthOfData, data.Length - at);
         if (ai.FNC1)
         {
            var end = data.IndexOfAny(GroupSeparators, at);
            if (end >= 0 && end - at < length)
               length = end - at;
         }
         else if (length < ai.LengthOfData && throwException)
            throw new FormatException($"GS1 AI {ai.AI} needs {ai.LengthOfData} characters");
         result.Add(ai, data.Substring(at, length));
         at += length;
      }
      return result;
   }
}
