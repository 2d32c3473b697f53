/*
 * Message carrying the data string read from an NFC tag.
 */
namespace Obbezo.WM.Models.Classes.Messaging;

public class NfcTagRead
{
   public string NfcData { get; set; }
   public NfcTagRead(string nfcData)
   {
      NfcData = nfcData;
   }
}
