/*
 * Checks FileIntegrity: a file hash equals the SHA-1 of the file's bytes, and a directory hash
 * follows the contents of its files. The recursive flag decides whether subdirectories count. An
 * empty directory hashes to null, and nonexistent paths throw ArgumentException. Each instance
 * works in its own temporary root, which Dispose removes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using SELVEREN.Common.IO;
using Xunit;

namespace SELVEREN.Common.Tests.IO
{
    public sealed class FileIntegrityTests : IDisposable
    {
        private readonly string _root = Directory.CreateTempSubdirectory("integrity").FullName;

        public void Dispose() => Directory.Delete(_root, true);

        [Fact]
        public void FileHashIsTheSha1OfTheContent()
        {
            var file = Path.Combine(_root, "a.bin");
            File.WriteAllBytes(file, new byte[] { 1, 2, 3 });

            Assert.Equal(SHA1.HashData(new byte[] { 1, 2, 3 }), FileIntegrity.GetFileHash(file));
        }

        [Fact]
        public void DirectoryHashFollowsTheContents()
        {
            var first = Fill(Path.Combine(_root, "first"));
            var second = Fill(Path.Combine(_root, "second"));
            // first and second hold identical trees at different paths, so equal hashes show that
            // the location does not enter the hash.
            var top = FileIntegrity.GetDirectoryHash(first, false);
            var all = FileIntegrity.GetDirectoryHash(first, true);

            Assert.Equal(top, FileIntegrity.GetDirectoryHash(second, false));
            Assert.Equal(all, FileIntegrity.GetDirectoryHash(second, true));
            // The recursive hash includes sub/b.bin, so it differs from the top-level hash.
            Assert.NotEqual(top, all);

            // Changing a file in sub changes only the recursive hash.
            File.WriteAllBytes(Path.Combine(second, "sub", "b.bin"), new byte[] { 5 });
            Assert.Equal(top, FileIntegrity.GetDirectoryHash(second, false));
            Assert.NotEqual(all, FileIntegrity.GetDirectoryHash(second, true));
            File.WriteAllBytes(Path.Combine(second, "a.bin"), new byte[] { 1, 2, 4 });
            Assert.NotEqual(top, FileIntegrity.GetDirectoryHash(second, false));
        }

        [Fact]
        public void EmptyFolderGivesNullAndMissingPathThrows()
        {
            // A folder with no files yields null rather than a hash.
            Assert.Null(FileIntegrity.GetDirectoryHash(Directory.CreateDirectory(Path.Combine(_root, "empty")).FullName, true));
            Assert.Throws<ArgumentException>(() => FileIntegrity.GetDirectoryHash(Path.Combine(_root, "missing"), true));
            Assert.Throws<ArgumentException>(() => FileIntegrity.GetFileHash(Path.Combine(_root, "missing.bin")));
        }

        /// <summary>
        /// Builds the same two-file tree on every call: a.bin at the top and b.bin in sub.
        /// </summary>
        private static string Fill(string directory)
        {
            Directory.CreateDirectory(Path.Combine(directory, "sub"));
            File.WriteAllBytes(Path.Combine(directory, "a.bin"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(directory, "sub", "b.bin"), new byte[] { 4 });
            return directory;
        }
    }
}
