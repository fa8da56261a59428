/*
 * Declares a server reachability check and a blocking post of raw bytes that returns a string.
 */
using System;

namespace SELVEREN.Common.Web
{
	public interface IHttpServer
	{
		bool IsAvailable(Uri serverUri);
		string PostData(Uri postUri, byte[] data, int timeout, string contentType);
	}
}
