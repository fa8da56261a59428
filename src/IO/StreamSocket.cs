/*
 * Abstracts stream sockets: a provider creates sockets and turns a host name into raw address
 * bytes, which Connect or ConnectAsync take with a port, and each operation has a blocking and an
 * awaitable form.
 */
using System.Threading.Tasks;

namespace SELVEREN.Common.IO
{
	public interface ISocketProvider
	{
		IStreamSocket CreateStream();
		byte[] GetHostAddress(string casterAddress);
	}

	public interface IStreamSocket
	{
		int ReceiveTimeout { get; set; }
		bool Connected { get; }

		void Connect(byte[] ipAddress, int port);
		Task ConnectAsync(byte[] ipAddress, int port);

		int Receive(byte[] buffer);
		Task<int> ReceiveAsync(byte[] buffer);

		int Send(byte[] buffer);
		Task<int> SendAsync(byte[] buffer);

		void Shutdown();
	}
}
