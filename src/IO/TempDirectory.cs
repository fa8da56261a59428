/*
 * Names a directory under the system temp path, either given or random, touches it on first use of
 * Directory, deletes it recursively on Dispose and hands out random file names inside it.
 */
using System;
using System.IO;

namespace SELVEREN.Common.IO
{
  public sealed class TempDirectory : IDisposable
  {
    private readonly Lazy<DirectoryPath> _directory;

    private TempDirectory(string directory)
    {
      _directory = new Lazy<DirectoryPath>(() =>
      {
        var result = new DirectoryPath(directory);
        result.Touch();
        return result;
      });
    }

    public DirectoryPath Directory => _directory.Value;

    public void Dispose()
    {
      try
      {
        // If Directory was never read, this class never touched the directory and leaves it alone.
        if (_directory.IsValueCreated)
        {
          _directory.Value.DeleteRecursive();
        }
      }
      catch
      {
        // clean - up exception doesn't interest the caller
      }
    }

    public FilePath GetFile(string extension = null)
    {
      var filename = Path.GetRandomFileName();
      if (!String.IsNullOrWhiteSpace(extension))
      {
        // Dots are trimmed from both ends, so "txt", ".txt" and "txt." all add ".txt".
        filename = $"{filename}.{extension.Trim('.')}";
      }
      return Directory.CombineWithFilePath(filename);
    }

    public static TempDirectory Create(string directoryName = null)
    {
      // Dots are removed from the random name so it reads as a plain directory name.
      return new TempDirectory(Path.Combine(Path.GetTempPath(), directoryName ?? Path.GetRandomFileName().Replace(".", String.Empty)));
    }
  }
}
