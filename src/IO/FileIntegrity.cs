using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SELVEREN.Common.IO
{
    /// <summary>
    /// Utility methods for comparing files.
    /// </summary>
    public static class FileIntegrity
    {
        private static readonly byte[] _salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

        /// <summary>
        /// The buffer size affects only how reads are chunked, not the resulting hash.
        /// </summary>
        private const int BUFFER_LENGTH = 2000;

        /// <summary>
        /// Get the integrity hash for a directory.
        /// </summary>
        /// <param name="directoryName">The name of the directory to check.</param>
        /// <param name="recursive">If true, check subdirectories; if false, check only file in current directory.</param>
        public static byte[] GetDirectoryHash(string directoryName, bool recursive)
        {
            if (string.IsNullOrEmpty(directoryName))
            {
                throw new ArgumentNullException(nameof(directoryName));
            }

            if (!Directory.Exists(directoryName))
            {
                throw new ArgumentException("The file doesn't exist.", nameof(directoryName));
            }

            var allFiles = new List<string>();
            if (recursive)
            {
                GetAllFiles(directoryName, allFiles);
            }
            else
            {
                var directoryFiles = Directory.GetFiles(directoryName);
                allFiles.AddRange(directoryFiles.ToList());
            }

            // A directory without files gives null instead of a hash of the salt alone.
            if (allFiles.Count == 0)
            {
                return null;
            }

            // Sorting fixes the order in which file bytes are fed in, so the hash does not depend
            // on enumeration order. The comparison is case-insensitive and uses the invariant
            // culture, so order and hash are the same whatever the machine's culture.
            allFiles.Sort((string a, string b) => string.Compare(a, b, StringComparison.InvariantCultureIgnoreCase));
            return GetHashOfFiles(allFiles);
        }

        /// <summary>
        /// Get the integrity hash for a file.
        /// </summary>
        /// <param name="fileName">The name of the file to check.</param>
        public static byte[] GetFileHash(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (!File.Exists(fileName))
            {
                throw new ArgumentException("The file doesn't exist.", nameof(fileName));
            }

            using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using var hash = SHA1.Create();
                // This is plain SHA-1 with no salt, so it never matches GetDirectoryHash even for
                // a folder holding only this file.
                return hash.ComputeHash(fileStream);
            }
        }

        /// <summary>
        /// Get the hash for the provided files.
        /// </summary>
        private static byte[] GetHashOfFiles(IEnumerable<string> files)
        {
            using var hash = SHA1.Create();
            hash.Initialize();

            var buffer = new byte[BUFFER_LENGTH];
            // Only file contents enter the hash, never names or paths. Renaming or moving files
            // keeps the hash unless it changes the sorted order.
            foreach (var file in files)
            {
                using (var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    int length;
                    while ((length = fileStream.Read(buffer, 0, BUFFER_LENGTH)) > 0)
                    {
                        hash.TransformBlock(buffer, 0, length, buffer, 0);
                    }
                }
            }

            // The salt goes in after all file contents and also ends the transform, which Hash
            // needs before it can be read. So a directory hash never equals the SHA-1 of the
            // joined files.
            hash.TransformFinalBlock(_salt, 0, _salt.Length);
            return hash.Hash;
        }

        /// <summary>
        /// Get a list of all files in a given directory, including those in subdirectories.
        /// </summary>
        private static void GetAllFiles(string directoryName, List<string> allFiles)
        {
            var files = Directory.GetFiles(directoryName);
            allFiles.AddRange(files);

            var directories = Directory.GetDirectories(directoryName);
            foreach (var directory in directories)
            {
                // Recursion depth follows the depth of the directory tree.
                GetAllFiles(directory, allFiles);
            }
        }
    }
}
