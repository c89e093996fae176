// Stand-in for the SkiaSharp.Views.Forms package, which no registry here serves. SKCanvasView
// paints through the real SkiaSharp on a raster surface of the view's size in pixels: its laid-out
// size, else its size requests, a width left open being the phone screen's. The renderer's part is
// a touch on the view, SendTouch, and what the screen shows, LastPainting.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public event EventHandler<SKTouchEventArgs> Touch;

        public bool EnableTouchEvents { get; set; }

        public SKSize CanvasSize { get; private set; }

        /// <summary>What the view's last painting left on its surface; null before it is painted.</summary>
        public SKImage LastPainting { get; private set; }

        public void InvalidateSurface()
        {
            var width = Width > 0 ? Width : WidthRequest > 0 ? WidthRequest : Device.Info.ScaledScreenSize.Width;
            var height = Height > 0 ? Height : HeightRequest;
            var info = new SKImageInfo((int)(width * Device.Info.ScalingFactor), (int)(height * Device.Info.ScalingFactor));
            CanvasSize = new SKSize(info.Width, info.Height);
            if (info.Width <= 0 || info.Height <= 0)
                return;
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
                LastPainting?.Dispose();
                LastPainting = surface.Snapshot();
            }
        }

        /// <summary>The renderer's part: a finger touches the view at a location in pixels.</summary>
        public void SendTouch(SKPoint location)
        {
            if (EnableTouchEvents)
                Touch?.Invoke(this, new SKTouchEventArgs(location));
        }
    }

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

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(SKPoint location)
        {
            Location = location;
        }

        public SKPoint Location { get; }

        public bool Handled { get; set; }
    }
}
