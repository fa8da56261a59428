// Stand-in for the Windows Runtime's Windows.Foundation.TypedEventHandler (Windows only), the
// delegate of the device enumeration events in DeviceEnumeration.cs.

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}
