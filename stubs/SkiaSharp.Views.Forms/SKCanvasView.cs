// Stand-in for SkiaSharp.Views.Forms.SKCanvasView: a Forms view that raises PaintSurface over a SkiaSharp surface of its size.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>
        /// This paints at once on an off-screen surface that is then thrown away; the library
        /// instead queues a redraw and raises PaintSurface later, on screen.
        /// </summary>
        public void InvalidateSurface()
        {
            int width = (int)Math.Ceiling(Width > 0 ? Width : WidthRequest);
            int height = (int)Math.Ceiling(Height > 0 ? Height : HeightRequest);
            if (width <= 0 || height <= 0 || PaintSurface == null) return;
            var info = new SKImageInfo(width, height);
            using (var surface = SKSurface.Create(info))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }
}
