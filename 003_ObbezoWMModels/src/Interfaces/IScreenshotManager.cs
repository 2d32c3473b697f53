namespace Obbezo.WM.Models.Interfaces
{
    /// <summary>
    /// Despite the name this is synchronous and returns the image bytes directly.
    /// </summary>
    public interface IScreenshotManager
    {
        byte[] CaptureAsync();
    }
}
