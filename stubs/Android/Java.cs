// Stand-in for Java.Util.UUID and Java.IO.IOException (Xamarin / Mono.Android).
using System;

namespace Java.Util
{
    public sealed class UUID
    {
        private readonly Guid _value;

        private UUID(Guid value) => _value = value;

        /// <summary>
        /// Malformed strings throw FormatException here; Java throws IllegalArgumentException.
        /// </summary>
        public static UUID FromString(string name) => new UUID(Guid.Parse(name));
    }
}

namespace Java.IO
{
    public class IOException : Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }
}
