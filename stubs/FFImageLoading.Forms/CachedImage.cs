// Stands in for FFImageLoading's CachedImage (a Xamarin.Forms Image whose source goes through transformations such as a tint) and its SVG variant.
using System.Collections.Generic;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();
    }
}

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : FFImageLoading.Forms.CachedImage { }
}

namespace FFImageLoading.Transformations
{
    public interface ITransformation { }

    public class TintTransformation : ITransformation
    {
        public TintTransformation(string hexColor) => HexColor = hexColor;

        public string HexColor { get; set; }
    }
}
