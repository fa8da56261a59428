/*
 * Supplies stream sockets and the address bytes for a host string, in the form Connect takes.
 */
namespace SELVEREN.Common.Core.IO
{
    public interface ISocketProvider
    {
        IStreamSocket CreateStream();
        byte[] GetHostAddress(string casterAddress);
    }
}
