/*
 * Recolours a cached image by replacing its transformations whenever TintColor changes.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace Obbezo.WM.Controls
{
    /// <summary>
    /// A cached image drawn in one colour, TintColor.
    /// </summary>
    public class TintedCachedImage : CachedImage
    {
        /// <summary>
        /// The handler runs only on a change, so the transparent default adds no tint. Any earlier
        /// transformations are replaced by this single one.
        /// </summary>
        public static readonly BindableProperty TintColorProperty = BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(TintedCachedImage), Color.Transparent, propertyChanged: (b, o, n) =>
            ((TintedCachedImage)b).Transformations = new List<ITransformation> { new TintTransformation(((Color)n).ToHex()) });

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }
    }
}
