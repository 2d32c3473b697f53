/*
 * Exception type for failed serial selection, carrying a DataContract details object that lists
 * each serial that could not be selected from a bin. Each failure records the missing quantity,
 * the identification number, a reason and where the serial actually is. StatusText turns the
 * reason and those locations into text for the user. The details also carry a fixed Type name with
 * the item ID and bin name.
 */
using System.Runtime.Serialization;

namespace Obbezo.WM.Models.Classes;

[DataContract]
public class SerialSelectionExceptionShared : Exception
{
   public SerialSelectionExceptionShared()
      : base("")
   {
   }

   public SerialSelectionExceptionShared(string message)
      : base(message)
   {
   }

   public SerialSelectionExceptionDetails Details { get; set; }
}

[DataContract]
public class SerialSelectionExceptionDetails
{
   public SerialSelectionExceptionDetails()
   {
   }
   public const string TYPE_NAME = "SerialSelection";

   /// <summary>
   /// Starts as TYPE_NAME; code outside the class cannot change it.
   /// </summary>
   [DataMember]
   public string Type { get; private set; } = TYPE_NAME;

   [DataMember]
   public long ItemID { get; set; }

   [DataMember]
   public string BinName { get; set; }

   /// <summary>
   /// Starts as an empty list rather than null.
   /// </summary>
   [DataMember]
   public List<SerialSelectionFailure> SerialSelectionFailures { get; set; } = new List<SerialSelectionFailure>();

   [DataContract]
   public class SerialSelectionFailure
   {
      public SerialSelectionFailure()
      {
      }

      [DataMember]
      public decimal QuantityMissing { get; set; }

      [DataMember]
      public List<Location> ActualLocations { get; set; }

      [DataMember]
      public string IdentificationNo { get; set; }

      [DataMember]
      public FailureReason Status { get; set; }

      public enum FailureReason
      {
         NeverExisted,
         ItsSomewhereElse,
         LeftSystem,
         AllocatedElsewhere
      }

      /// <summary>
      /// Not a DataMember, so it is not serialized and is rebuilt from Status and ActualLocations
      /// each time it is read.
      /// </summary>
      public string StatusText
      {
         get
         {
            switch (Status)
            {
               case FailureReason.ItsSomewhereElse:
               case FailureReason.AllocatedElsewhere:
                  // Don't want to tell other people HOW they got this serial suddenly (e.g. by deleting the original... lol)
                  string details = "";

                  // Only locations with a positive quantity are listed, split by whether
                  // AllocReference is set. Example: {SO1, B1, 2} and {no reference, B2, 1} give
                  // "SO1 - B1 - 2" under "Allocated to - " and "B2 - 1" under "In another bin - ".
                  // A null ActualLocations throws; an empty one gives "".
                  var toBeAllocated = ActualLocations.Where(c => c.Quantity > 0 && !String.IsNullOrEmpty(c.AllocReference)).ToList();
                  if (toBeAllocated.Count() > 0)
                  {
                     var formatted = toBeAllocated.Select(c => $"{c.AllocReference} - {c.BinName} - {c.Quantity}").ToArray();
                     details += $"Allocated to - " + Environment.NewLine + string.Join(Environment.NewLine, formatted);
                  }

                  var notToBeAllocated = ActualLocations.Where(c => c.Quantity > 0 && String.IsNullOrEmpty(c.AllocReference));
                  if (notToBeAllocated.Count() > 0)
                  {
                     var formatted = notToBeAllocated.Select(c => $"{c.BinName} - {c.Quantity}").ToArray();
                     details += $"In another bin - " + Environment.NewLine + string.Join(Environment.NewLine, formatted);
                  }
                  return details;
               case FailureReason.LeftSystem: return "No longer in stock (e.g. sent out for order)";
               case FailureReason.NeverExisted: return "Never existed in stock - It may not have been booked in yet";
               // Any other value, including an integer cast to FailureReason that matches no
               // member, gives an empty string.
               default: return "";
            }
         }
      }
   }

   [DataContract]
   public class Location
   {
      [DataMember]
      public string BinName { get; set; }

      [DataMember]
      public long BinItemID { get; set; }

      [DataMember]
      public decimal Quantity { get; set; }

      [DataMember]
      public string AllocReference { get; set; }
   }
}
