using Android.Util;

namespace Obbezo.WM.Droid.Base
{
    /// <summary>
    /// Writes the head's log lines to logcat.
    /// </summary>
    public class LogImplementation : LogImplementation.ILogInterface
    {
        public interface ILogInterface
        {
            void Verbose(string tag, string msg);
        }

        public void Verbose(string tag, string msg)
        {
            Log.Verbose(tag, msg);
        }
    }
}
