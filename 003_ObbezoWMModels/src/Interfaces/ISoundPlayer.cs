/*
 * Plays a sound identified by a string.
 */
namespace Obbezo.WM.Models.Interfaces
{
    public interface ISoundPlayer
    {
        void PlaySound(string sound);
    }
}
