// Stands in for StorageEverywhere: files on the device's disk, found by path and opened as streams.
using System.IO;
using System.Threading.Tasks;
using StorageEverywhere.Abstractions;

namespace StorageEverywhere
{
    public enum FileAccess { Read, ReadAndWrite }

    public class FileSystem
    {
        public static FileSystem Current { get; } = new FileSystem();

        // Null when there is no file at the path.
        public Task<IFile> GetFileFromPathAsync(string path) => Task.FromResult(File.Exists(path) ? new DiskFile(path) : (IFile)null);

        class DiskFile : IFile
        {
            public DiskFile(string path) => Path = path;

            public string Path { get; }

            public Task<Stream> OpenAsync(FileAccess fileAccess) => Task.FromResult<Stream>(fileAccess == FileAccess.Read
                ? File.OpenRead(Path)
                : File.Open(Path, FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite));
        }
    }
}

namespace StorageEverywhere.Abstractions
{
    public interface IFile
    {
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess);
    }
}
