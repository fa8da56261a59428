/*
 * Checks the FilePath and DirectoryPath wrappers against a real temporary folder: equality and
 * hashing, name parts and parents, creating and deleting on disk, and the filename and path
 * validators. Each test instance gets its own temp subdirectory, and Dispose removes it with
 * everything inside, so a test can leave files behind without affecting the others.
 */
using System;
using System.IO;
using SELVEREN.Common.IO;
using Xunit;

namespace SELVEREN.Common.Tests.IO
{
    public sealed class PathTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets a fresh directory
        /// under the system temp folder, prefixed "paths".
        /// </summary>
        private readonly string _root = Directory.CreateTempSubdirectory("paths").FullName;

        public void Dispose() => Directory.Delete(_root, true);

        [Fact]
        public void EqualityAndHashIgnoreCaseAndSeparatorKind()
        {
            var path = new FilePath(Path.Combine(_root, "dir", "report.txt"));
            // Mixes forward and back slashes and changes the case of the directory, name and
            // extension; the test expects this to equal the path built with Path.Combine and to
            // hash the same.
            var other = new FilePath(_root + "/DIR\\Report.TXT");

            Assert.True(path == other);
            Assert.Equal(path.GetHashCode(), other.GetHashCode());
            // A different extension alone must break equality.
            Assert.NotEqual(path, new FilePath(Path.Combine(_root, "dir", "report.csv")));
        }

        [Fact]
        public void NameExtensionAndParent()
        {
            var file = new FilePath(Path.Combine(_root, "dir", "report.txt"));
            var dir = new DirectoryPath(Path.Combine(_root, "dir"));

            Assert.Equal(("report.txt", ".txt", "report"), (file.Name, file.Extension, file.NameWithoutExtension));
            Assert.Equal(dir.FullPath, file.Parent.FullPath);
            Assert.Equal("dir", dir.Name);
            // The parent of a directory directly under _root is expected to be _root itself, with
            // no trailing separator.
            Assert.Equal(_root, dir.Parent.FullPath);
        }

        [Fact]
        public void TouchCreatesMissingParentsAndDeleteRemoves()
        {
            var top = new DirectoryPath(Path.Combine(_root, "a"));
            var file = new FilePath(Path.Combine(_root, "a", "b", "c", "f.txt"));

            // Touch is expected to create the three missing folders a, b and c before it creates
            // the file.
            file.Touch();
            Assert.True(file.Exists);

            file.Delete();
            Assert.False(file.Exists);
            var leaf = file.Parent;
            // Delete on a directory is expected to remove only the leaf "c" and leave "b";
            // DeleteRecursive then removes "a" and everything under it.
            leaf.Delete();
            Assert.False(leaf.Exists);
            Assert.True(leaf.Parent.Exists);
            top.DeleteRecursive();
            Assert.False(top.Exists);
        }

        [Fact]
        public void ValidateListsTheInvalidCharacters()
        {
            Assert.True(FilePath.ValidateFilename("report.txt", out var none));
            Assert.Empty(none);
            Assert.False(FilePath.ValidateFilename("a/b/c", out var invalidInName));
            // "a/b/c" holds two slashes, and the expected list has one entry for each occurrence,
            // not one for each distinct character.
            Assert.Equal(new[] { "/", "/" }, invalidInName);
            Assert.True(DirectoryPath.ValidatePath("/a/b", out _));
            Assert.False(DirectoryPath.ValidatePath("/a\0b", out var invalidInPath));
            // Slashes are accepted in a path, but the NUL character is reported.
            Assert.Equal(new[] { "\0" }, invalidInPath);
        }
    }
}
