// Stand-in for FFImageLoading (Xamarin.FFImageLoading, .Forms): loads an image file or stream,
// downsamples it and encodes it as JPEG for real through SkiaSharp; CachedImage is a plain image view.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Cache;
using FFImageLoading.Work;
using SkiaSharp;
using Xamarin.Forms;

namespace FFImageLoading
{
    public interface IImageService
    {
        TaskParameter LoadFile(string filepath);
        TaskParameter LoadStream(Func<CancellationToken, Task<Stream>> stream);
    }

    public class ImageService : IImageService
    {
        public static IImageService Instance { get; } = new ImageService();

        public TaskParameter LoadFile(string filepath)
        {
            return new TaskParameter(token => Task.FromResult<Stream>(File.OpenRead(filepath)));
        }

        public TaskParameter LoadStream(Func<CancellationToken, Task<Stream>> stream)
        {
            return new TaskParameter(stream);
        }
    }

    public static class TaskParameterPlatformExtensions
    {
        /// <summary>
        /// Decodes the image, fits it in the DownSample box (never enlarging) and encodes a JPEG.
        /// </summary>
        public static async Task<Stream> AsJPGStreamAsync(this TaskParameter parameters, int quality = 80)
        {
            SKBitmap bitmap;
            using (var source = await parameters.Source(CancellationToken.None))
            using (var data = SKData.Create(source))
            {
                bitmap = SKBitmap.Decode(data) ?? throw new InvalidDataException("Not an image");
            }
            using (bitmap)
            {
                var scale = 1.0;
                if (parameters.DownSampleWidth > 0)
                {
                    scale = Math.Min(scale, (double)parameters.DownSampleWidth / bitmap.Width);
                }
                if (parameters.DownSampleHeight > 0)
                {
                    scale = Math.Min(scale, (double)parameters.DownSampleHeight / bitmap.Height);
                }
                var target = bitmap;
                if (scale < 1.0)
                {
                    var info = new SKImageInfo(Math.Max(1, (int)Math.Round(bitmap.Width * scale)), Math.Max(1, (int)Math.Round(bitmap.Height * scale)));
                    target = bitmap.Resize(info, SKFilterQuality.High);
                }
                using (var image = SKImage.FromBitmap(target))
                using (var jpeg = image.Encode(SKEncodedImageFormat.Jpeg, quality))
                {
                    if (target != bitmap)
                    {
                        target.Dispose();
                    }
                    return new MemoryStream(jpeg.ToArray());
                }
            }
        }
    }
}

namespace FFImageLoading.Work
{
    public class TaskParameter
    {
        public TaskParameter(Func<CancellationToken, Task<Stream>> source)
        {
            Source = source;
        }

        public Func<CancellationToken, Task<Stream>> Source { get; }
        public CacheType? CacheType { get; private set; }
        public int DownSampleWidth { get; private set; }
        public int DownSampleHeight { get; private set; }

        /// <summary>
        /// WithCache only records the cache type here and nothing is cached, unlike FFImageLoading,
        /// which keeps loaded images in memory or on disk.
        /// </summary>
        public TaskParameter WithCache(CacheType cacheType)
        {
            CacheType = cacheType;
            return this;
        }

        /// <summary>
        /// allowUpscale is ignored in this stub, so an image is never enlarged, whereas
        /// FFImageLoading can upscale when asked.
        /// </summary>
        public TaskParameter DownSample(int width = 0, int height = 0, bool? allowUpscale = null)
        {
            DownSampleWidth = width;
            DownSampleHeight = height;
            return this;
        }
    }

    public interface ITransformation
    {
        string Key { get; }
    }
}

namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        Memory,
        Disk,
        All,
        None
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        /// <summary>
        /// This CachedImage neither caches nor applies Transformations, which FFImageLoading's view
        /// does when it draws.
        /// </summary>
        public CacheType CacheType { get; set; }
        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();
    }
}
