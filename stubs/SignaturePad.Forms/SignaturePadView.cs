// Stands in for SignaturePad.Forms' SignaturePadView: the strokes drawn on the pad; the device draws each stroke through SendStroke.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public class SignaturePadView : ContentView
    {
        List<Point[]> strokes = new List<Point[]>();

        // The pad's drawing surface: laid out with the pad, so the pad's LayoutChanged fires as on a device.
        public SignaturePadView() => Content = new BoxView();

        public event EventHandler StrokeCompleted;

        public event EventHandler Cleared;

        public Color StrokeColor { get; set; }

        public float StrokeWidth { get; set; }

        public IEnumerable<IEnumerable<Point>> Strokes
        {
            get => strokes;
            set => strokes = value.Select(s => s.ToArray()).ToList();
        }

        public void SendStroke(IEnumerable<Point> points)
        {
            strokes.Add(points.ToArray());
            StrokeCompleted?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            strokes.Clear();
            Cleared?.Invoke(this, EventArgs.Empty);
        }
    }
}
