namespace Obbezo.WM.Models.Interfaces
{
    /// <summary>
    /// For items that expose a display colour from MAUI graphics.
    /// </summary>
    public interface IHasColor
    {
        Microsoft.Maui.Graphics.Color Color { get; }
    }
}
