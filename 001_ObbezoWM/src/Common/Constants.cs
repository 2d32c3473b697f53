namespace Obbezo.WM.Common
{
    /// <summary>
    /// Shared constants of the app (imported with using static; none is read yet).
    /// </summary>
    public static class Constants
    {
    }
}
