/*
 * Captures the window of the static Activity as PNG bytes by drawing its decor view's cache; null
 * is returned when no activity is set or the capture throws.
 */
using System;
using Android.App;
using Android.Graphics;
using Obbezo.WM.Models.Interfaces;
using System.IO;

namespace Obbezo.WM.Droid.Dependencies
{
	public class ScreenshotManager : IScreenshotManager
	{
		public static Activity Activity { get; set; }

		public byte[] Capture()
		{
			try
			{
				if (Activity == null)
				{
					throw new Exception("You have to set ScreenshotManager.Activity in your Android project");
				}
                else
                {
                    Activity.Window.DecorView.DrawingCacheEnabled = true;
                    Bitmap bitmap = Activity.Window.DecorView.GetDrawingCache(true);

                    byte[] bitmapData;
                    using (var stream = new MemoryStream())
                    {
                        // PNG is lossless, so the quality argument of 0 has no effect on the
                        // output.
                        bitmap.Compress(Bitmap.CompressFormat.Png, 0, stream);
                        bitmapData = stream.ToArray();
                    }

                    return bitmapData;
				}
			}
			catch(Exception ex)
            {
                return null;
            }
		}
	}
}
