using Windows.Win32.Foundation;

namespace Windows.Win32.Security
{
    /// <summary>
    /// nLength must be set to the struct size before passing it to the native API.
    /// </summary>
    internal unsafe struct SECURITY_ATTRIBUTES
    {
        internal uint nLength;
        internal void* lpSecurityDescriptor;
        internal BOOL bInheritHandle;
    }
}
