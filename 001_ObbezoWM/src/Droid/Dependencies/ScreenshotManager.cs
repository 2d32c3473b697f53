/*
 * Captures the current window of a statically set Activity from its decor view's drawing cache and
 * returns it as PNG bytes. Any failure, including an unset Activity, returns null.
 */
using Android.Graphics;
using Obbezo.WM.Models.Interfaces;
using Android.App;

namespace Obbezo.WM.Droid.Dependencies
{
    public class ScreenshotManager : IScreenshotManager
    {
        /// <summary>
        /// Gets or sets the activity.
        /// </summary>
        /// <value>
        /// The activity.
        /// </value>
        public static Activity Activity { get; set; }
        /// <summary>
        /// Captures the screen as PNG data.
        /// </summary>
        /// <returns></returns>
        public byte[] Capture()
        {
            try
            {
                // Activity must be assigned before Capture is called. The exception thrown here is
                // caught below, so callers only ever see null.
                if (Activity == null)
                    throw new System.Exception("You have to set ScreenshotManager.Activity in your Android project");

                Activity.Window.DecorView.DrawingCacheEnabled = true;
                var bitmap = Activity.Window.DecorView.GetDrawingCache(true);
                byte[] bitmapData;

                using (var stream = new System.IO.MemoryStream())
                {
                    // PNG is lossless, so Android ignores the quality argument of 0.
                    bitmap.Compress(Bitmap.CompressFormat.Png, 0, stream);
                    bitmapData = stream.ToArray();
                }

                return bitmapData;


            }
            catch
            {
                return null;
            }
        }
    }

}
