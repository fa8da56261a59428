/*
 * Computes SHA-1 digests of a single file or of the files in a directory. It uses the injected
 * IFileSystem and IDirectorySystem for existence checks and listings, but reads file contents
 * directly through FileStream. A directory digest is one hash over the bytes of its files, taken
 * in case-insensitive path order and followed by a fixed salt. It changes when any file's content,
 * the set of files, or their order changes. File names themselves are not fed into the hash.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SELVEREN.Common.FileSystem
{
	public class FileIntegrity
	{
        /// <summary>
        /// Chunk size for streaming files into the hash; it affects memory use, not the result.
        /// </summary>
        private const int BUFFER_LENGTH = 2000;

        /// <summary>
        /// Fed as the final block of every directory hash, so directory digests differ from a plain
        /// SHA-1 of the same bytes; single-file hashes don't use it.
        /// </summary>
        private static readonly byte[] _salt = Encoding.ASCII.GetBytes("<SALT_PLACEHOLDER>");

        private readonly IDirectorySystem _directory;
        private readonly IFileSystem _file;

        public FileIntegrity(IFileSystem file, IDirectorySystem directory)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            if (directory == null)
            {
                throw new ArgumentNullException("directory");
            }

            _file = file;
            _directory = directory;
        }

        #region Directory Integrity

        public byte[] GetDirectoryHash(string directoryName, bool recursive)
        {
            if (String.IsNullOrEmpty(directoryName))
            {
                throw new ArgumentNullException("directoryName");
            }

            if (!_directory.Exists(directoryName))
            {
                throw new ArgumentException("The file doesn't exist.", "directoryName");
            }

            List<string> allFiles = new List<string>();

            if (recursive)
            {
                GetAllFiles(directoryName, allFiles);
            }
            else
            {
                string[] files = _directory.GetFiles(directoryName);
                allFiles.AddRange(files.ToList());
            }

            // Returns null rather than a digest when no files are found, counting subfolders too
            // when recursive.
            if (allFiles.Count == 0)
            {
                return null;
            }

            // Sorting makes the digest independent of the order in which the listings return
            // paths.
            allFiles.Sort(new Comparison<string>((a, b) =>
            {
                return String.Compare(a, b, StringComparison.InvariantCultureIgnoreCase);
            }));

            return GetHashOfFiles(allFiles);
        }

        #endregion Directory Integrity

        #region File Integrity

        public byte[] GetFileHash(string fileName)
        {
            if (String.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            if(!_file.Exists(fileName))
            {
                throw new ArgumentException("The file doesn't exist.", "fileName");
            }

            // FileShare.Read lets other readers keep the file open while it is hashed; the result
            // is the 20-byte SHA-1 digest.
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using SHA1CryptoServiceProvider crypto = new SHA1CryptoServiceProvider();
                return crypto.ComputeHash(fs);
            }
        }

        #endregion File Integrity

        private static byte[] GetHashOfFiles(IEnumerable<string> files)
        {
            using SHA1CryptoServiceProvider crypto = new SHA1CryptoServiceProvider();
            crypto.Initialize();

            byte[] buffer = new byte[BUFFER_LENGTH];

            foreach (string fileName in files)
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    int bytesRead;
                    while ((bytesRead = fs.Read(buffer, 0, BUFFER_LENGTH)) > 0)
                    {
                        // Only bytesRead bytes are hashed, so a short final read adds no stale
                        // bytes from the previous chunk.
                        crypto.TransformBlock(buffer, 0, bytesRead, buffer, 0);
                    }
                }
            }

            // Finishing with the salt closes the hash; crypto.Hash is only available after
            // TransformFinalBlock.
            crypto.TransformFinalBlock(_salt, 0, _salt.Length);

            return crypto.Hash;
        }

        /// <summary>
        /// Depth-first walk: adds a folder's files, then recurses into each subfolder, appending
        /// everything to the shared list that GetDirectoryHash sorts afterwards.
        /// </summary>
        private void GetAllFiles(string directoryName, List<string> allFiles)
        {
            string[] files = _directory.GetFiles(directoryName);

            allFiles.AddRange(files);
   
            string[] folders = _directory.GetDirectories(directoryName);
            foreach (string folder in folders)
            {
                GetAllFiles(folder, allFiles);
            }
        } 
	}
}
