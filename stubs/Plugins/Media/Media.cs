/*
 * Stands in for the Plugin.Media package (CrossMedia): camera and gallery photos. The desktop has
 * no camera or gallery; the photo is the next file the host gives through Stubs.HostFiles.
 * TakePhotoAsync copies it to <HostFiles.Folder>/<Directory>/<Name>, as the camera would save it;
 * PickPhotoAsync returns the given file itself. No file given means the user cancelled (null).
 * Photos are not resized.
 */
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Stubs;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
        public int? MaxWidthHeight { get; set; }
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// A new seekable stream over the photo on every call.
        /// </summary>
        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static readonly MediaImplementation current = new MediaImplementation();

        public static IMedia Current => current;
    }

    class MediaImplementation : IMedia
    {
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (!HostFiles.TryTake(out var source))
                return Task.FromResult<MediaFile>(null);
            var dir = HostFiles.CreateFolder(options?.Directory);
            var name = string.IsNullOrEmpty(options?.Name) ? Path.GetFileName(source) : options.Name;
            var target = Path.Combine(dir, name);
            File.Copy(source, target, true);
            return Task.FromResult(new MediaFile(target));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            if (!HostFiles.TryTake(out var source))
                return Task.FromResult<MediaFile>(null);
            return Task.FromResult(new MediaFile(source));
        }
    }
}
