using NdefLibrary.Ndef;

namespace Obbezo.WM.Nfc
{
    /// <summary>
    /// An NFC tag found by INfcForms, with the NDEF message read from it.
    /// </summary>
    public class NfcFormsTag
    {
        public NdefMessage NdefMessage { get; set; }
    }
}
