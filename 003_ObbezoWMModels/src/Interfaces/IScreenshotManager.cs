namespace Obbezo.WM.Models.Interfaces
{
    /// <summary>
    /// Synchronous: returns the image bytes directly.
    /// </summary>
    public interface IScreenshotManager
    {
        byte[] Capture();
    }
}
