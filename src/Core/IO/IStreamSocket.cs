/*
 * Stream socket contract: connect to address bytes and a port, set a receive timeout, exchange
 * byte buffers, then Shutdown.
 */
namespace SELVEREN.Common.Core.IO
{
    public interface IStreamSocket
    {
        void Connect(byte[] ipAddress, int port);
        int ReceiveTimeout { get; set; }
        bool Connected { get; }
        int Receive(byte[] buffer);
        int Send(byte[] buffer);
        void Shutdown();
    }
}
