/*
 * Implements IDirectorySystem by forwarding each call to the static System.IO.Directory methods,
 * so code that holds the interface, such as FileIntegrity, reaches the real file system through
 * it. Most members pass their arguments straight through. Only the recursive overloads of
 * CreateDirectory and GetFiles add logic of their own.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace SELVEREN.Common.FileSystem
{
	public class DirectoryEx : IDirectorySystem
	{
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

		public void CreateDirectory(string path)
		{
			Directory.CreateDirectory(path);
		}

		/// <summary>
		/// With recursive false this calls the one-argument overload, which uses
		/// Directory.CreateDirectory and already creates missing parent folders itself.
		/// </summary>
		public void CreateDirectory(string path, bool recursive)
		{
			if (recursive)
			{
				CreateDirectoryRecursive(path);
				return;
			}

			CreateDirectory(path);
		}

		/// <summary>
		/// Walks up from path with Path.GetDirectoryName until it reaches a folder that exists or
		/// runs out of parents. It then creates the missing levels from the outermost one inward.
		/// </summary>
		private static void CreateDirectoryRecursive(string path)
		{
			var queue = new List<string>();

			string filePath = path;
			while (!string.IsNullOrEmpty(filePath) && !Directory.Exists(filePath))
			{
				// Inserting at the front reverses the walk: for C:\a\b\c where only C:\a exists,
				// the list becomes C:\a\b then C:\a\b\c.
				queue.Insert(0, filePath);
				filePath = Path.GetDirectoryName(filePath);
			}

			foreach (string queuedPath in queue)
			{
				Directory.CreateDirectory(queuedPath);
			}
		}

		public string[] GetDirectories(string path, string searchPattern)
		{
			return Directory.GetDirectories(path, searchPattern);
		}

		public string[] GetFiles(string path, string searchPattern)
		{
			return Directory.GetFiles(path, searchPattern);
		}

		/// <summary>
		/// Recursive search uses SearchOption.AllDirectories. Otherwise only the top folder is
		/// searched, through the two-argument overload.
		/// </summary>
		public string[] GetFiles(string path, string searchPattern, bool recursive)
		{
			if (recursive)
			{
				return Directory.GetFiles(path, searchPattern, SearchOption.AllDirectories);
			}

			return GetFiles(path, searchPattern);
		}

		public string[] GetFiles(string path)
		{
			return Directory.GetFiles(path);
		}

		public string[] GetFiles(string path, bool recursive)
		{
			if (recursive)
			{
				// The "*" pattern matches every file name, so this returns all files in the whole
				// tree.
				return Directory.GetFiles(path, "*", SearchOption.AllDirectories);
			}

			return GetFiles(path);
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

		public string[] GetDirectories(string path)
		{
			return Directory.GetDirectories(path);
		}

		public void Delete(string path)
		{
			Directory.Delete(path);
		}

		/// <summary>
		/// Passing true removes the folder's contents as well. Without recursion, Directory.Delete
		/// throws if the folder is not empty.
		/// </summary>
		public void Delete(string path, bool recursive)
		{
			Directory.Delete(path, recursive);
		}
	}
}
