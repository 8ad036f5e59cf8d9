using System.Collections.Generic;

namespace DorveRex.Core
{
    /// <summary>
    /// Paths are relative to the root set by SetRootDirectory, so set the root before any other
    /// call.
    /// </summary>
    public interface IFileSystem
    {
        void DeleteFile(string filePath);

        string GetDeviceStorageDirectory();
        string GetRootDirectory();

        /// <summary>
        /// Creates the directory on the given path. All parent directories are created as well.
        /// </summary>
        /// <returns>Created directory path</returns>
        string CreateDirectory(string parent, string path);

        /// <summary>
        /// Creates the file on the given path. All parent directories are created as well.
        /// </summary>
        /// <returns>Created file path</returns>
        string CreateFile(string filePath);

        /// <summary>
        /// Builds a path only; it does not create the file.
        /// </summary>
        string CreateExternalImageFilePath(string root, string file);


        /// <summary>
        /// Copies stream contents to new file on specified path.
        /// All parent directories are created as well.
        /// </summary>
        System.IO.Stream CreateFile(System.IO.Stream fileData, string filePath);

        bool DirectoryExists(string path);

        bool FileExists(string fileName);

        /// <summary>
        ///  Sets the specified directory as the file system root.
        ///  All subsequent opperations will use this directory as a base.
        ///  Fails if dierctory is either not valid nor not existing.
        /// </summary>
        bool SetRootDirectory(string directory);

        System.IO.Stream OpenFile(string filePath);

        System.IO.Stream OpenFileAsReadOnly(string filePath);

        IEnumerable<string> ListDirectoryFiles(string diretoryPath);

        void ClearAllFilesInStorage();
        /// <summary>
        /// Marks the database file so the platform leaves it out of device backups.
        /// </summary>
        void DontBackup(string dbFileName);
    }
}
