/*
 * Three auto-pick outcomes numbered implicitly 0 to 2, so AutoRequested is the default value.
 */
namespace Obbezo.WM.Models.Interfaces
{
    public enum AutoPickResults
    {
        AutoRequested,
        Failed,
        Cancel
    }
}
