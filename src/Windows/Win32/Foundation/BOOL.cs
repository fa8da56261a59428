/*
 * Wraps a 32-bit integer truth flag that converts implicitly to and from bool, reading any nonzero
 * value as true and storing true as 1.
 */
namespace Windows.Win32.Foundation
{
    internal readonly struct BOOL
    {
        private readonly int value;
        internal BOOL(bool value)
        {
            this.value = value ? 1 : 0;
        }
        internal BOOL(int value)
        {
            // Stores the raw integer unchanged, so Value can return numbers other than 0 or 1,
            // such as -1.
            this.value = value;
        }
        internal int Value => value;
        public static implicit operator bool(BOOL value) => value.value != 0;
        public static implicit operator BOOL(bool value) => new BOOL(value);
        public static explicit operator BOOL(int value) => new BOOL(value);
    }
}
