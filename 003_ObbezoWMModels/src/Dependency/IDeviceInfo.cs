/*
 * Single-method contract that supplies a string identifier for the current device.
 */
namespace Obbezo.WM.Models.Dependency
{
    public interface IDeviceInfo
    {
        string GetDeviceID();
    }
}
