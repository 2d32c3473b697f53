/*
 * Message carrying the text of one scanned barcode to its receivers.
 */
namespace Obbezo.WM.Models.Classes.Messaging;

public class BarcodeScanned
{
   public string barcode { get; set; }

   public BarcodeScanned(string barcode)
   {
      this.barcode = barcode;
   }

}
