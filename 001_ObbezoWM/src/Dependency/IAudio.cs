/*
 * Contract to play an audio file by name, awaiting a boolean result.
 */
using System.Threading.Tasks;

namespace Obbezo.WM.Dependency
{
    public interface IAudio
    {
        Task<bool> PlayAudioFile(string fileName);
    }
}
