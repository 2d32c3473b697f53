// Stands in for Xam.Plugin.Media's CrossMedia: the device camera; a photo taken is a small PNG image written to a new file in the pictures folder named by the options.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        // A 1x1 grey PNG: what this camera sees.
        static readonly byte[] Photo = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGNoAAAAggCBd81ytgAAAABJRU5ErkJggg==");

        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public async Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Pictures", options.Directory ?? "");
            Directory.CreateDirectory(folder);
            var name = $"IMG_{DateTime.Now:yyyyMMdd_HHmmss}";
            var path = Path.Combine(folder, name + ".png");
            for (int i = 1; File.Exists(path); i++)
                path = Path.Combine(folder, $"{name}_{i}.png");
            await File.WriteAllBytesAsync(path, Photo);
            return new MediaFile(path);
        }
    }
}
