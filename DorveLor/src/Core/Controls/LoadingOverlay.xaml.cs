/*
 * A Xamarin.Forms overlay that shows or hides itself by setting its own Scale and Opacity whenever
 * the Loading bindable property flips, and paints a vertical gradient background with SkiaSharp.
 * Loading changes are queued on the main thread. Turning on fades and grows in over 250 ms when
 * IsAnimated is true, which is the default, and snaps to full size otherwise. Turning off always
 * snaps to zero. The canvas repaints on every size change and reads PrimaryColor from the
 * application resources on each paint, converting it to a hex string for SKColor.Parse.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorveLor.Core.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingOverlay : ContentView
    {
        /// <summary>
        /// All show and hide logic lives in this callback rather than in the Loading setter,
        /// because bindings call SetValue directly and never run the CLR wrapper.
        /// </summary>
        public static BindableProperty LoadingProperty = BindableProperty.Create(
            nameof(Loading),
            typeof(bool),
            typeof(LoadingOverlay),
            default(bool),
            BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => {
                // Only a real flip between true and false does any work.
                if ((bool)oldValue != (bool)newValue)
                {
                    var newValueB = (bool)newValue;
                    // Queued on the UI thread because Loading may be set from background work, and
                    // Scale and Opacity are visual properties.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // This local shadows the field of the same name and refers to the
                        // LoadingOverlay itself, so Scale and Opacity change on the whole view
                        // rather than on the inner StackLayout.
                        var _overlayStack = (LoadingOverlay)bindable;
                        // The same interpolated value drives both properties, so the overlay grows
                        // and fades in together.
                        System.Action<double> callback = input =>
                        {
                            _overlayStack.Scale = input;
                            _overlayStack.Opacity = input;
                        };

                        if (newValueB)
                        {
                            // Animates from 0 to 1 with a 16 ms step over 250 ms, which is about
                            // 15 frames.
                            if (_overlayStack.IsAnimated)
                                _overlayStack.Animate("invis", callback, 0, 1, 16, 250);
                            else
                            {
                                _overlayStack.Scale = 1;
                                _overlayStack.Opacity = 1;
                            }

                        }
                        else
                        {
                            // Hiding never animates, whatever IsAnimated is set to.
                            _overlayStack.Scale = 0;
                            _overlayStack.Opacity = 0;
                        }
                    });
                }
            });

        /// <summary>
        /// Holds the element named overlayStack in the XAML.
        /// </summary>
        private StackLayout _overlayStack;

        public LoadingOverlay()
        {
            InitializeComponent();

            _overlayStack = overlayStack;

            canvasView.PaintSurface += CanvasView_PaintSurface;
            // A size change forces a repaint, so the gradient keeps filling the new bounds.
            SizeChanged += HeaderGradient_SizeChanged;
        }

        void HeaderGradient_SizeChanged(object sender, EventArgs e)
        {
            canvasView.InvalidateSurface();
        }

        void CanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            var info = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;

            canvas.Clear();

            using (var paint = new SKPaint())
            {
                // The rectangle is in surface pixels from info, not in device-independent units.
                var rect = new SKRect(0, 0, info.Width, info.Height);

                // The gradient runs from PrimaryColor at the top to white at the bottom. Passing
                // null positions spreads the two colors evenly.
                paint.Shader = SKShader.CreateLinearGradient(
                    new SKPoint(0, 0),
                    new SKPoint(0, info.Height),
                    new[] { SKColor.Parse(GetHexString(((Color)Application.Current.Resources["PrimaryColor"]))), SKColors.White },
                    null,
                    SKShaderTileMode.Clamp);
                canvas.DrawRect(rect, paint);
            }
        }

        /// <summary>
        /// Each 0..1 channel is scaled to 0..255 and truncated, and the alpha in the output is
        /// fixed at ff. For example, R=1, G=0.5, B=0 gives 255, 127, 0, which becomes "#ffFF7F00".
        /// </summary>
        public static String GetHexString(Color color)
        {

            int red = (int)(color.R * 255);
            int green = (int)(color.G * 255);
            int blue = (int)(color.B * 255);
            int alpha = (int)(color.A * 255);
            string hex = $"#ff{red:X2}{green:X2}{blue:X2}";


            return hex;
        }

        public bool IsMaster
        {
            get => (bool)GetValue(IsMasterProperty);
            set
            {
                // Equal values return early, so no extra PropertyChanged is raised. The explicit
                // OnPropertyChanged call follows SetValue.
                if (IsMaster == value)
                    return;

                SetValue(IsMasterProperty, value);
                OnPropertyChanged(nameof(IsMaster));
            }
        }

        public bool IsAnimated
        {
            get => (bool)GetValue(IsAnimatedProperty);
            set
            {
                if (IsAnimated == value)
                    return;

                SetValue(IsAnimatedProperty, value);
                OnPropertyChanged(nameof(IsAnimated));
            }
        }

        public bool Loading
        {
            get => (bool)GetValue(LoadingProperty);

            set
            {
                if (Loading == value)
                    return;

                SetValue(LoadingProperty, value);
                OnPropertyChanged(nameof(Loading));
            }
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);

            set
            {
                // string.Equals treats two nulls as equal and compares ordinally.
                if (string.Equals(Title, value))
                    return;

                SetValue(TitleProperty, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        public string LoadingText
        {
            get => (string)GetValue(LoadingTextProperty);

            set
            {
                if (string.Equals(LoadingText, value))
                    return;

                SetValue(LoadingTextProperty, value);
                OnPropertyChanged(nameof(LoadingText));
            }
        }
        public string Progress
        {
            get => (string)GetValue(ProgressProperty);

            set
            {
                if (string.Equals(Progress, value))
                    return;

                SetValue(ProgressProperty, value);
                OnPropertyChanged(nameof(Progress));
            }
        }

        public string ProgressText
        {
            get => (string)GetValue(ProgressTextProperty);

            set
            {
                if (string.Equals(ProgressText, value))
                    return;

                SetValue(ProgressTextProperty, value);
                OnPropertyChanged(nameof(ProgressText));
            }
        }

        /// <summary>
        /// IsAnimated defaults to true and IsMaster to false. The text properties default to null,
        /// and all of these bind OneWay.
        /// </summary>
        public static BindableProperty IsMasterProperty = BindableProperty.Create(nameof(IsMaster), typeof(bool), typeof(LoadingOverlay), false, BindingMode.OneWay);
        public static BindableProperty IsAnimatedProperty = BindableProperty.Create(nameof(IsAnimated), typeof(bool), typeof(LoadingOverlay), true, BindingMode.OneWay);
        public static BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(LoadingOverlay), null, BindingMode.OneWay);
        public static BindableProperty LoadingTextProperty = BindableProperty.Create(nameof(LoadingText), typeof(string), typeof(LoadingOverlay), null, BindingMode.OneWay);
        public static BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(string), typeof(LoadingOverlay), null, BindingMode.OneWay);
        public static BindableProperty ProgressTextProperty = BindableProperty.Create(nameof(ProgressText), typeof(string), typeof(LoadingOverlay), null, BindingMode.OneWay);
    }
}
