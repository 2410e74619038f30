/*
 * Shows an image and turns the user's rotation, zoom and offset into a JPEG of the visible part.
 * GetImageAsJpegAsync decodes the source and rotates it by ImageRotation. It then works out the
 * crop from the frame size and zoom, draws that crop at the requested size and encodes it. Before
 * layout has run, the frame size falls back to the requested size, then to 300.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;

namespace giftcardbal.Control
{
    /// <summary>
    /// Shows an image fitted in its frame and crops it the way the buttons set it: the image turned
    /// by ImageRotation, enlarged by ManualZoom, and the visible part moved by ManualOffsetX/Y
    /// (frame points, clamped by the caller to plus or minus MoveMaxLength).
    /// </summary>
    public class ImageCropView : ContentView
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(ImageCropView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((ImageCropView)bindable).image.Source = (ImageSource)newValue);

        /// <summary>
        /// AspectFit shows the whole image, which matches the fit factor used when cropping.
        /// </summary>
        private readonly Image image = new Image { Aspect = Aspect.AspectFit };

        public ImageCropView()
        {
            Content = image;
        }

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public int ImageRotation { get; set; }
        public double ManualZoom { get; set; } = 1;
        public double ManualOffsetX { get; set; }
        public double ManualOffsetY { get; set; }
        public double MaxZoom { get; set; } = 4;

        private double FrameWidth
        {
            get { return Width > 0 ? Width : WidthRequest > 0 ? WidthRequest : 300; }
        }

        private double FrameHeight
        {
            get { return Height > 0 ? Height : HeightRequest > 0 ? HeightRequest : 300; }
        }

        /// <summary>
        /// How far the visible part may move from the centre at the current zoom.
        /// </summary>
        public double MoveMaxLengthX
        {
            // A 300-point frame at zoom 2 gives 300*(2-1)/2 = 150. At zoom 1 the image cannot
            // move.
            get { return FrameWidth * (ManualZoom - 1) / 2; }
        }

        public double MoveMaxLengthY
        {
            get { return FrameHeight * (ManualZoom - 1) / 2; }
        }

        /// <summary>
        /// The visible part of the image at source resolution as a JPEG, made smaller to fit
        /// maxWidth by maxHeight when they are above zero.
        /// </summary>
        public async Task<Stream> GetImageAsJpegAsync(int quality = 90, int maxWidth = 0, int maxHeight = 0, int framePadding = 0)
        {
            SKBitmap source;
            using (var stream = await OpenSourceAsync())
            {
                source = SKBitmap.Decode(stream) ?? throw new InvalidDataException("Not an image");
            }
            // The double modulo maps any rotation, including negative ones, into 0..359, so -90
            // gives 270.
            using (source)
            using (var rotated = Rotate(source, ((ImageRotation % 360) + 360) % 360))
            {
                // Converts frame points to source pixels: the aspect-fit scale times the zoom,
                // with a zoom below 1 treated as 1. A 1200x900 image in a 300x300 frame at zoom 2
                // gives min(0.25, 0.333)*2 = 0.5.
                var fit = Math.Min(FrameWidth / rotated.Width, FrameHeight / rotated.Height) * Math.Max(1, ManualZoom);
                // The frame's size in source pixels, never larger than the image. With the numbers
                // above, 300/0.5 = 600.
                var width = Math.Min(rotated.Width, FrameWidth / fit);
                var height = Math.Min(rotated.Height, FrameHeight / fit);
                // The crop is centred, moved by the offset in pixels, then kept inside the image.
                // An offset of 100 points moves it 200 pixels, so left = 600+200-300 = 500, which
                // lies within 0..600.
                var left = Clamp(rotated.Width / 2.0 + ManualOffsetX / fit - width / 2, 0, rotated.Width - width);
                var top = Clamp(rotated.Height / 2.0 + ManualOffsetY / fit - height / 2, 0, rotated.Height - height);
                var crop = SKRectI.Round(new SKRect((float)left, (float)top, (float)(left + width), (float)(top + height)));

                var scale = 1.0;
                // The scale can only shrink: it starts at 1, so a limit larger than the crop keeps
                // full size.
                if (maxWidth > 0) scale = Math.Min(scale, (double)maxWidth / crop.Width);
                if (maxHeight > 0) scale = Math.Min(scale, (double)maxHeight / crop.Height);
                // Max(1, ...) keeps each side at least one pixel when the limits are very small.
                var info = new SKImageInfo(Math.Max(1, (int)Math.Round(crop.Width * scale)), Math.Max(1, (int)Math.Round(crop.Height * scale)));
                using (var surface = SKSurface.Create(info))
                using (var paint = new SKPaint { FilterQuality = SKFilterQuality.High })
                {
                    surface.Canvas.DrawBitmap(rotated, crop, new SKRect(0, 0, info.Width, info.Height), paint);
                    using (var snapshot = surface.Snapshot())
                    using (var jpeg = snapshot.Encode(SKEncodedImageFormat.Jpeg, quality))
                    {
                        // The bytes are copied into a MemoryStream at position 0, so the result
                        // outlives the disposed SKData and surface.
                        return new MemoryStream(jpeg.ToArray());
                    }
                }
            }
        }

        private async Task<Stream> OpenSourceAsync()
        {
            // File sources are read from disk. Any other source must be a stream source, or the
            // cast below throws.
            if (Source is FileImageSource file)
            {
                return File.OpenRead(file.File);
            }
            var stream = await ((IStreamImageSource)Source).GetStreamAsync(CancellationToken.None);
            var copy = new MemoryStream();
            await stream.CopyToAsync(copy);
            // Rewinds the copy so decoding starts at the first byte.
            copy.Position = 0;
            return copy;
        }

        /// <summary>
        /// Turns the bitmap clockwise by a quarter-turn multiple.
        /// </summary>
        private static SKBitmap Rotate(SKBitmap bitmap, int degrees)
        {
            // A 90 or 270 degree turn swaps width and height; 0 and 180 keep them.
            var quarter = degrees == 90 || degrees == 270;
            var rotated = new SKBitmap(quarter ? bitmap.Height : bitmap.Width, quarter ? bitmap.Width : bitmap.Height);
            using (var canvas = new SKCanvas(rotated))
            {
                // Moves the origin to the new centre, turns, then centres the source on it, so the
                // image turns about its middle.
                canvas.Translate(rotated.Width / 2f, rotated.Height / 2f);
                canvas.RotateDegrees(degrees);
                canvas.Translate(-bitmap.Width / 2f, -bitmap.Height / 2f);
                canvas.DrawBitmap(bitmap, 0, 0);
            }
            return rotated;
        }

        private static double Clamp(double value, double min, double max)
        {
            return Math.Max(min, Math.Min(max, value));
        }
    }
}
