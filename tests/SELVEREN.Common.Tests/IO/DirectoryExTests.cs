/*
 * Exercises DirectoryEx.Default, partly through the IDirectory interface. It covers creating
 * nested directories, copying a tree into an existing destination with and without overwrite,
 * listing files and directories with or without recursion, and moving and deleting. Each test
 * instance gets its own temporary root, which Dispose removes recursively.
 */
using System;
using System.IO;
using SELVEREN.Common.IO;
using Xunit;

namespace SELVEREN.Common.Tests.IO
{
    public sealed class DirectoryExTests : IDisposable
    {
        private readonly string _root = Directory.CreateTempSubdirectory("direx").FullName;

        public void Dispose() => Directory.Delete(_root, true);

        [Fact]
        public void CreatesCopiesListsAndMovesTrees()
        {
            IDirectory directories = DirectoryEx.Default;
            var source = Path.Combine(_root, "src");
            var destination = Path.Combine(_root, "dst");
            // This one call creates both a and a/b.
            directories.CreateDirectory(Path.Combine(source, "a", "b"), true);
            Assert.True(directories.Exists(Path.Combine(source, "a", "b")));
            File.WriteAllText(Path.Combine(source, "top.txt"), "new");
            File.WriteAllText(Path.Combine(source, "a", "b", "deep.txt"), "deep");
            Directory.CreateDirectory(destination);
            File.WriteAllText(Path.Combine(destination, "top.txt"), "old");

            // Without overwrite, files already in the destination are kept: top.txt stays "old"
            // while deep.txt, which was not there, is added.
            DirectoryEx.Default.CopyDirectory(source, destination);
            Assert.Equal("old", File.ReadAllText(Path.Combine(destination, "top.txt")));
            Assert.Equal("deep", File.ReadAllText(Path.Combine(destination, "a", "b", "deep.txt")));
            // With overwrite set, the source version replaces the destination file.
            DirectoryEx.Default.CopyDirectory(source, destination, true);
            Assert.Equal("new", File.ReadAllText(Path.Combine(destination, "top.txt")));

            // The recursive listing finds top.txt and deep.txt, the top-level listing finds only
            // top.txt, and the directories are a and a/b.
            Assert.Equal(2, DirectoryEx.Default.GetFiles(destination, true).Length);
            Assert.Single(DirectoryEx.Default.GetFiles(destination, false));
            Assert.Equal(2, DirectoryEx.Default.GetDirectories(destination, true).Length);
            // A nonexistent source directory throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => DirectoryEx.Default.CopyDirectory(Path.Combine(_root, "missing"), destination));
            // Items land at their path relative to the source, however the source is spelled.
            var copy = Path.Combine(_root, "copy");
            DirectoryEx.Default.CopyDirectory(source + Path.DirectorySeparatorChar, copy);
            Assert.Equal("deep", File.ReadAllText(Path.Combine(copy, "a", "b", "deep.txt")));

            var moved = Path.Combine(_root, "moved");
            // After Move the source path no longer exists.
            DirectoryEx.Default.Move(destination, moved);
            Assert.False(directories.Exists(destination));
            Assert.Equal("deep", File.ReadAllText(Path.Combine(moved, "a", "b", "deep.txt")));
            directories.Delete(moved, true);
            Assert.False(directories.Exists(moved));
        }
    }
}
