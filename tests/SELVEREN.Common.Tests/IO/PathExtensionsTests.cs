/*
 * Tests the FilePath and DirectoryPath extension methods. Copy and move, both sync and async,
 * refuse an existing target unless overwrite is set. The file also covers the helpers that change
 * an extension, name or parent, and TryDelete. Finally it covers listing by pattern and search
 * option, and Clean. Each instance wraps its own temporary root in a DirectoryPath, which Dispose
 * deletes recursively.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using SELVEREN.Common.IO;
using Xunit;

namespace SELVEREN.Common.Tests.IO
{
    public sealed class PathExtensionsTests : IDisposable
    {
        private readonly DirectoryPath _root = new DirectoryPath(Directory.CreateTempSubdirectory("pathext").FullName);

        public void Dispose() => _root.DeleteRecursive();

        [Fact]
        public async Task CopyAndMoveRefuseAnExistingTargetUnlessOverwriting()
        {
            var source = _root.CombineWithFilePath("a.txt");
            File.WriteAllText(source, "one");
            // Touch on a DirectoryPath creates the directory and returns it, so the call can be
            // chained.
            var target = _root.Combine("t").Touch();

            // Copying into a directory keeps the file name and returns the new FilePath.
            var copy = source.CopyTo(target);
            Assert.Equal("one", File.ReadAllText(copy));
            File.WriteAllText(source, "two");
            // A second copy to the same place throws because a.txt is already there.
            Assert.Throws<IOException>(() => source.CopyTo(target));
            source.CopyTo(target, overwrite: true);
            Assert.Equal("two", File.ReadAllText(copy));

            await Assert.ThrowsAsync<IOException>(() => source.CopyToAsync(target));
            // The third argument renames the copy, so the result is target/b.txt.
            var named = await source.CopyToAsync(target, true, "b.txt");
            Assert.Equal(target.CombineWithFilePath("b.txt"), named);
            Assert.Equal("two", File.ReadAllText(named));

            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes("three")))
            {
                // Stream.CopyToAsync with a FilePath writes the stream to that file under the same
                // overwrite rule.
                await Assert.ThrowsAsync<IOException>(() => stream.CopyToAsync(named));
                await stream.CopyToAsync(named, overwrite: true);
            }
            Assert.Equal("three", File.ReadAllText(named));

            // MoveTo takes a directory and a new name; afterwards the source path no longer
            // exists.
            var moved = named.MoveTo(_root, "c.txt");
            Assert.False(named.Exists);
            Assert.Equal("three", File.ReadAllText(moved));
            // Moving onto an existing file throws.
            Assert.Throws<IOException>(() => copy.MoveTo(moved));
            // c.txt moves into target, and target/a.txt moves to the root as d.txt.
            var movedBack = await moved.MoveToAsync(target);
            var movedAgain = await copy.MoveToAsync(_root.CombineWithFilePath("d.txt"));
            Assert.True(movedBack.Exists && movedAgain.Exists && !moved.Exists && !copy.Exists);
        }

        [Fact]
        public void ExtensionNameParentAndTryDelete()
        {
            var file = _root.CombineWithFilePath("report.TXT");
            var other = _root.Combine("other");

            // HasExtension ignores case and accepts the extension with or without its leading dot.
            Assert.True(file.HasExtension("txt") && file.HasExtension(".txt"));
            Assert.False(file.HasExtension("csv"));
            Assert.Equal("report.csv", file.WithExtension("csv").Name);
            Assert.Equal("report.csv", file.WithExtension(".csv").Name);
            // WithName replaces only the name part and keeps the extension with its case.
            Assert.Equal("summary.TXT", file.WithName("summary").Name);
            Assert.Equal("summary", _root.CombineWithFilePath("noext").WithName("summary").Name);
            Assert.Equal(other.CombineWithFilePath("report.TXT"), file.WithParent(other));
            // A bare name lives in the current directory.
            Assert.Equal(Path.Combine(Environment.CurrentDirectory, "summary.csv"), new FilePath("report.TXT").WithName("summary").WithExtension("csv").FullPath);

            file.Touch();
            Assert.True(file.TryDelete());
            Assert.False(file.Exists);
            // TryDelete also returns true when the file is already gone.
            Assert.True(file.TryDelete());
        }

        [Fact]
        public void GetFilesAndDirectoriesTakePatternAndOptionAndCleanEmptiesTheTree()
        {
            File.WriteAllText(_root.CombineWithFilePath("a.txt"), "");
            File.WriteAllText(_root.CombineWithFilePath("b.log"), "");
            var sub = _root.Combine("sub").Touch();
            File.WriteAllText(sub.CombineWithFilePath("c.txt"), "");
            sub.Combine("deep").Touch();

            // Without arguments GetFiles lists only the top directory: a.txt and b.log.
            Assert.Equal(2, _root.GetFiles().Count);
            Assert.Equal(new[] { "a.txt" }, _root.GetFiles("*.txt").Select(Path.GetFileName));
            // The results are sorted because file system enumeration order is not guaranteed.
            Assert.Equal(new[] { "a.txt", "c.txt" }, _root.GetFiles("*.txt", SearchOption.AllDirectories).Select(Path.GetFileName).Order());
            Assert.Equal(3, _root.GetFiles(searchOption: SearchOption.AllDirectories).Count);
            Assert.Equal(new[] { sub.FullPath }, _root.GetDirectories());
            // The recursive listing finds sub and sub/deep.
            Assert.Equal(2, _root.GetDirectories("*", SearchOption.AllDirectories).Count);
            Assert.Empty(_root.GetDirectories("x*"));

            // Clean returns the same instance and empties the directory while keeping the
            // directory itself.
            Assert.Same(_root, _root.Clean());
            Assert.True(_root.Exists);
            Assert.Empty(_root.GetFiles(searchOption: SearchOption.AllDirectories));
            Assert.Empty(_root.GetDirectories());

            var missing = _root.Combine("missing");
            // Listing a nonexistent directory gives empty results rather than throwing.
            Assert.Empty(missing.GetFiles());
            Assert.Empty(missing.GetDirectories("*", SearchOption.AllDirectories));
        }
    }
}
