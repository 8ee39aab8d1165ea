using System;
using System.Net;
using System.Net.Sockets;

namespace velnotec.mimeRia
{
	/// <summary>
	/// UDP socket that sends a request and waits for the one answer to it.
	/// </summary>
	public class SyncSocket : Socket
	{
		public IPEndPoint TargetEndpoint;

		public SyncSocket() : base(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)
		{
			this.EnableBroadcast = true;
		}

		public SyncSocket(IPEndPoint aTarget) : this()
		{
			this.TargetEndpoint = aTarget;
		}

		public byte[] SendMessage(byte[] Message, int Timeout)
		{
			return SendMessage(Message, this.TargetEndpoint, Timeout);
		}

		/// <summary>
		/// Returns the answer, or an empty array when none came within Timeout ms.
		/// </summary>
		public byte[] SendMessage(byte[] Message, IPEndPoint Target, int Timeout)
		{
			SyncStateObject StateObject = new SyncStateObject();
			StateObject.workSocket = this;
			try
			{
				// drop answers that came after an earlier timeout
				while (this.IsBound && this.Available > 0)
					this.ReceiveFrom(StateObject.buffer, ref StateObject.SenderEndPoint);
				this.SendTo(Message, Target);
				this.ReceiveTimeout = Timeout;
				int read = this.ReceiveFrom(StateObject.buffer, ref StateObject.SenderEndPoint);
				byte[] RecvData = new byte[read];
				Array.Copy(StateObject.buffer, 0, RecvData, 0, read);
				return RecvData;
			}
			catch (SocketException)
			{
				return new byte[0];
			}
		}
	}
}
