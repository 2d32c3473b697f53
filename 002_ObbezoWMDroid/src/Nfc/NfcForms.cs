using System;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.Nfc.Tech;
using Obbezo.WM.Nfc;

namespace Poz1.NFCForms.Droid
{
    /// <summary>
    /// NFC on Android: the tag that foreground dispatch hands to the activity (OnNewIntent) is
    /// connected and reported with its NDEF message; WriteTag writes to that tag while it is in range.
    /// </summary>
    public class NfcForms : INfcForms
    {
        private Ndef ndef;

        public event EventHandler<NfcFormsTag> NewTag;
        public event EventHandler<NfcFormsTag> TagConnected;
        public event EventHandler<NfcFormsTag> TagDisconnected;

        public bool IsAvailable => ((Application.Context.GetSystemService(Context.NfcService) as NfcManager)?.DefaultAdapter?.IsEnabled).GetValueOrDefault();

        public void OnNewIntent(object sender, Intent e)
        {
            if (!(e.GetParcelableExtra(NfcAdapter.ExtraTag) is Tag tag))
                return;

            ndef = Ndef.Get(tag);
            var messages = e.GetParcelableArrayExtra(NfcAdapter.ExtraNdefMessages);
            var message = messages?.Length > 0 ? (Android.Nfc.NdefMessage)messages[0] : ndef?.CachedNdefMessage;
            var nfcTag = new NfcFormsTag { NdefMessage = message == null ? null : NdefLibrary.Ndef.NdefMessage.FromByteArray(message.ToByteArray()) };

            if (ndef != null)
                TagConnected?.Invoke(this, nfcTag);
            NewTag?.Invoke(this, nfcTag);
        }

        public void WriteTag(NdefLibrary.Ndef.NdefMessage message)
        {
            ndef.Connect();
            try
            {
                ndef.WriteNdefMessage(new Android.Nfc.NdefMessage(message.ToByteArray()));
            }
            finally
            {
                ndef.Close();
            }
        }
    }
}
