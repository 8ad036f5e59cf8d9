using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using static DorveRex.Core.Dependentor;

namespace DorveRex.Core
{
    /// <summary>
    /// Singleton wrapper over the platform file system. Sound, image and info-card files live in
    /// subfolders under the "Cyvimex" root.
    /// </summary>
    public class FileStorage
    {
        public static readonly string ROOT_PATH = "Cyvimex";
        public static readonly string SOUND_PATH = "Sounds";
        public static readonly string IMAGE_PATH = "Images";
        public static readonly string INFOCARD_PATH = "InfoCards";
        public static readonly string TMP_PATH = "CyvimexTemp";

        public enum FileAccessMode { Read, Wrire, ReadWrite }

        private static FileStorage instance = null;

        private IFileSystem fileService;
 
        private FileStorage()
        {
            // If the platform file system is null, the instance is still created, and every later
            // call will throw.
            fileService = FileSystem.GlobalInstance;
            if (fileService != null)
            {
                fileService.SetRootDirectory(ROOT_PATH);
            }
        }

        public static FileStorage GetInstance()
        {
            if (instance == null)
            {
                instance = new FileStorage();
            }
            return instance;
        }

        /// <summary>
        /// Get the root directory for sound files
        /// </summary>
        /// <returns>Absolute path to the sound file directory</returns>
        private string GetSoundPath()
        {
            // The directory is created on demand, so each path request also makes sure the folder
            // exists.
            return fileService.CreateDirectory(fileService.GetRootDirectory(), SOUND_PATH);
        }

        /// <param name="file">The name of the file</param>
        /// <returns>Absolute path to the sound file</returns>
        public string CreateSoundFilePath(string file)
        {
            return Path.Combine(GetSoundPath(), file);
        }

        /// <summary>
        /// Get the root directory for image files
        /// </summary>
        /// <returns>Absolute path to the image file directory</returns>
        private string GetImagePath()
        {
            return fileService.CreateDirectory(fileService.GetRootDirectory(), IMAGE_PATH);
        }

        /// <param name="file">The name of the file</param>
        /// <returns>Absolute path to the image file</returns>
        public string CreateImageFilePath(string file)
        {
            return Path.Combine(GetImagePath(), file);
        }
        
        /// <summary>
        /// Get the root directory for infocard files
        /// </summary>
        /// <returns>Absolute path to the infocard file directory</returns>
        private string GetInfoCardPath()
        {
            return fileService.CreateDirectory(fileService.GetRootDirectory(), INFOCARD_PATH);
        }

        /// <param name="file">The GUID of the infocard contained in the file name with al attached infocardimages</param>
        /// <returns>Absoute path to the infocardimage file</returns>
        private string CreateInfoCardFilePath(string file, int? imageNumber = null)
        {
            // Image files of an info card share its name plus "img" and the number. For example,
            // card "abc" with image 2 gives "abcimg2", and with no number the name is just "abc".
            return Path.Combine(GetInfoCardPath(), file + (imageNumber.HasValue ? "img" + imageNumber.Value.ToString() : ""));
        }

        /// <summary>
        /// Create a temporary file path. Stored in temporary directory.
        /// </summary>
        /// <returns></returns>
        public Task<string> CreateExternalImageFilePath(string file)
        {
            return Task.Run(() =>
            {
                if (file != null)
                {
                    // A null file name yields a null path rather than an exception.
                    return fileService.CreateExternalImageFilePath(TMP_PATH, file);
                }
                return null;
            });
        }

        public string GetRoot()
        {
            return fileService.GetDeviceStorageDirectory();
        }

