/*
 * Contract exposing a read-only version string to shared code.
 */
namespace Obbezo.WM.Dependency
{
    public interface IVersionNo
    {
        string Version { get; }
    }
}
