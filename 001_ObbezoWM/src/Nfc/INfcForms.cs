/*
 * Contract for NFC tag access: three events each pass an NfcFormsTag, and WriteTag takes an
 * NdefMessage.
 */
using System;
using NdefLibrary.Ndef;

namespace Obbezo.WM.Nfc
{
    public interface INfcForms
    {
        event EventHandler<NfcFormsTag> NewTag;

        event EventHandler<NfcFormsTag> TagConnected;

        event EventHandler<NfcFormsTag> TagDisconnected;

        void WriteTag(NdefMessage message);
        
        /// <summary>
        /// Get-only, so callers can read availability but not set it.
        /// </summary>
        bool IsAvailable { get; }
    }    
}