        /// <summary>
        /// Store the fileData with the fileName using the filePathCreation function.
        /// </summary>
        /// <param name="fileData">The Stream of data that should be stored</param>
        /// <param name="fileName">GUID and file extension</param>
        /// <param name="PathCreation">The function that should be called with the fileName File to get the absolute path to the file</param>
        /// <returns></returns>
        private Task<bool> StoreFile(Stream fileData, string fileName, Func<string, string> PathCreation)
        {
            return Task.Run<bool>(() =>
            {
                bool result = false;
                // Null data, a null name or an empty stream stores nothing and returns false.
                // Length requires a seekable stream.
                if (fileData != null && fileName != null && fileData.Length > 0)
                {
                    string path = PathCreation.Invoke(fileName);
                    // An existing file is deleted first, so a store always replaces the file.
                    if (fileService.FileExists(path))
                    {
                        fileService.DeleteFile(path);
                    }
                    Stream fs = fileService.CreateFile(fileData, path);
                    if (fs != null)
                    {
                        // Only the returned handle is closed here. The input stream stays owned by
                        // the caller.
                        fs.Dispose();
                        result = true;
                    }
                }
                return result;
            });
        }

        /// <summary>
        /// Store the Stream of Data fileData with the name fileName in the Sound directory.
        /// Previous 'fileName' files are overwritten!
        /// </summary>
        /// <param name="fileData">The Stream of data that should be stored</param>
        /// <param name="fileName">GUID and file extension</param>
        /// <returns>A Task with a bool value</returns>
        public Task<bool> StoreSoundFile(Stream fileData, string fileName)
        {
            return StoreFile(fileData, fileName, CreateSoundFilePath);
        }

        /// <summary>
        /// Store the Stream of Data fileData with the name fileName in the Image directory.
        /// Previous 'fileName' files are overwritten!
        /// </summary>
        /// <param name="fileData">The Stream of data that should be stored</param>
        /// <param name="fileName">GUID and file extension</param>
        /// <returns>A Task with a bool value</returns>
        public Task<bool> StoreImageFile(Stream fileData, string fileName)
        {
            return StoreFile(fileData, fileName, CreateImageFilePath);
        }

        /// <summary>
        /// Store the Stream of Data fileData with the name fileName in the InfoCards directory.
        /// Previous 'fileName' files are overwritten!
        /// </summary>
        /// <param name="fileData">The Stream of data that should be stored</param>
        /// <param name="fileName">GUID and file extension</param>
        /// <returns>A Task with a bool value</returns>
        public Task<bool> StoreInfoCardFile(Stream fileData, string fileName, int? imageNumber = null)
        {
            return StoreFile(fileData, fileName, (file) => CreateInfoCardFilePath(file, imageNumber));
        }

        public Stream OpenFile(string filePath)
        {
            return fileService.OpenFile(filePath);
        }

        public Stream OpenFileAsReadOnly(string filePath)
        {
            return fileService.OpenFileAsReadOnly(filePath);
        }

        public string CreateEmptyFile(string filePath)
        {
            return fileService.CreateFile(filePath);
        }

        public bool SoundFileExists(string fileName)
        {
            return fileService.FileExists(CreateSoundFilePath(fileName));
        }

        public bool ImageFileExisits(string fileName)
        {
            return fileService.FileExists(CreateImageFilePath(fileName));
        }

        /// <summary>
        /// List all SoundFile names in the Sound directory.
        /// </summary>
        /// <returns>IEnumerable of the File names as strings </returns>
        public Task<IEnumerable<string>> ListSoundFiles()
        {
            return Task.Run<IEnumerable<string>>(() =>
            {
                return fileService.ListDirectoryFiles(GetSoundPath());
            });
        }

        /// <summary>
        /// List all ImageFile names in the Image directory.
        /// </summary>
        /// <returns>IEnumerable of the File names as strings </returns>
        public Task<IEnumerable<string>> ListImageFiles()
        {
            return Task.Run<IEnumerable<string>>(() =>
            {
                return fileService.ListDirectoryFiles(GetImagePath());
            });
        }

        /// <summary>
        /// Retrieve a the Stream of Data for the file fileName from the Sound directory
        /// </summary>
        /// <param name="fileName">GUID and file extension</param>
        /// <returns>A Task with a Stream of the data</returns>
        public Task<Stream> GetSoundFile(string fileName)
        {
            return Task.Run<Stream>(() =>
            {
                Stream stream = OpenFile(CreateSoundFilePath(fileName));
                return stream;
            });
        }

