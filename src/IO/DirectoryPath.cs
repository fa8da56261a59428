using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SELVEREN.Common.IO
{
	/// <summary>
	/// Helper around a directory path.
	/// </summary>
	public sealed class DirectoryPath
	{
		/// <summary>
		/// Matches any single character the platform reports as invalid in a path.
		/// </summary>
		private static readonly Regex InvalidPathRegex =
			new Regex($@"[{Regex.Escape(new string(Path.GetInvalidPathChars()))}]", RegexOptions.Singleline | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		private readonly Lazy<DirectoryInfo> _directoryInfo;
		private readonly string _originalPath;
		private readonly Lazy<DirectoryPath> _parent;

		/// <summary>
		/// Initializes a new instance of the <see cref="DirectoryPath"/> class.
		/// </summary>
		/// <param name="path">The path.</param>
		public DirectoryPath(string path)
		{
			// Null, empty and whitespace paths are refused so FullPath and Parent always have a
			// path to work from.
			if (string.IsNullOrWhiteSpace(path))
			{
				throw new ArgumentException("Value cannot be null or whitespace.", nameof(path));
			}

			_originalPath = path;
			_directoryInfo = new Lazy<DirectoryInfo>(() => new DirectoryInfo(path));
			// Parent is null at a root, where GetDirectoryName returns null or empty.
			_parent = new Lazy<DirectoryPath>(() =>
			{
				var parentPath = Path.GetDirectoryName(path);
				if (!string.IsNullOrWhiteSpace(parentPath))
				{
					return new DirectoryPath(parentPath);
				}

				return null;
			});
		}

		/// <summary>
		/// Gets if the directory exists.
		/// </summary>
		public bool Exists => Directory.Exists(FullPath);

		/// <summary>
		/// Gets the full absolute directory path.
		/// </summary>
		/// <value>The full path.</value>
		public string FullPath => _directoryInfo.Value.FullName;

		/// <summary>
		/// Gets the name of the directory.
		/// </summary>
		/// <value>The name.</value>
		public string Name => _directoryInfo.Value.Name;

		/// <summary>
		/// Gets the parent directory.
		/// </summary>
		public DirectoryPath Parent => _parent.Value;

		/// <summary>
		/// Converts a string into an DirectoryPath instance.
		/// </summary>
		/// <param name="directoryPath">The directory path.</param>
		public static explicit operator DirectoryPath(string directoryPath)
		{
			return new DirectoryPath(directoryPath);
		}

		/// <summary>
		/// Converts a DirectoryPath into the full directory string representation.
		/// </summary>
		/// <param name="directoryPath">The path.</param>
		public static implicit operator string(DirectoryPath directoryPath)
		{
			return directoryPath.FullPath;
		}

		/// <summary>
		/// Combines a DirectoryPath with another directory path.
		/// </summary>
		/// <param name="directory">The directory to combine with.</param>
		public DirectoryPath Combine(string directory)
		{
			return new DirectoryPath(Path.Combine(FullPath, directory));
		}

		/// <summary>
		/// Combines a DirectoryPath with a FilePath.
		/// </summary>
		/// <param name="filePath">The file path to combine with.</param>
		public FilePath CombineWithFilePath(string filePath)
		{
			return new FilePath(Path.Combine(FullPath, filePath));
		}

		/// <summary>
		/// Deletes the directory if it exists.
		/// </summary>
		public void Delete()
		{
			// Non-recursive: a directory that still has content throws.
			if (Exists)
			{
				_directoryInfo.Value.Delete();
			}
		}

		public void DeleteRecursive()
		{
			if (Exists)
			{
				_directoryInfo.Value.Delete(true);
			}
		}

		/// <summary>
		/// Gets the absolute version of the path.
		/// </summary>
		public DirectoryPath MakeAbsolute()
		{
			// Built from the path as given, so it resolves against the current directory now, not
			// when FullPath was first read.
			return new DirectoryPath(Path.GetFullPath(_originalPath));
		}

		/// <summary>
		/// Gets the full path.
		/// </summary>
		public override string ToString()
		{
			return FullPath;
		}

		/// <summary>
		/// Returns true with an empty array when clean; otherwise lists each invalid character once
		/// per occurrence.
		/// </summary>
		public static bool ValidatePath(string path, out ImmutableArray<string> invalidCharacters)
		{
			var matches = InvalidPathRegex.Matches(path);
			if (matches.Count == 0)
			{
				invalidCharacters = ImmutableArray<string>.Empty;
				return true;
			}

			invalidCharacters = matches.Cast<Match>().Select(m => m.Value).ToImmutableArray();
			return false;
		}
	}
}
