// Stand-in for SignaturePad.Forms.SignaturePadView: holds the strokes drawn on it, shows caption, line and Clear, and renders the strokes to PNG or JPEG with SkiaSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png,
        Jpeg
    }

    public class SignaturePadView : ContentView
    {
        public static readonly BindableProperty CaptionTextProperty = BindableProperty.Create(nameof(CaptionText), typeof(string), typeof(SignaturePadView), "Sign here",
            propertyChanged: (b, o, n) => ((SignaturePadView)b).caption.Text = (string)n);
        public static readonly BindableProperty PromptTextProperty = BindableProperty.Create(nameof(PromptText), typeof(string), typeof(SignaturePadView), "X",
            propertyChanged: (b, o, n) => ((SignaturePadView)b).prompt.Text = (string)n);
        public static readonly BindableProperty ClearTextProperty = BindableProperty.Create(nameof(ClearText), typeof(string), typeof(SignaturePadView), "Clear",
            propertyChanged: (b, o, n) => ((SignaturePadView)b).ClearLabel.Text = (string)n);
        public static readonly BindableProperty SignatureLineColorProperty = BindableProperty.Create(nameof(SignatureLineColor), typeof(Color), typeof(SignaturePadView), Color.Gray,
            propertyChanged: (b, o, n) => ((SignaturePadView)b).line.Color = (Color)n);

        readonly List<Point[]> strokes = new List<Point[]>();
        readonly Label caption = new Label { Text = "Sign here", HorizontalTextAlignment = TextAlignment.Center };
        readonly Label prompt = new Label { Text = "X" };
        readonly BoxView line = new BoxView { HeightRequest = 1, Color = Color.Gray };

        public SignaturePadView()
        {
            ClearLabel = new Label { Text = "Clear", HorizontalOptions = LayoutOptions.End, IsVisible = false };
            ClearLabel.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(Clear) });
            Content = new StackLayout { Children = { ClearLabel, prompt, line, caption } };
        }

        public event EventHandler StrokeCompleted;
        public event EventHandler Cleared;

        public string CaptionText { get => (string)GetValue(CaptionTextProperty); set => SetValue(CaptionTextProperty, value); }
        public string PromptText { get => (string)GetValue(PromptTextProperty); set => SetValue(PromptTextProperty, value); }
        public string ClearText { get => (string)GetValue(ClearTextProperty); set => SetValue(ClearTextProperty, value); }
        public Color SignatureLineColor { get => (Color)GetValue(SignatureLineColorProperty); set => SetValue(SignatureLineColorProperty, value); }

        public Label ClearLabel { get; }

        public bool IsBlank => strokes.Count == 0;

        /// <summary>
        /// Strokes get in only through this setter here, since the stub handles no touch input; in
        /// the library the user draws them on the view.
        /// </summary>
        public IEnumerable<IEnumerable<Point>> Strokes
        {
            get => strokes.Select(s => s.AsEnumerable()).ToList();
            set
            {
                strokes.Clear();
                foreach (var stroke in value ?? Enumerable.Empty<IEnumerable<Point>>())
                    AddStroke(stroke);
                if (IsBlank) Clear();
            }
        }

        void AddStroke(IEnumerable<Point> points)
        {
            var stroke = points?.ToArray() ?? new Point[0];
            if (stroke.Length == 0) return;
            strokes.Add(stroke);
            ClearLabel.IsVisible = true;
            StrokeCompleted?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            strokes.Clear();
            ClearLabel.IsVisible = false;
            Cleared?.Invoke(this, EventArgs.Empty);
        }

        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format)
        {
            if (IsBlank) return Task.FromResult<Stream>(null);
            var all = strokes.SelectMany(s => s).ToList();
            // Stroke colour and width are fixed at black and 2 here; the library's view draws with
            // its StrokeColor and StrokeWidth properties.
            const float margin = 10, strokeWidth = 2;
            float left = (float)all.Min(p => p.X) - margin, top = (float)all.Min(p => p.Y) - margin;
            int width = (int)Math.Ceiling(all.Max(p => p.X) - left + margin);
            int height = (int)Math.Ceiling(all.Max(p => p.Y) - top + margin);
            using (var surface = SKSurface.Create(new SKImageInfo(width, height)))
            using (var paint = new SKPaint { Color = SKColors.Black, StrokeWidth = strokeWidth, Style = SKPaintStyle.Stroke, IsAntialias = true, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round })
            {
                var canvas = surface.Canvas;
                canvas.Clear(format == SignatureImageFormat.Png ? SKColors.Transparent : SKColors.White);
                foreach (var stroke in strokes)
                {
                    using (var path = new SKPath())
                    {
                        path.MoveTo((float)stroke[0].X - left, (float)stroke[0].Y - top);
                        foreach (var p in stroke.Skip(1)) path.LineTo((float)p.X - left, (float)p.Y - top);
                        if (stroke.Length == 1) path.LineTo((float)stroke[0].X - left + 0.1f, (float)stroke[0].Y - top);
                        canvas.DrawPath(path, paint);
                    }
                }
                using (var image = surface.Snapshot())
                using (var data = image.Encode(format == SignatureImageFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 100))
                    return Task.FromResult<Stream>(new MemoryStream(data.ToArray()));
            }
        }
    }
}
