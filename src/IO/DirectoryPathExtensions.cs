using System;
using System.IO;
using System.Collections.Generic;

namespace SELVEREN.Common.IO
{
	/// <summary>
	/// Various extension methods for DirectoryPaths.
	/// </summary>
	public static class DirectoryPathExtensions
	{
		/// <summary>
		/// Performs a search for top-level directories with the specified search
		/// pattern and underneath a specified directory.
		/// </summary>
		/// <param name="directoryPath">The directory to be searched.</param>
		/// <param name="searchPattern">The search pattern to be used for filtering the results from the search.</param>
		/// <param name="searchOption">
		/// Whether to search only the top directory or all subdirectories.
		/// </param>
		/// <returns>An enumerable of directories matching a specified search pattern and option.</returns>
		public static IReadOnlyList<string> GetDirectories(this DirectoryPath directoryPath, string searchPattern = null, SearchOption? searchOption = null)
		{
			if (directoryPath == null)
			{
				throw new ArgumentNullException(nameof(directoryPath));
			}

			if (!directoryPath.Exists)
			{
				return Array.Empty<string>();
			}

			// With neither a pattern nor an option the plain overload is used; a blank pattern
			// otherwise becomes "*".
			if (searchOption == null && string.IsNullOrWhiteSpace(searchPattern))
			{
				return Directory.GetDirectories(directoryPath);
			}

			searchPattern = string.IsNullOrWhiteSpace(searchPattern) ? "*" : searchPattern;

			// A pattern without an option searches the top directory only.
			if (searchOption == null)
			{
				return Directory.GetDirectories(directoryPath, searchPattern);
			}

			return Directory.GetDirectories(directoryPath, searchPattern, searchOption.Value);
		}

		/// <summary>
		/// Performs a search for files with the specified search pattern and underneath a specified directory.
		/// </summary>
		/// <param name="directoryPath">The directory to be searched.</param>
		/// <param name="searchPattern">The search pattern to be used for filtering the results from the search.</param>
		/// <param name="searchOption">
		/// Whether to search only the top directory or all subdirectories.
		/// </param>
		/// <returns>An enumerable of files matching a specified search pattern and option.</returns>
		public static IReadOnlyList<string> GetFiles(this DirectoryPath directoryPath, string searchPattern = null, SearchOption? searchOption = null)
		{
			if (directoryPath == null)
			{
				throw new ArgumentNullException(nameof(directoryPath));
			}

			if (!directoryPath.Exists)
			{
				return Array.Empty<string>();
			}

			if (searchOption == null && string.IsNullOrWhiteSpace(searchPattern))
			{
				return Directory.GetFiles(directoryPath);
			}

			searchPattern = string.IsNullOrWhiteSpace(searchPattern) ? "*" : searchPattern;

			if (searchOption == null)
			{
				return Directory.GetFiles(directoryPath, searchPattern);
			}

			return Directory.GetFiles(directoryPath, searchPattern, searchOption.Value);
		}

		/// <summary>
		/// Cleans a directory.
		/// </summary>
		/// <param name="directoryPath">The directory path.</param>
		public static DirectoryPath Clean(this DirectoryPath directoryPath)
		{
			// A missing directory is created instead of cleaned, so the result always exists and
			// is empty.
			if (!directoryPath.Exists)
			{
				directoryPath.Touch();
				return directoryPath;
			}

			// Files go first, then each subdirectory with its contents. ForEach here needs an
			// extension for IReadOnlyList, since the returned list type does not guarantee one.
			GetFiles(directoryPath).ForEach(File.Delete);
			GetDirectories(directoryPath).ForEach(d => Directory.Delete(d, true));
			return directoryPath;
		}

		/// <summary>
		/// Makes sure the directory exists, creates the directory if it doesn't exist.
		/// </summary>
		/// <param name="directoryPath">The directory path.</param>
		public static DirectoryPath Touch(this DirectoryPath directoryPath)
		{
			// Creates missing ancestors from the nearest existing one downwards before the
			// directory itself.
			if (directoryPath.Exists)
			{
				return directoryPath;
			}

			if (directoryPath.Parent != null && directoryPath.Parent.Exists == false)
			{
				Touch(directoryPath.Parent);
			}

			Directory.CreateDirectory(directoryPath);

			return directoryPath;
		}

		private static void ForEach<T>(this IReadOnlyList<T> list, Action<T> action)
		{
			foreach (var item in list)
				action(item);
		}
	}
}