        /// <summary>
        /// Retrieve a the Stream of Data for the file fileName from the Image directory
        /// </summary>
        /// <param name="fileName">GUID</param>
        /// <returns>A Task with a Stream of the data</returns>
        public Task<Stream> GetImageFile(Guid fileName, FileAccessMode mode = FileAccessMode.Read)
        {
            return GetImageFile(fileName.ToString(), mode);
        }

        public Task<Stream> GetImageFile(string fileName, FileAccessMode mode = FileAccessMode.Read)
        {   
            return Task.Run(() =>
            {
                Stream stream;
                if (mode == FileAccessMode.Read)
                {
                    stream = OpenFileAsReadOnly(CreateImageFilePath(fileName));
                }
                else
                {
                    // Read mode opens read-only. Every other mode opens with OpenFile's default
                    // access.
                    stream = OpenFile(CreateImageFilePath(fileName.ToString()));
                }
                return stream;
            });
        }

        /// <summary>
        /// Deleta the file fileName from the Image directory
        /// </summary>
        /// <param name="fileName">GUID of the file</param>
        /// <returns>A Task</returns>
        public Task DeleteImageFile(Guid fileName)
        {
            return DeleteImageFile(fileName.ToString());
        }

        public Task DeleteImageFile(string fileName)
        {
            return Task.Run(() =>
            {
                 fileService.DeleteFile(CreateImageFilePath(fileName));
            });
        }

        public Task DeleteFileAsync(string absoluteFilePath)
        {
            return Task.Run(() =>
            {
                fileService.DeleteFile(absoluteFilePath);
            });
        }


        public void DeleteFile(string absoluteFilePath)
        {
            fileService.DeleteFile(absoluteFilePath);
        }
        /// <summary>
        /// Retrieve a the Stream of Data for the file fileName from the InfoCards directory
        /// </summary>
        /// <param name="fileName">GUID</param>
        /// <returns>A Task with a Stream of the data</returns>
        public Task<Stream> GetInfoCardFile(Guid fileName, int? imageNumber = null, FileAccessMode mode = FileAccessMode.Read)
        {
            return Task.Run<Stream>(() =>
            {
                Stream stream;
                if (mode == FileAccessMode.Read)
                {
                    stream = OpenFileAsReadOnly(CreateInfoCardFilePath(fileName.ToString(), imageNumber));
                }
                else
                {
                    stream = OpenFile(CreateInfoCardFilePath(fileName.ToString(), imageNumber));
                }
                return stream;
            });
        }

        /// <summary>
        /// Deleta the file fileName from the Infocard directory. If imageNumber is included then only the image file is deleted.
        /// </summary>
        /// <param name="fileName">GUID of the file</param>
        /// <returns>A Task</returns>
        public Task DeleteInfoCardFile(Guid fileName, int? imageNumber = null)
        {
            return Task.Run(() =>
            {
                fileService.DeleteFile(CreateInfoCardFilePath(fileName.ToString(), imageNumber));
            });
        }

        /// <summary>
        /// Always returns a new MemoryStream positioned at 0, which is empty for a null input. A
        /// seekable source is rewound first so the whole content is copied. The input is not
        /// disposed.
        /// </summary>
        public static Stream CopyStream(Stream inputStream)
        {
            if (inputStream == null) return new MemoryStream();

            if (inputStream.CanSeek)
            {
                inputStream.Position = 0;
            }
            byte[] buffer = new byte[256];
            
            MemoryStream outputStream = new MemoryStream();
            int read = inputStream.Read(buffer, 0, 256);
            while (read > 0)
            {
                outputStream.Write(buffer, 0, read);
                read = inputStream.Read(buffer, 0, 256);
            }
            outputStream.Position = 0;

            return (outputStream);
        }
    }
}
