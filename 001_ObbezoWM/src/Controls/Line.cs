/*
 * Represents a drawn line, and GetImageStream renders its points, width and color with
 * DrawingViewService.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Views;
using Microsoft.Maui.Graphics;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Obbezo.WM.Controls
{
    public class Line : IDrawingLine
    {
        public int Granularity { get; set; }
        public Color LineColor { get; set; }
        public float LineWidth { get; set; }
        public ObservableCollection<PointF> Points { get; set; }
        public bool ShouldSmoothPathWhenDrawn { get; set; }

        public ValueTask<Stream> GetImageStream(double imageSizeWidth, double imageSizeHeight, Paint background, CancellationToken token = default)
        {
            // Renders onto the given background at the requested width and height, and honours the
            // cancellation token.
            return DrawingViewService.GetImageStream(Points, new Size(imageSizeWidth, imageSizeHeight), LineWidth, LineColor, background, token);
        }
    }
}
