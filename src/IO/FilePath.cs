/*
 * Wraps a file path whose FileInfo, name without extension, parent and separator-split segments
 * are each computed once, on first use, from the constructor's path. Equality and hashing both use
 * the full path's segments compared case-insensitively, so paths differing only in case are equal.
 * Touch and Delete act on the file system, while MakeAbsolute resolves the path as given again at
 * call time.
 */
using System;
using System.Collections;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SELVEREN.Common.IO
{
  [System.Diagnostics.DebuggerDisplay("{FullPath}")]
  public sealed class FilePath : IEquatable<FilePath>
  {
    /// <summary>
    /// Matches any single character from Path.GetInvalidFileNameChars, which differs per platform;
    /// the set is escaped so characters such as backslash count as literals.
    /// </summary>
    private static readonly Regex
      InvalidFileNameRegex = new Regex("[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]",
        RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);

    private readonly Lazy<FileInfo> _fileInfo;
    private readonly Lazy<string> _fileNameWithoutExtension;
    private readonly String _originalPath;
    private readonly Lazy<DirectoryPath> _parent;
    private readonly Lazy<string[]> _segments;

    public FilePath(string path)
    {
      if (String.IsNullOrWhiteSpace(path))
      {
        throw new ArgumentException("Value cannot be null or whitespace.", nameof(path));
      }
      // Kept only for MakeAbsolute, which resolves it again rather than reusing the cached
      // FileInfo.
      _originalPath = path;

      _fileInfo = new Lazy<FileInfo>(() =>
      {
        return new FileInfo(path);
      });
      _fileNameWithoutExtension = new Lazy<string>(() => Path.GetFileNameWithoutExtension(_fileInfo.Value.Name));
      _parent = new Lazy<DirectoryPath>(() =>
      {
        // Taken from the full path, so a bare name has the current directory as parent; null only
        // for a root path, so callers must check it.
        var parentPath = Path.GetDirectoryName(_fileInfo.Value.FullName);
        if (!String.IsNullOrWhiteSpace(parentPath))
        {
          return new DirectoryPath(parentPath);
        }
        return null;
      });
      // Splits on both slash kinds whatever the platform: "/tmp/a/b.txt" gives "", "tmp", "a",
      // "b.txt".
      _segments = new Lazy<string[]>(() => _fileInfo.Value.FullName.Split(Path.DirectorySeparatorChar,
        Path.AltDirectorySeparatorChar, '\\', '/'));
    }
    public bool Exists => File.Exists(_fileInfo.Value.FullName);

    public string Extension => _fileInfo.Value.Extension;

    public string FullPath => _fileInfo.Value.FullName;

    public string Name => _fileInfo.Value.Name;

    public string NameWithoutExtension => _fileNameWithoutExtension.Value;

    public DirectoryPath Parent => _parent.Value;

    public bool Equals(FilePath other)
    {
      if (other is null)
      {
        return false;
      }
      if (ReferenceEquals(this, other))
      {
        return true;
      }
      // Segment-wise ordinal, case-insensitive comparison, so "/Tmp/A.TXT" equals "/tmp/a.txt" on
      // every platform.
      return _segments.Value.SequenceEqual(other._segments.Value, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The static object.Equals handles null on either side before calling Equals(object).
    /// </summary>
    public static bool operator ==(FilePath left, FilePath right) => Equals(left, right);

    public static explicit operator FilePath(string filePath)
    {
      return new FilePath(filePath);
    }

    public static implicit operator string(FilePath filePath) => filePath.FullPath;

    public static bool operator !=(FilePath left, FilePath right) => !Equals(left, right);

    /// <summary>
    /// Returns false with every invalid occurrence in input order, duplicates included: "x/y/z"
    /// yields "/" twice, since slash is in the invalid set on Windows and Unix.
    /// </summary>
    public static bool ValidateFilename(string fileName, out ImmutableArray<string> invalidCharacters)
    {
      var matches = InvalidFileNameRegex.Matches(fileName);
      if (matches.Count == 0)
      {
        invalidCharacters = ImmutableArray<string>.Empty;
        return true;
      }
      invalidCharacters = matches.Cast<Match>().Select(m => m.Value).ToImmutableArray();
      return false;
    }

    public void Delete()
    {
      if (this.Exists)
      {
        _fileInfo.Value.Delete();
      }
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(this, obj))
      {
        return true;
      }
      return obj is FilePath other && Equals(other);
    }

    /// <summary>
    /// Hashes the same segments with the same case-insensitive comparer as Equals, so equal paths
    /// hash alike.
    /// </summary>
    public override int GetHashCode() => ((IStructuralEquatable)_segments.Value).GetHashCode(StringComparer.OrdinalIgnoreCase);

    public FilePath MakeAbsolute() => new FilePath(Path.GetFullPath(_originalPath));

    public override string ToString() => FullPath;

    /// <summary>
    /// An existing file only gets its last access time set to now; a missing one is created empty,
    /// after touching a missing parent first.
    /// </summary>
    public void Touch()
    {
      if (Exists)
      {
        _fileInfo.Value.LastAccessTime = DateTime.Now;
      }
      else
      {
        if (Parent != null && !Parent.Exists)
        {
          // We cannot create an empty file if the parent hierarchy does not exist
          Parent.Touch();
        }

        if (!_fileInfo.Value.Exists)
        {
          // Create returns an open stream; disposing it at once releases the handle on the new
          // file.
          _fileInfo.Value.Create().Dispose();
        }
      }
    }

  }
}
