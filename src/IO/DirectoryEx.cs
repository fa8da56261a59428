/*
 * Exposes the static System.IO.Directory operations through an IDirectory instance, with one
 * shared instance available through Default. Most members pass their arguments straight to
 * Directory. CopyDirectory first lists every subdirectory and file under the source recursively,
 * then recreates the directory tree under the destination, and only after that copies the files
 * through FileEx. CreateDirectory with recursive set walks up the path to find the missing
 * ancestors and creates them from the outermost down.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SELVEREN.Common.IO
{
	/// <summary>
	/// Provider around directories
	/// </summary> 
	public class DirectoryEx : IDirectory
	{
		/// <summary>
		/// Stays null until Default is first read.
		/// </summary>
		private static DirectoryEx _innerDirectoryEx = null;

		/// <summary>
		/// The instance is built on the first read and returned on every later read.
		/// </summary>
		public static DirectoryEx Default => _innerDirectoryEx ??= new DirectoryEx();

		public bool Exists(string path)
		{
			return Directory.Exists(path);
		}

		public DateTime GetCreationTimeUtc(string path)
		{
			return Directory.GetCreationTimeUtc(path);
		}

		public DateTime GetCreationTime(string path)
		{
			return Directory.GetCreationTime(path);
		}

		public void CopyDirectory(string path, string destination)
		{
			// Because overwrite is false, files already present at the destination are left as
			// they are.
			CopyDirectory(path, destination, false);
		}

		/// <summary>
		/// Mirrors the tree: each item goes to its path relative to path, under destination.
		/// </summary>
		public void CopyDirectory(string path, string destination, bool overwrite)
		{
			// This check runs before the destination is created or changed.
			if (!Exists(path))
			{
				throw new FileNotFoundException("The source directory does not exist.");
			}

			if (!Exists(destination))
			{
				CreateDirectory(destination);
			}

			// Both lists are taken in full before anything is copied, and each holds entries from
			// every depth below path.
			var subPaths = GetDirectories(path, true);
			var filePaths = GetFiles(path, true);

			// Every directory is created before any file is copied, so each file's parent exists
			// and empty directories are reproduced too; for example, with path C:\a, destination
			// D:\x and subdirectory C:\a\b\c, the relative part b\c gives D:\x\b\c.
			foreach (var subPath in subPaths)
			{
				// add the same directories to the destination
				var destSubPath = Path.Combine(destination, Path.GetRelativePath(path, subPath));
				if (!Directory.Exists(destSubPath))
				{
					CreateDirectory(destSubPath);
				}
			}

			var file = new FileEx();
			foreach (var item in filePaths)
			{
				var destFile = Path.Combine(destination, Path.GetRelativePath(path, item));
				// When overwrite is false, a file whose destination already exists is skipped
				// rather than copied.
				if (overwrite || !file.Exists(destFile))
				{
					file.Copy(item, destFile, overwrite);
				}
			}
		}

		public void CreateDirectory(string path)
		{
			Directory.CreateDirectory(path);
		}

		public void CreateDirectory(string path, bool recursive)
		{
			if (recursive)
			{
				CreateDirectoryRecursive(path);
				return;
			}

			CreateDirectory(path);
		}

		private static void CreateDirectoryRecursive(string path)
		{
			var dirsToCreate = new List<string>();

			var curPath = path;
			// This loop collects missing directories from the deepest upward, inserting each at
			// the front of the list. For example, for C:\a\b\c where only C:\a exists, the list
			// becomes [C:\a\b, C:\a\b\c]. The loop stops at the first existing ancestor, or when
			// GetDirectoryName yields null or empty at the root.
			while (!string.IsNullOrEmpty(curPath) && !Directory.Exists(curPath))
			{
				dirsToCreate.Insert(0, curPath);
				curPath = Path.GetDirectoryName(curPath);
			}

			foreach (var item in dirsToCreate)
			{
				Directory.CreateDirectory(item);
			}
		}

		public string[] GetDirectories(string path, string searchPattern)
		{
			return Directory.GetDirectories(path, searchPattern);
		}

		public string[] GetDirectories(string path, string searchPattern, bool recursive)
		{
			// recursive true maps to AllDirectories, and false maps to TopDirectoryOnly.
			return Directory.GetDirectories(path, searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
		}

		public string[] GetDirectories(string path, bool recursive)
		{
			return GetDirectories(path, "*", recursive);
		}

		public string[] GetFiles(string path, string searchPattern)
		{
			return Directory.GetFiles(path, searchPattern);
		}

		public string[] GetFiles(string path, string searchPattern, bool recursive)
		{
			// A non-recursive search goes through the two-argument overload, which searches the
			// top directory only.
			if (!recursive)
			{
				return GetFiles(path, searchPattern);
			}
			return Directory.GetFiles(path, searchPattern, SearchOption.AllDirectories);
		}

		public string[] GetFiles(string path)
		{
			return Directory.GetFiles(path);
		}

		public string[] GetFiles(string path, bool recursive)
		{
			return GetFiles(path, "*", recursive);
		}

		public DateTime GetLastAccessTime(string path)
		{
			return Directory.GetLastAccessTime(path);
		}

		public DateTime GetLastAccessTimeUtc(string path)
		{
			return Directory.GetLastAccessTimeUtc(path);
		}

		public DateTime GetLastWriteTime(string path)
		{
			return Directory.GetLastWriteTime(path);
		}

		public DateTime GetLastWriteTimeUtc(string path)
		{
			return Directory.GetLastWriteTimeUtc(path);
		}

		public void Move(string source, string destination)
		{
			Directory.Move(source, destination);
		}

		public void SetCreationTimeUtc(string path, DateTime creationTimeUtc)
		{
			Directory.SetCreationTimeUtc(path, creationTimeUtc);
		}

		public void SetCreationTime(string path, DateTime creationTime)
		{
			Directory.SetCreationTime(path, creationTime);
		}

		public void SetLastAccessTime(string path, DateTime lastAccessTime)
		{
			Directory.SetLastAccessTime(path, lastAccessTime);
		}

		public void SetLastAccessTimeUtc(string path, DateTime lastAccessTimeUtc)
		{
			Directory.SetLastAccessTimeUtc(path, lastAccessTimeUtc);
		}

		public void SetLastWriteTime(string path, DateTime lastWriteTime)
		{
			Directory.SetLastWriteTime(path, lastWriteTime);
		}

		public void SetLastWriteTimeUtc(string path, DateTime lastWriteTimeUtc)
		{
			Directory.SetLastWriteTimeUtc(path, lastWriteTimeUtc);
		}

		public IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption)
		{
			return Directory.EnumerateFiles(path, searchPattern, searchOption);
		}

		public string[] GetDirectories(string path)
		{
			return Directory.GetDirectories(path);
		}

		public void Delete(string path)
		{
			Directory.Delete(path);
		}

		public void Delete(string path, bool recursive)
		{
			Directory.Delete(path, recursive);
		}
	}
}
