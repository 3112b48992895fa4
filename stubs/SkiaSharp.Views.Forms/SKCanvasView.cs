// Stand-in for the SkiaSharp.Views.Forms package (not served by NuGet here): there is no platform
// renderer, so SKCanvasView paints into an off-screen SkiaSharp surface of its laid-out size,
// through its PaintSurface handlers; ToSKColor converts a Forms Color to a SkiaSharp one.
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

        public SKSize CanvasSize { get; private set; }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            var info = new SKImageInfo((int)width, (int)height);
            if (PaintSurface == null || info.Width <= 0 || info.Height <= 0)
            {
                return;
            }
            CanvasSize = new SKSize(info.Width, info.Height);
            using (SKSurface surface = SKSurface.Create(info))
            {
                PaintSurface(this, new SKPaintSurfaceEventArgs(surface, info));
            }
        }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color) =>
            new SKColor(ToByte(color.R), ToByte(color.G), ToByte(color.B), ToByte(color.A));

        // Color.Default has -1 components; they become 0.
        static byte ToByte(double component) => (byte)Math.Round(Math.Max(0, Math.Min(1, component)) * 255);
    }
}
