// Stands in for Xam.Plugin.Media's camera options and the photo file it returns.
using System.IO;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public bool SaveToAlbum { get; set; }
        public int CompressionQuality { get; set; }
        public bool AllowCropping { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path) => Path = path;

        public string Path { get; }

        // A new stream on each call, as each reader disposes its own.
        public Stream GetStream() => File.OpenRead(Path);
    }
}
