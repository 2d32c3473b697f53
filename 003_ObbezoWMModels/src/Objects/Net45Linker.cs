/*
 * Exposes one fixed descriptive string through a static get-only property.
 */
namespace Obbezo.WM.Models.Objects
{
    public static class Net45Linker
    {
        public static string Linker { get; } = @"Ensuring that our WebAPI project uses the net45 target framework";
    }
}
