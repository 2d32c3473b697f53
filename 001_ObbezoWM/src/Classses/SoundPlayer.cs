using Obbezo.WM.Dependency;
using Obbezo.WM.Models.Interfaces;
using Xamarin.Forms;

namespace Obbezo.WM.Classses
{
    /// <summary>
    /// Plays a sound file through the platform's IAudio; a null or empty name plays nothing.
    /// </summary>
    public class SoundPlayer : ISoundPlayer
    {
        public void PlaySound(string sound)
        {
            if (!string.IsNullOrEmpty(sound))
                DependencyService.Get<IAudio>()?.PlayAudioFile(sound);
        }
    }
}
