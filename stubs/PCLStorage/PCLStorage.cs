// Stand-in for PCLStorage: the app's files through System.IO, with the package's rules (null for an
// absent path, exceptions for a missing name inside a folder).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum ExistenceCheckResult
    {
        NotFound,
        FileExists,
        FolderExists
    }

    public enum CreationCollisionOption
    {
        GenerateUniqueName,
        ReplaceExisting,
        FailIfExists,
        OpenIfExists
    }

    public enum FileAccess
    {
        Read,
        ReadAndWrite
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
        Task<IFile> GetFileFromPathAsync(string path, CancellationToken cancellationToken = default);
        Task<IFolder> GetFolderFromPathAsync(string path, CancellationToken cancellationToken = default);
    }

    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        Task<ExistenceCheckResult> CheckExistsAsync(string name, CancellationToken cancellationToken = default);
        Task<IFolder> GetFolderAsync(string name, CancellationToken cancellationToken = default);
        Task<IList<IFile>> GetFilesAsync(CancellationToken cancellationToken = default);
        Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default);
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default);
        Task DeleteAsync(CancellationToken cancellationToken = default);
    }

    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default);
        Task DeleteAsync(CancellationToken cancellationToken = default);
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DesktopFileSystem();
    }

    public static class FileExtensions
    {
        public static async Task<string> ReadAllTextAsync(this IFile file)
        {
            using (var reader = new StreamReader(await file.OpenAsync(FileAccess.Read)))
            {
                return await reader.ReadToEndAsync();
            }
        }

        public static async Task WriteAllTextAsync(this IFile file, string contents)
        {
            using (var stream = await file.OpenAsync(FileAccess.ReadAndWrite))
            {
                stream.SetLength(0);
                var bytes = Encoding.UTF8.GetBytes(contents ?? "");
                await stream.WriteAsync(bytes, 0, bytes.Length);
            }
        }
    }

    internal class DesktopFileSystem : IFileSystem
    {
        /// <summary>
        /// The app's private folder: LocalApplicationData, as on Android.
        /// </summary>
        public IFolder LocalStorage
        {
            get
            {
                var path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create);
                return new FileSystemFolder(path, true);
            }
        }

        /// <summary>
        /// Every call in this namespace finishes at once on the calling thread and ignores its
        /// cancellation token, whereas PCLStorage moves file work off the main thread and checks
        /// the token.
        /// </summary>
        public Task<IFile> GetFileFromPathAsync(string path, CancellationToken cancellationToken = default)
        {
            return Task.FromResult<IFile>(File.Exists(path) ? new FileSystemFile(path) : null);
        }

        public Task<IFolder> GetFolderFromPathAsync(string path, CancellationToken cancellationToken = default)
        {
            return Task.FromResult<IFolder>(Directory.Exists(path) ? new FileSystemFolder(path, false) : null);
        }
    }

    internal class FileSystemFolder : IFolder
    {
        private readonly bool isRoot;

        public FileSystemFolder(string path, bool isRoot)
        {
            Path = path;
            this.isRoot = isRoot;
        }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        public string Path { get; }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name, CancellationToken cancellationToken = default)
        {
            var path = System.IO.Path.Combine(Path, name);
            var result = File.Exists(path) ? ExistenceCheckResult.FileExists
                : Directory.Exists(path) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound;
            return Task.FromResult(result);
        }

        public Task<IFolder> GetFolderAsync(string name, CancellationToken cancellationToken = default)
        {
            var path = System.IO.Path.Combine(Path, name);
            if (!Directory.Exists(path))
            {
                throw new Exceptions.DirectoryNotFoundException("Directory does not exist: " + path);
            }
            return Task.FromResult<IFolder>(new FileSystemFolder(path, false));
        }

        public Task<IList<IFile>> GetFilesAsync(CancellationToken cancellationToken = default)
        {
            IList<IFile> files = Directory.GetFiles(Path).Select(f => (IFile)new FileSystemFile(f)).ToList();
            return Task.FromResult(files);
        }

        public Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default)
        {
            var path = System.IO.Path.Combine(Path, name);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("File does not exist: " + path);
            }
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default)
        {
            var path = System.IO.Path.Combine(Path, desiredName);
            if (Directory.Exists(path) && option == CreationCollisionOption.ReplaceExisting)
            {
                Directory.Delete(path, true);
            }
            else if (Directory.Exists(path) && option == CreationCollisionOption.FailIfExists)
            {
                throw new IOException("Directory already exists: " + path);
            }
            // GenerateUniqueName is handled like OpenIfExists here: an existing folder of that
            // name is returned as it is. PCLStorage instead makes a new numbered name.
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new FileSystemFolder(path, false));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default)
        {
            Directory.CreateDirectory(Path);
            var path = System.IO.Path.Combine(Path, desiredName);
            if (File.Exists(path))
            {
                if (option == CreationCollisionOption.FailIfExists)
                {
                    throw new IOException("File already exists: " + path);
                }
                if (option == CreationCollisionOption.OpenIfExists)
                {
                    return Task.FromResult<IFile>(new FileSystemFile(path));
                }
            }
            // With GenerateUniqueName an existing file falls through to this line and is emptied,
            // the same as with ReplaceExisting. PCLStorage instead creates a file under a new
            // numbered name.
            File.WriteAllBytes(path, new byte[0]);
            return Task.FromResult<IFile>(new FileSystemFile(path));
        }

        public Task DeleteAsync(CancellationToken cancellationToken = default)
        {
            if (isRoot)
            {
                throw new IOException("Cannot delete root storage folder.");
            }
            Directory.Delete(Path, true);
            return Task.CompletedTask;
        }
    }

    internal class FileSystemFile : IFile
    {
        public FileSystemFile(string path)
        {
            Path = path;
        }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        public string Path { get; }

        public Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default)
        {
            Stream stream = fileAccess == FileAccess.Read
                ? File.OpenRead(Path)
                : File.Open(Path, FileMode.Open, System.IO.FileAccess.ReadWrite);
            return Task.FromResult(stream);
        }

        public Task DeleteAsync(CancellationToken cancellationToken = default)
        {
            if (!File.Exists(Path))
            {
                throw new FileNotFoundException("File does not exist: " + Path);
            }
            File.Delete(Path);
            return Task.CompletedTask;
        }
    }
}

namespace PCLStorage.Exceptions
{
    public class DirectoryNotFoundException : System.IO.DirectoryNotFoundException
    {
        public DirectoryNotFoundException(string message) : base(message)
        {
        }
    }
}
