/*
 * Extension methods that copy, move, rename and delete the file a FilePath names, building
 * destinations from a DirectoryPath plus either a given file name or the source's own name.
 * Copying comes as a synchronous File.Copy form and streaming async forms that open their own
 * FileStreams, while the async moves only push the synchronous move onto the thread pool.
 */
using System;
using System.Threading.Tasks;
using System.IO;

namespace SELVEREN.Common.IO
{
  public static class FilePathExtensions
  {
    public static FilePath CopyTo(this FilePath filePath, DirectoryPath directory, bool overwrite = false, string filename = null)
    {
      var destination = GetDestination(filePath, directory, filename);
      // FilePath converts implicitly to its full path string; with overwrite false an existing
      // destination makes File.Copy throw.
      File.Copy(filePath, destination, overwrite);
      return destination;
    }

    public static async Task<FilePath> CopyToAsync(this FilePath filePath, DirectoryPath directory, bool overwrite = false, string filename = null)
    {
      var target = String.IsNullOrWhiteSpace(filename) ? filePath.Name : filename;
      var destination = directory.CombineWithFilePath(target);

      return await filePath.CopyToAsync(destination, overwrite).ConfigureAwait(false);
    }

    public static async Task<FilePath> CopyToAsync(this Stream stream, FilePath destination, bool overwrite = false)
    {
      // Copies from the stream's current position; FileMode.Create truncates an existing
      // destination, so this check is what keeps overwrite false from replacing it.
      if (!overwrite && destination.Exists)
      {
        throw new IOException("The destination file already exists");
      }
      // FileShare.None keeps other openers out of the destination until the copy finishes.
      using (var outputStream = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None))
      {
        await stream.CopyToAsync(outputStream).ConfigureAwait(false);
        return destination;
      }
    }

    public static async Task<FilePath> CopyToAsync(this FilePath source, FilePath destination, bool overwrite = false)
    {
      if (!overwrite && destination.Exists)
      {
        throw new IOException("The destination file already exists");
      }
      using (var inputStream = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read))
      using (var outputStream = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None))
      {
        await inputStream.CopyToAsync(outputStream).ConfigureAwait(false);
        return destination;
      }
    }

    public static bool HasExtension(this FilePath filePath, String extension)
    {
      if (filePath is null)
      {
        throw new ArgumentNullException(nameof(filePath));
      }
      if (String.IsNullOrWhiteSpace(extension))
      {
        throw new ArgumentException("Value cannot be null or whitespace.", nameof(extension));
      }
      // Leading dots are dropped on both sides, so "photo.JPG" matches "jpg" and ".jpg"; a file
      // without extension has an empty Extension and matches nothing.
      return filePath.Extension.TrimStart('.').Equals(extension.TrimStart('.'), StringComparison.OrdinalIgnoreCase);
    }

    public static FilePath MoveTo(this FilePath filePath, DirectoryPath directory, string filename = null)
    {
      return filePath.MoveTo(GetDestination(filePath, directory, filename));
    }

    public static FilePath MoveTo(this FilePath filePath, FilePath destination)
    {
      File.Move(filePath, destination);
      return destination;
    }

    public static Task<FilePath> MoveToAsync(this FilePath filePath, DirectoryPath directory,
      string filename = null)
    {
      // Runs the synchronous move on the thread pool; its exceptions surface when the task is
      // awaited.
      return Task.Run(() => filePath.MoveTo(directory, filename));
    }

    public static Task<FilePath> MoveToAsync(this FilePath filePath, FilePath destination)
    {
      return Task.Run(() => filePath.MoveTo(destination));
    }

    /// <summary>
    /// True when the file is absent or deleted; any exception during the check or the delete gives
    /// false instead.
    /// </summary>
    public static bool TryDelete(this FilePath filePath)
    {
      try
      {
        if (!filePath.Exists)
        {
          return true;
        }
        filePath.Delete();
        return true;
      }
      catch
      {
        return false;
      }
    }

    public static FilePath WithExtension(this FilePath filePath, string extension)
    {
      // Normalizes to one leading dot: "md" and ".md" both turn "notes.txt" into "notes.md" in the
      // same directory.
      extension = "." + extension.TrimStart('.');
      return filePath.Parent.CombineWithFilePath(filePath.NameWithoutExtension + extension);
    }

    /// <summary>
    /// Keeps the current extension, if any: "a.txt" renamed to "b" gives "b.txt", "a" gives "b".
    /// </summary>
    public static FilePath WithName(this FilePath filePath, string name)
    {
      return filePath.Parent.CombineWithFilePath(name + filePath.Extension);
    }

    public static FilePath WithParent(this FilePath filePath, DirectoryPath directory)
    {
      return directory.CombineWithFilePath(filePath.Name);
    }

    private static FilePath GetDestination(FilePath filePath, DirectoryPath directory, string filename = null)
    {
      // A null or whitespace file name falls back to the source name, placed under the new
      // directory.
      var target = String.IsNullOrWhiteSpace(filename) ? filePath.Name : filename;
      return directory.CombineWithFilePath(target);
    }
  }
}
