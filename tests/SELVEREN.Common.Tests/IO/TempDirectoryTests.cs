/*
 * Checks that TempDirectory.Create makes no folder until Directory is first used, hands out files
 * inside it with distinct names and an optional extension, and removes the folder and its contents
 * on Dispose.
 */
using System.IO;
using SELVEREN.Common.IO;
using Xunit;

namespace SELVEREN.Common.Tests.IO
{
    public class TempDirectoryTests
    {
        [Fact]
        public void MadeOnFirstUseHandsOutFilesAndIsGoneAfterDispose()
        {
            // The random suffix keeps the folder name from clashing with other runs in the shared
            // temp path.
            var name = "tempdir-" + Path.GetRandomFileName();
            var expected = Path.Combine(Path.GetTempPath(), name);

            using (var temp = TempDirectory.Create(name))
            {
                // Nothing exists yet; reading temp.Directory on the next line is expected to
                // create the folder.
                Assert.False(Directory.Exists(expected));
                Assert.True(temp.Directory.Exists);
                Assert.Equal(expected, temp.Directory.FullPath);

                var csv = temp.GetFile("csv");
                var plain = temp.GetFile();
                Assert.Equal(".csv", csv.Extension);
                Assert.Equal(temp.Directory.FullPath, csv.Parent.FullPath);
                Assert.Equal(temp.Directory.FullPath, plain.Parent.FullPath);
                Assert.NotEqual(csv.NameWithoutExtension, plain.NameWithoutExtension);
                // Leaves a real file inside, so the final check shows that Dispose removes a
                // folder that is not empty.
                plain.Touch();
            }

            Assert.False(Directory.Exists(expected));
        }
    }
}
