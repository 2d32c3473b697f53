/*
 * Exposes a read-only Xamarin.Forms Color.
 */
namespace Obbezo.WM.Models.Interfaces
{
    public interface IHasColor
    {
        Xamarin.Forms.Color Color { get; }
    }
}
