// Stand-in for Xam.Plugin.Media: the phone's camera and gallery. Both hand back a copy of the picture
// file named by the environment variable GCB_PHOTO; with it unset the user cancels (null).
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();
    }

    internal class MediaImplementation : IMedia
    {
        public bool IsTakePhotoSupported
        {
            // This is fixed to true. The plug-in reports whether the device has a camera.
            get { return true; }
        }

        public bool IsPickPhotoSupported
        {
            get { return true; }
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default)
        {
            return Task.FromResult(Photo("CAMERA"));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default)
        {
            return Task.FromResult(Photo("GALLERY"));
        }

        /// <summary>
        /// The options are ignored. The picture is copied byte for byte, without the plug-in's
        /// resizing, compression or saving to an album.
        /// </summary>
        private static MediaFile Photo(string source)
        {
            var photo = Environment.GetEnvironmentVariable("GCB_PHOTO");
            if (string.IsNullOrEmpty(photo))
            {
                Console.WriteLine(source + ": cancelled");
                return null;
            }
            var folder = Path.Combine(Path.GetTempPath(), "gcb-media");
            Directory.CreateDirectory(folder);
            var copy = Path.Combine(folder, Guid.NewGuid().ToString("N") + Path.GetExtension(photo));
            File.Copy(photo, copy);
            Console.WriteLine(source + ": " + photo);
            return new MediaFile(copy);
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Full,
        MaxWidthHeight
    }

    public enum CameraDevice
    {
        Rear,
        Front
    }

    public interface IMedia
    {
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options, CancellationToken token = default);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default);
    }

    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; } = 100;
        public int CustomPhotoSize { get; set; } = 100;
        public PhotoSize PhotoSize { get; set; }
        public int? MaxWidthHeight { get; set; }
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
        public string Directory { get; set; }
        public bool SaveToAlbum { get; set; }
        public CameraDevice DefaultCamera { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return new MemoryStream(File.ReadAllBytes(Path));
        }

        public void Dispose()
        {
        }
    }
}
