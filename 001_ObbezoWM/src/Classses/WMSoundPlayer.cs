using FormsToolkit;

namespace Obbezo.WM.Classses
{
    /// <summary>
    /// The app's sounds; each plays the asset file of its name through the "PlaySound" message.
    /// </summary>
    public static class WMSoundPlayer
    {
        public enum Sounds
        {
            None,
            Success,
            Attention,
            Warning,
            Error
        }

        /// <summary>
        /// None has no file, so it gives null and plays nothing.
        /// </summary>
        public static string GetSoundFile(Sounds sound)
        {
            return sound == Sounds.None ? null : sound.ToString().ToLower() + ".mp3";
        }

        public static void PlaySound(Sounds sound)
        {
            MessagingService.Current.SendMessage("PlaySound", GetSoundFile(sound));
        }
    }
}
