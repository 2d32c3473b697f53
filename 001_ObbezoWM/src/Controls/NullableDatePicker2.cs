namespace Obbezo.WM.Controls
{
    /// <summary>
    /// The nullable date picker of the filter and settings screens.
    /// </summary>
    public class NullableDatePicker2 : NullableDatePicker
    {
    }
}
