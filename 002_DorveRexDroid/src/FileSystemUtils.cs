using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using DorveRex.Core;

namespace DorveRex.Droid
{
	/// <summary>
	/// Files in the app's private files folder. Relative paths are taken from the root set by
	/// SetRootDirectory; absolute ones stay as they are.
	/// </summary>
	public class FileSystemUtils : IFileSystem
	{
		readonly string storageDirectory;
		string rootDirectory;

		public FileSystemUtils(Context context)
		{
			storageDirectory = context.FilesDir.AbsolutePath;
			rootDirectory = storageDirectory;
		}

		string FullPath(string path)
		{
			return Path.Combine(rootDirectory, path);
		}

		public void DeleteFile(string filePath)
		{
			File.Delete(FullPath(filePath));
		}

		public string GetDeviceStorageDirectory()
		{
			Directory.CreateDirectory(storageDirectory);
			return storageDirectory;
		}

		public string GetRootDirectory()
		{
			return rootDirectory;
		}

		public string CreateDirectory(string parent, string path)
		{
			var directory = Path.Combine(FullPath(parent), path);
			Directory.CreateDirectory(directory);
			return directory;
		}

		public string CreateFile(string filePath)
		{
			var path = FullPath(filePath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.Create(path).Dispose();
			return path;
		}

		/// <summary>
		/// A path in the root's folder named root, which the camera may write to through the file
		/// provider.
		/// </summary>
		public string CreateExternalImageFilePath(string root, string file)
		{
			return Path.Combine(CreateDirectory(storageDirectory, root), file);
		}

		/// <summary>
		/// The returned stream is the new file, at its start.
		/// </summary>
		public Stream CreateFile(Stream fileData, string filePath)
		{
			var path = FullPath(filePath);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			var file = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
			fileData.CopyTo(file);
			file.Position = 0;
			return file;
		}

		public bool DirectoryExists(string path)
		{
			return Directory.Exists(FullPath(path));
		}

		public bool FileExists(string fileName)
		{
			return File.Exists(FullPath(fileName));
		}

		public bool SetRootDirectory(string directory)
		{
			try
			{
				var path = Path.Combine(storageDirectory, directory);
				Directory.CreateDirectory(path);
				rootDirectory = path;
				return true;
			}
			catch (IOException)
			{
				return false;
			}
		}

		public Stream OpenFile(string filePath)
		{
			return new FileStream(FullPath(filePath), FileMode.Open, FileAccess.ReadWrite);
		}

		public Stream OpenFileAsReadOnly(string filePath)
		{
			return new FileStream(FullPath(filePath), FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		public IEnumerable<string> ListDirectoryFiles(string diretoryPath)
		{
			var path = FullPath(diretoryPath);
			return Directory.Exists(path) ? Directory.GetFiles(path).Select(Path.GetFileName).ToList() : new List<string>();
		}

		public void ClearAllFilesInStorage()
		{
			if (Directory.Exists(storageDirectory))
			{
				foreach (var file in Directory.GetFiles(storageDirectory, "*", SearchOption.AllDirectories))
				{
					File.Delete(file);
				}
			}
		}

		/// <summary>
		/// Nothing to do: the app's manifest turns off backups, so no file of it is backed up.
		/// </summary>
		public void DontBackup(string dbFileName)
		{
		}
	}
}
