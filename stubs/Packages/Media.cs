// Stands in for Plugin.Media (Xam.Plugin.Media, not served here): the camera. Taking a photo
// returns the picture named by TORVANIA_CAMERA_IMAGE (else the small label photo shipped in
// this assembly), keeps it as the file the options name (under the temp folder's
// torvania-camera), and the device screen shows that the camera was used.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using PackagesStandIn;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        Custom,
        MaxWidthHeight
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public PhotoSize PhotoSize { get; set; }
    }

    public sealed class MediaFile : IDisposable
    {
        readonly byte[] data;

        public MediaFile(string path, byte[] data)
        {
            Path = path;
            this.data = data;
        }

        public string Path { get; }

        public Stream GetStream() => new MemoryStream(data, false);

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static readonly CameraMedia current = new CameraMedia();

        public static IMedia Current => current;

        class CameraMedia : IMedia
        {
            public Task<bool> Initialize() => Task.FromResult(true);

            public bool IsCameraAvailable => true;

            public bool IsTakePhotoSupported => true;

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                byte[] bytes;
                string source;
                using (var stream = DeviceSettings.OpenCameraImage(out source))
                using (var copy = new MemoryStream())
                {
                    stream.CopyTo(copy);
                    bytes = copy.ToArray();
                }
                // The photo is kept as the named file in the named folder of the app's storage, so
                // a name that is no plain file name fails as it would on the phone.
                var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "torvania-camera", options?.Directory ?? "");
                Directory.CreateDirectory(folder);
                var path = System.IO.Path.Combine(folder, options?.Name ?? "photo.jpg");
                File.WriteAllBytes(path, bytes);
                DeviceActions.Report($"Camera took a photo ({System.IO.Path.GetFileName(source)}, {bytes.Length} bytes)");
                return Task.FromResult(new MediaFile(path, bytes));
            }
        }
    }
}
