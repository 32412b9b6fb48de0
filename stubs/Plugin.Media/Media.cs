// Stands in for the Plugin.Media package: the phone's camera and gallery. The host says which file
// the camera or gallery gives next (CrossMedia.NextFile); taking a photo or video copies it into the
// folder and name the app asks for under the app's local storage (PCLStorage's
// FileSystem.LocalStoragePath) and prints what was asked. With no next file the user cancelled.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Large
    }

    public enum VideoQuality
    {
        High
    }

    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
        public bool SaveToAlbum { get; set; }
        public int CompressionQuality { get; set; }
        public PhotoSize PhotoSize { get; set; }
    }

    public class StoreVideoOptions : StoreCameraMediaOptions
    {
        public VideoQuality Quality { get; set; }
    }

    public class PickMediaOptions
    {
        public int CompressionQuality { get; set; }
        public PhotoSize PhotoSize { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        // Host: the file that the camera or gallery gives next (used once).
        public static string NextFile { get; set; }

        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        bool initialized;

        public bool IsTakePhotoSupported => initialized;

        public bool IsTakeVideoSupported => initialized;

        public bool IsPickPhotoSupported => initialized;

        public bool IsPickVideoSupported => initialized;

        public Task<bool> Initialize()
        {
            initialized = true;
            return Task.FromResult(initialized);
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            return Task.FromResult(Give("photo (quality " + options.CompressionQuality + ", " + options.PhotoSize + (options.SaveToAlbum ? ", to album" : "") + ")",
                options.Directory, options.Name, ".jpg"));
        }

        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options)
        {
            return Task.FromResult(Give("video (" + options.Quality + (options.SaveToAlbum ? ", to album" : "") + ")",
                options.Directory, options.Name, ".mp4"));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options)
        {
            return Task.FromResult(Give("picked photo (quality " + options.CompressionQuality + ", " + options.PhotoSize + ")", "temp", null, ".jpg"));
        }

        public Task<MediaFile> PickVideoAsync()
        {
            return Task.FromResult(Give("picked video", "temp", null, ".mp4"));
        }

        // Copies the next file to <local storage>/<directory>/<name>, the extension added when the
        // name has none, "_1", "_2" ... added when the name is taken. A picked file keeps its name.
        static MediaFile Give(string what, string directory, string name, string extension)
        {
            var source = CrossMedia.NextFile;
            CrossMedia.NextFile = null;
            if (source == null)
            {
                Console.WriteLine("[camera] " + what + ": cancelled, no file given");
                return null;
            }
            var folder = Path.Combine(PCLStorage.FileSystem.LocalStoragePath, directory);
            Directory.CreateDirectory(folder);
            name = name ?? Path.GetFileName(source);
            if (Path.GetExtension(name) == "")
            {
                name += extension;
            }
            var path = Path.Combine(folder, name);
            for (int i = 1; File.Exists(path); i++)
            {
                path = Path.Combine(folder, Path.GetFileNameWithoutExtension(name) + "_" + i + Path.GetExtension(name));
            }
            File.Copy(source, path);
            Console.WriteLine("[camera] " + what + ": " + source + " -> " + path);
            return new MediaFile(path);
        }
    }
}
