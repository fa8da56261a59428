/*
 * Exercises the nullable, object and lock helpers; the nullable combinators tested here return
 * null or the fallback for a null input.
 */
using System;
using System.IO;
using System.Threading;
using SELVEREN.Common;
using Xunit;

namespace SELVEREN.Common.Tests.Core
{
    public class HelperExtensionsTests
    {
        [Fact]
        public void NullableObjectAndLockHelpersFollowTheirStatedRules()
        {
            int? none = null;
            Assert.Equal(5, ((int?)3).And(5));
            Assert.Null(none.And(5));
            Assert.Equal(5, NullableExtensions.FlatMap((int a, int b) => a + b, 2, 3));
            Assert.Null(NullableExtensions.FlatMap((int a, int b) => a + b, 2, none));
            // The mapper throws, so the test fails if MapToObject runs it for a null input.
            Assert.Null(none.MapToObject<int, string>(v => throw new InvalidOperationException()));
            Assert.Equal("3", ((int?)3).MapToObject(v => v.ToString()));
            Assert.Equal(6, ((int?)3).Map(v => v * 2));
            Assert.Equal(7, none.Or(7));
            // Or keeps the receiver's own value whenever it has one.
            Assert.Equal(3, ((int?)3).Or((int?)7));

            Assert.Equal("none", ObjectExtensions.NullableMatch<string, string>(null, s => s, () => "none"));
            Assert.Equal(4, ObjectExtensions.NullableMap2("four", s => s.Length));
            Assert.Null(ObjectExtensions.NullableFlatMap1<string, string>(null, s => s));
            Assert.Equal("other", ObjectExtensions.NullableOr(null, "other"));
            var ex = new TimeoutException();
            // ThrowIfNull throws the very exception instance it was given, not a new one.
            Assert.Same(ex, Assert.Throws<TimeoutException>(() => ((object)null).ThrowIfNull(ex)));
            var stream = new MemoryStream(new byte[3]);
            Assert.Equal(3L, ObjectExtensions.Use(stream, s => s.Length));
            // Use disposes its argument after the function returns, so the stream can no longer be
            // read.
            Assert.False(stream.CanRead);

            var gate = new object();
            // The function runs while the monitor on gate is held, and the lock is released before
            // LockExpression returns.
            Assert.True(LockHelper.LockExpression(() => Monitor.IsEntered(gate), gate));
            Assert.False(Monitor.IsEntered(gate));
        }
    }
}
