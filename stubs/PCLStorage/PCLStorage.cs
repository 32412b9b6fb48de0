// Stands in for the PCLStorage package: the app's files and folders, on real files. The app's
// local storage is the folder FileSystem.LocalStoragePath (set by the host).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PCLStorage
{
    /// <summary>
    /// Only two of the package's options are here; its GenerateUniqueName and FailIfExists are
    /// absent.
    /// </summary>
    public enum CreationCollisionOption
    {
        ReplaceExisting,
        OpenIfExists
    }

    public enum NameCollisionOption
    {
        ReplaceExisting
    }

    public enum ExistenceCheckResult
    {
        NotFound,
        FileExists,
        FolderExists
    }

    /// <summary>
    /// Fewer members than the package's IFile, which can also open and rename the file.
    /// </summary>
    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task DeleteAsync();
        Task MoveAsync(string newPath, NameCollisionOption collisionOption);
    }

    /// <summary>
    /// Fewer members than the package's IFolder, which also has Name, creates or gets single files
    /// and lists subfolders.
    /// </summary>
    public interface IFolder
    {
        string Path { get; }
        Task<IList<IFile>> GetFilesAsync();
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option);
        Task<IFolder> GetFolderAsync(string name);
        Task<ExistenceCheckResult> CheckExistsAsync(string name);
        Task DeleteAsync();
    }

    public static class FileSystem
    {
        public static string LocalStoragePath { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "MasterApp");

        public static LocalFileSystem Current { get; } = new LocalFileSystem();
    }

    public class LocalFileSystem
    {
        // Null when there is no such file.
        public Task<IFile> GetFileFromPathAsync(string path)
        {
            return Task.FromResult<IFile>(File.Exists(path) ? new LocalFile(path) : null);
        }

        // Null when there is no such folder.
        public Task<IFolder> GetFolderFromPathAsync(string path)
        {
            return Task.FromResult<IFolder>(Directory.Exists(path) ? new LocalFolder(path) : null);
        }

        // Where a new item of this path goes: an existing one is replaced or kept (OpenIfExists).
        internal static string Target(string path, CreationCollisionOption option)
        {
            if (option == CreationCollisionOption.ReplaceExisting)
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                else if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            return path;
        }
    }

    class LocalFile : IFile
    {
        public LocalFile(string path)
        {
            Path = path;
        }

        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; private set; }

        /// <summary>
        /// Each method here runs before returning, so this error comes from the call itself, not
        /// from the returned task as in the package's async methods.
        /// </summary>
        public Task DeleteAsync()
        {
            if (!File.Exists(Path))
            {
                throw new FileNotFoundException("No such file: " + Path);
            }
            File.Delete(Path);
            return Task.CompletedTask;
        }

        public Task MoveAsync(string newPath, NameCollisionOption collisionOption)
        {
            // NameCollisionOption's value is CreationCollisionOption's first.
            var target = LocalFileSystem.Target(newPath, (CreationCollisionOption)collisionOption);
            File.Move(Path, target);
            Path = target;
            return Task.CompletedTask;
        }
    }

    class LocalFolder : IFolder
    {
        public LocalFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Task<IList<IFile>> GetFilesAsync()
        {
            return Task.FromResult<IList<IFile>>(Directory.GetFiles(Path).Select(f => (IFile)new LocalFile(f)).ToList());
        }

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option)
        {
            var path = LocalFileSystem.Target(System.IO.Path.Combine(Path, desiredName), option);
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new LocalFolder(path));
        }

        public Task<IFolder> GetFolderAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            if (!Directory.Exists(path))
            {
                throw new DirectoryNotFoundException("No such folder: " + path);
            }
            return Task.FromResult<IFolder>(new LocalFolder(path));
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name)
        {
            var path = System.IO.Path.Combine(Path, name);
            return Task.FromResult(File.Exists(path) ? ExistenceCheckResult.FileExists
                : Directory.Exists(path) ? ExistenceCheckResult.FolderExists
                : ExistenceCheckResult.NotFound);
        }

        public Task DeleteAsync()
        {
            Directory.Delete(Path, true);
            return Task.CompletedTask;
        }
    }
}
