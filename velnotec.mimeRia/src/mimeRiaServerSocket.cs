/*
 * Listens for UDP datagrams on port 3497 of every local IPv4 address and hands each one to
 * subscribers. The constructor binds with address reuse and starts an asynchronous receive. Each
 * ReceiveCallback copies the bytes and raises OnRecvEvent; for error packets it also decodes
 * Common_Error_T and raises OnRecvErrorEvent with the messages. It then starts the next receive
 * with the same state object.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;
using velnotec.mimeRia;

namespace velnotec.mimeRia
{
	public class mimeRiaServerSocketAsyncStateObject
	{
		public Socket workSocket;                  // Client  socket.
		/// <summary>
		/// Datagrams land in this fixed 2100-byte buffer and are copied out, so one buffer serves
		/// every receive.
		/// </summary>
		public byte[] buffer = new byte[2100];     // Receive buffer.
		public EndPoint SenderEndPoint = new IPEndPoint(0, 0);
	}

	public class mimeRiaServerSocket: Socket
	{
		#region EVENTS / DELEGATES
		public delegate void OnRecvError(Common_Error_T Error, string[] Mesasage, IPEndPoint SenderEndPoint);
		public event OnRecvError      OnRecvErrorEvent;
		public delegate void OnRecv(byte[] RecvData, IPEndPoint SenderEndPoint);
		public event OnRecv           OnRecvEvent;
		#endregion
		private void DoTheBind()
		{
			IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Any, 3497);
			// ReuseAddress is set before Bind so other sockets can also bind port 3497.
			this.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			this.Bind(localEndPoint);
			mimeRiaServerSocketAsyncStateObject StateObject = new mimeRiaServerSocketAsyncStateObject();
			StateObject.workSocket = this;
			
			this.BeginReceiveFrom(StateObject.buffer, 0, StateObject.buffer.Length, SocketFlags.None, ref StateObject.SenderEndPoint,
				new AsyncCallback (ReceiveCallback), StateObject);
		}
		
		private void ReceiveCallback (IAsyncResult ar)
		{
			// Retrieve the client Socket and SenderEnPoint from the asynchronous state object.
			mimeRiaServerSocketAsyncStateObject StateObject = (mimeRiaServerSocketAsyncStateObject) ar.AsyncState;
			try
			{
				// Fills SenderEndPoint with this datagram's sender; read is the datagram length.
				int read = StateObject.workSocket.EndReceiveFrom(ar, ref StateObject.SenderEndPoint); // Required
				byte [] RecvData = new byte[read];
				Array.Copy(StateObject.buffer, 0, RecvData, 0, read);
				if (OnRecvEvent != null)
				{
					OnRecvEvent(RecvData, (IPEndPoint)StateObject.SenderEndPoint);
				}
				// Error packets also reach OnRecvEvent first; exceptions from handlers or decoding
				// are logged and do not stop the receive loop.
				if (RecvData[0] == (byte)CommonCommand.Error)
				{
					Common_Error_T Error;
					Error = (Common_Error_T)Convert.ToObject(RecvData, typeof(Common_Error_T));
					ValidateErrors(Error, RecvData, ((IPEndPoint)StateObject.SenderEndPoint).Address);
					string [] messages = MimeRiaErrorMessages.GetAllMessage(Error);
					if (OnRecvErrorEvent != null)
					{
						OnRecvErrorEvent(Error, messages, (IPEndPoint)StateObject.SenderEndPoint);
					}
				}
			}
			catch (Exception e)
			{
				mimeRiaMessages.Log(e);
			}
			// Closing the socket makes BeginReceiveFrom throw ObjectDisposedException, which
			// silently ends the receive loop.
			try
			{
				// restart event receiver
				this.BeginReceiveFrom(StateObject.buffer, 0, StateObject.buffer.Length, SocketFlags.None, ref StateObject.SenderEndPoint,
					new AsyncCallback (ReceiveCallback), StateObject);
			}
			catch (ObjectDisposedException)
			{
			}
		}

		void ValidateErrors(Common_Error_T Error, byte[] buf, IPAddress ip)
		{
			// When the reported count differs from the array length, bytes from offset 5 on are
			// traced as decimal values for diagnosis.
			if (Error.ErrorCount != Error.Error.Length)
			{
				string received = "";
				for (int i = 5; i < buf.Length; i++)
				{
					received += buf[i] + " ";
				}
				Trace.WriteLine(string.Format("mimeRia Config: {0,-15}  Error paket received: {1}[max. {2}, ErrorCount={3}]",
					ip.ToString(), received, Error.Error.Length, Error.ErrorCount));
			}
		}
		public mimeRiaServerSocket (): base(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)
		{
			DoTheBind();
		}
		
		public int SendMessage(byte[] Message, IPEndPoint Target, int Timeout)
		{
			return SendTo(Message, Target);
		}
	}
}
