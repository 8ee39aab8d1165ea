/*
 * Receives UDP datagrams on one bound local address through a chain of asynchronous receives: the
 * constructor starts the first, and each callback copies the datagram out, raises OnRecvEvent and
 * starts the next receive with the same state object.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace velnotec.mimeRia
{
	/// <summary>
	/// UDP socket bound to one local address that hands every datagram it receives to OnRecvEvent.
	/// </summary>
	public class AsyncSocket : Socket
	{
		#region EVENTS / DELEGATES
		public delegate void OnRecv(byte[] RecvData, IPEndPoint SenderEndPoint);
		public event OnRecv OnRecvEvent;
		#endregion

		public IPEndPoint TargetEndpoint;

		public AsyncSocket(IPEndPoint aLocal, IPEndPoint aRemote) : base(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)
		{
			this.TargetEndpoint = aRemote;
			this.EnableBroadcast = true;
			this.Bind(aLocal);
			mimeRiaServerSocketAsyncStateObject StateObject = new mimeRiaServerSocketAsyncStateObject();
			StateObject.workSocket = this;
			this.BeginReceiveFrom(StateObject.buffer, 0, StateObject.buffer.Length, SocketFlags.None, ref StateObject.SenderEndPoint,
				new AsyncCallback(ReceiveCallback), StateObject);
		}

		private void ReceiveCallback(IAsyncResult ar)
		{
			mimeRiaServerSocketAsyncStateObject StateObject = (mimeRiaServerSocketAsyncStateObject)ar.AsyncState;
			try
			{
				int read = this.EndReceiveFrom(ar, ref StateObject.SenderEndPoint);
				// The datagram is handed on as a copy because the state buffer is reused by the
				// next receive.
				byte[] RecvData = new byte[read];
				Array.Copy(StateObject.buffer, 0, RecvData, 0, read);
				if (OnRecvEvent != null)
					OnRecvEvent(RecvData, (IPEndPoint)StateObject.SenderEndPoint);
			}
			catch (ObjectDisposedException)
			{
				// Once the socket is closed the chain ends without starting another receive.
				return;
			}
			catch (Exception e)
			{
				// Other errors, including exceptions from handlers, are only logged, so receiving
				// goes on.
				mimeRiaMessages.Log(e);
			}
			try
			{
				// restart receiver
				this.BeginReceiveFrom(StateObject.buffer, 0, StateObject.buffer.Length, SocketFlags.None, ref StateObject.SenderEndPoint,
					new AsyncCallback(ReceiveCallback), StateObject);
			}
			catch (ObjectDisposedException)
			{
			}
		}
	}
}
