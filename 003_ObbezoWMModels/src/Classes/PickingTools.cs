/*
 * Classifies bin names by substring. Pick bins contain "Picked" but neither "Picked:Transfer" nor
 * "Picked:Replen", and pack bins contain "Packed". A null name gives false.
 */
namespace Obbezo.WM.Models.Classes
{
    public static class PickingTools
    {
        public static bool IsAPickBin(this string binName)
        {
            return binName?.Contains("Picked") == true && binName?.Contains("Picked:Transfer") == false && binName?.Contains("Picked:Replen") == false;
        }

        public static bool IsAPackBin(this string binName)
        {
            return binName?.Contains("Packed") ?? false;
        }
    }
}
