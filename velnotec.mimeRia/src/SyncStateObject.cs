/*
 * Holds the state for one receive: a socket, an unsignaled reset event, a 1100-byte buffer and a
 * wildcard sender endpoint.
 */
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace velnotec.mimeRia
{
	public class SyncStateObject
	{
		public Socket workSocket;
		public ManualResetEvent recvDone = new ManualResetEvent(false);
		public byte[] buffer = new byte[1100];
		public EndPoint SenderEndPoint = new IPEndPoint(IPAddress.Any, 0);
	}
}
