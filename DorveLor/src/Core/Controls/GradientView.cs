/*
 * Paints its background as a two-stop gradient from StartColor to transparent. Paint runs only
 * from the two property-changed callbacks, so each change of StartColor or Linear rebuilds the
 * brush. A view whose properties stay at their defaults gets no gradient.
 */
using Xamarin.Forms;

namespace DorveLor.Core.Controls
{
    /// <summary>
    /// A view filled with a gradient from StartColor to transparent: top to bottom when Linear,
    /// otherwise outward from the centre.
    /// </summary>
    public class GradientView : ContentView
    {
        public static readonly BindableProperty StartColorProperty = BindableProperty.Create(nameof(StartColor), typeof(Color), typeof(GradientView), Color.Default,
            propertyChanged: (b, o, n) => ((GradientView)b).Paint());

        public static readonly BindableProperty LinearProperty = BindableProperty.Create(nameof(Linear), typeof(bool), typeof(GradientView), false,
            propertyChanged: (b, o, n) => ((GradientView)b).Paint());

        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public bool Linear
        {
            get => (bool)GetValue(LinearProperty);
            set => SetValue(LinearProperty, value);
        }

        private void Paint()
        {
            // Offsets 0 and 1 span the whole view: full StartColor at one end, fully transparent
            // at the other.
            var stops = new GradientStopCollection
            {
                new GradientStop(StartColor, 0),
                new GradientStop(Color.Transparent, 1)
            };
            // The linear brush runs from (0,0) to (0,1) in relative coordinates, from top to
            // bottom. The radial brush uses its default centre and radius.
            Background = Linear
                ? (Brush)new LinearGradientBrush(stops, new Point(0, 0), new Point(0, 1))
                : new RadialGradientBrush(stops);
        }
    }
}
