using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using velnotec.mimeRia.mimeRia232.Service;

namespace velnotec.mimeRia.mimeRia232
{
	/// <summary>
	/// A mimeRia232 device in the transparent UDP mode (firmware 11 and later), and the base of
	/// the compatibility mode and virtual hardware devices.
	///
	/// Wire format of the transparent mode: UDP to the device's port 3497, where common commands
	/// have the high bit set and ipEth232 commands are 0..13; the transparent mode uses 0x20..0x2C.
	/// Every request is answered by the next odd command with the status block
	/// [command][result][MSR][LSR] (result: a mimeRiaErrors code, 0 = ERR_None; MSR: CTS 0x10,
	/// DSR 0x20, RING 0x40, DCD 0x80; LSR: OE 0x02, PE 0x04, FE 0x08):
	///   0x20 Open   [0x20][exclusive 0/1][password length][password, upper case]  -> 0x21
	///   0x22 Close  [0x22]                                                       -> 0x23
	///   0x24 Setup  [0x24][ASCII "baud,databits,parity,stopbits,rxdTimeout,charTimeout,flow,tc57"]
	///               parity n/o/e/1/0, stopbits 1/1.5/2, flow: letters c(CTS) d(DSR) r(RTS) t(DTR)
	///               x(XON) h(half duplex) m(no modem signals) or "-", tc57 "no"/"1.1"/"1.2,len"/"2,len,hdr" -> 0x25
	///   0x26 Data   [0x26][serial data, at most TxBlockSize bytes]                -> 0x27
	///   0x28 Modem  [0x28][MCR: DTR 0x01, RTS 0x02]                              -> 0x29
	///   0x2A Ping   [0x2A]                                                       -> 0x2B
	///   0x2C RxData [0x2C][MSR][LSR][serial data]  from the device, unasked, not answered
	/// An exclusive Open is refused with ERR_ACCESS_DENIED while another host has the device open;
	/// a wrong password with ERR_WRONGPASSWORD, requests of a host that has not opened it with
	/// ERR_ACCESS_DENIED. The host pings every KEEP_OPEN_TIMEOUT ms when nothing was received
	/// meanwhile, opens the device again when the ping fails, and reports a lost connection after
	/// DEAD_MAN_TIMEOUT ms without success.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class Device : DeviceParams
	{
		#region constants
		public const int RESPONSE_TIMEOUT = 1000;				// msec.
		public const ushort BUFFER_SIZE = CompatibilityMode.BufferSize;
		public const int PORT_CTRL = 3497;
		public const string MSG_ERR_CONNECT = "Cannot connect to the device: {0}";
		public const int KEEP_OPEN_TIMEOUT = 3000;				// msec.
		public const int DEAD_MAN_TIMEOUT = 30000;				// msec.

		private enum TM : byte
		{
			Open = 0x20, Close = 0x22, Setup = 0x24, Data = 0x26, Modem = 0x28, Ping = 0x2A, RxData = 0x2C
		}
		#endregion

		#region Logging
		protected static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(Device));
		protected internal static bool logOnDbg = log.IsDebugEnabled;
		protected static bool logOnInfo = log.IsInfoEnabled;
		protected static bool logOnWarn = log.IsWarnEnabled;
		protected internal static bool logOnErr = log.IsErrorEnabled;
		#endregion

		#region events
		public delegate void OnConnectDelegate(Device Sender);
		public delegate void OnDisconnectDelegate(Device Sender);
		public delegate void OnReconnectDelegate(Device Sender);
		public delegate void OnLostConnectionDelegate(Device Sender, string Reason);
		public delegate void OnErrorDelegate(Device Sender, Exception TheException);
		public delegate void OnSerialDataDelegate(Device Sender, byte[] Data);
		public delegate void OnModemStatusChangedDelegate(Device Sender, uint ModemStatus);
		public delegate void OnLineStatusChangedDelegate(Device Sender, uint LineStatus);

		public event OnConnectDelegate OnConnect;
		public event OnDisconnectDelegate OnDisconnect;
		public event OnReconnectDelegate OnReconnect;
		public event OnLostConnectionDelegate OnLostConnection;
		public event OnErrorDelegate OnError;
		public event OnSerialDataDelegate OnSerialData;
		public event OnModemStatusChangedDelegate OnModemStatusChanged;
		public event OnLineStatusChangedDelegate OnLineStatusChanged;

		protected void OnConnectEvent(Device d) { if (OnConnect != null) OnConnect(d); }
		protected void OnDisconnectEvent(Device d) { if (OnDisconnect != null) OnDisconnect(d); }
		protected void OnReconnectEvent(Device d) { if (OnReconnect != null) OnReconnect(d); }
		protected void OnLostConnectionEvent(Device d, string reason) { if (OnLostConnection != null) OnLostConnection(d, reason); }
		protected void OnErrorEvent(Device d, Exception e) { if (OnError != null) OnError(d, e); }
		protected void OnSerialDataEvent(Device d, byte[] data) { if (OnSerialData != null) OnSerialData(d, data); }
		protected void OnModemStatusChangedEvent(Device d, uint ms) { if (OnModemStatusChanged != null) OnModemStatusChanged(d, ms); }
		protected void OnLineStatusChangedEvent(Device d, uint ls) { if (OnLineStatusChanged != null) OnLineStatusChanged(d, ls); }
		#endregion

		#region data members
		protected IPEndPoint myCtrlEndPoint;
		protected IPAddress myIPAddress;
		protected Socket mySocket;
		protected volatile bool myIsConnected;
		protected StatusInformation myInfo;

		private bool myWasConnected;
		private bool myTestLineStatus;
		private object mySendLock = new object();
		private System.Threading.AutoResetEvent myResponseEvent = new System.Threading.AutoResetEvent(false);
		private volatile byte[] myResponse;
		private DateTime myLastReceiveTime;
		private DateTime myLastAliveTime;
		private bool myLost;
		private velnotec.SafeTimer myKeepOpenTimer;
		#endregion

		public Device(DeviceListDevice config, ref StatusInformation info) : base(config)
		{
			myInfo = info;
			HasExclusiveAccess = config.ExclusiveDeviceAccess == 1;
			myIPAddress = IPAddress.Parse(config.ipAddr);
			myCtrlEndPoint = new IPEndPoint(myIPAddress, PORT_CTRL);
			mySocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			mySocket.Bind(new IPEndPoint(IPAddress.Any, 0));
			Init();
			AsyncStateObject state = new AsyncStateObject();
			state.workSocket = mySocket;
			mySocket.BeginReceiveFrom(state.buffer, 0, state.buffer.Length, SocketFlags.None,
				ref state.SenderEndPoint, new AsyncCallback(OnReceive), state);
		}

		/// <summary>The line status test reports every line status the device sends, not only errors.</summary>
		public bool TestLineStatus
		{
			get { return myTestLineStatus; }
			set { myTestLineStatus = value; }
		}

		public uint DTR
		{
			get { return ModemControl.DTR; }
			set { ModemControl.DTR = value; SendModemControl(); }
		}
		public uint RTS
		{
			get { return ModemControl.RTS; }
			set { ModemControl.RTS = value; SendModemControl(); }
		}

		/// <summary>Modem control from the driver: SERIAL_MCR_DTR 0x01, SERIAL_MCR_RTS 0x02.</summary>
		public void SetupModemControl(byte mc)
		{
			ModemControl.DTR = (uint)(mc & 0x01);
			ModemControl.RTS = (uint)((mc & 0x02) >> 1);
			SendModemControl();
		}

		/// <summary>Starts from no modem signals (all on with NoModemSignals) and tells the driver.</summary>
		protected void InitDriverModemStatus()
		{
			ModemStatus.Init();
			if (NoModemSignals == 1)
				ModemStatus.MS = (byte)(MSR.CTS | MSR.DSR | MSR.DCD);
			OnModemStatusChangedEvent(this, ModemStatus.MS);
		}

		/// <summary>Raises OnConnect or OnDisconnect when myIsConnected changed since the last call.</summary>
		protected void ManageConnectionState()
		{
			if (myIsConnected == myWasConnected) return;
			myWasConnected = myIsConnected;
			if (myIsConnected) OnConnectEvent(this); else OnDisconnectEvent(this);
		}

		#region transparent mode
		protected virtual void Init()
		{
			myKeepOpenTimer = new velnotec.SafeTimer("KeepOpen", KEEP_OPEN_TIMEOUT, true);
			myKeepOpenTimer.OnElapsed += KeepOpenTimer_Elapsed;
		}

		public virtual bool Open()
		{
			InitDriverModemStatus();
			myLost = false;
			myLastAliveTime = DateTime.Now;
			myIsConnected = SendOpen() && Setup(LineControl.Databits, LineControl.Parity, LineControl.Stopbits);
			if (myIsConnected)
			{
				myKeepOpenTimer.Start();
				SendModemControl();
			}
			ManageConnectionState();
			return myIsConnected;
		}

		public virtual void Close()
		{
			if (!myIsConnected) return;
			myKeepOpenTimer.Stop();
			Request(TM.Close, new byte[0]);
			myIsConnected = false;
			ManageConnectionState();
		}

		public virtual bool Setup(byte Databits, byte Parity, byte Stopbits)
		{
			LineControl.Databits = Databits;
			LineControl.Parity = Parity;
			LineControl.Stopbits = Stopbits;
			string flow = (FlowCTS == 1 ? "c" : "") + (FlowDSR == 1 ? "d" : "") + (FlowRTS == 1 ? "r" : "") + (FlowDTR == 1 ? "t" : "")
				+ (FlowXON == 1 ? "x" : "") + (HalfDuplex == 1 ? "h" : "") + (NoModemSignals == 1 ? "m" : "");
			string text = string.Format("{0},{1},{2},{3},{4},{5},{6},{7}", Baudrate, Databits,
				LineControl.ParityToTM(Parity), LineControl.StopBitsToTM(Stopbits), RxdTimeout, CharTimeout,
				flow == "" ? "-" : flow, TC57.TC57ToTM);
			if (logOnInfo) log.InfoFormat("{0} -> Setup {1}", myIPAddress, text);
			return Result(Request(TM.Setup, Encoding.ASCII.GetBytes(text)));
		}

		public virtual void SetupHandflow(uint HandShake, uint FlowReplace, int XonLimit, int XoffLimit)
		{
			this.HandShake = HandShake;
			this.FlowReplace = FlowReplace;
			this.XonLimit = XonLimit;
			this.XoffLimit = XoffLimit;
		}

		public virtual void SendModemControl()
		{
			if (!myIsConnected) return;
			byte mcr = (byte)((ModemControl.DTR != 0 ? 0x01 : 0) | (ModemControl.RTS != 0 ? 0x02 : 0));
			Request(TM.Modem, new byte[] { mcr });
		}

		/// <summary>
		/// Sends the data in blocks of TxBlockSize, each one after the device acknowledged the one
		/// before and had the time to put it on its line; returns the number of bytes sent.
		/// </summary>
		public virtual int SendData(byte[] Message)
		{
			if (!myIsConnected) return 0;
			int sent = 0;
			while (sent < Message.Length)
			{
				int len = TxBlockSize(Message.Length - sent);
				if (len <= 0) break;
				byte[] block = new byte[len];
				Array.Copy(Message, sent, block, 0, len);
				DateTime start = DateTime.Now;
				if (!Result(Request(TM.Data, block))) break;
				sent += len;
				myInfo.TxUDP += (ulong)len;
				if (sent < Message.Length)
				{
					int wait = TxTimeToWait(len) - (int)DateTime.Now.Subtract(start).TotalMilliseconds;
					if (wait > 0) System.Threading.Thread.Sleep(wait);
				}
			}
			return sent;
		}

		protected virtual void OnReceive(IAsyncResult ar)
		{
			AsyncStateObject state = (AsyncStateObject)ar.AsyncState;
			try
			{
				int n = state.workSocket.EndReceiveFrom(ar, ref state.SenderEndPoint);
				IPEndPoint from = (IPEndPoint)state.SenderEndPoint;
				if (n >= 4 && from.Port == PORT_CTRL && from.Address.Equals(myIPAddress))
				{
					byte[] buf = new byte[n];
					Array.Copy(state.buffer, buf, n);
					ProcessPacket(buf);
				}
				state.workSocket.BeginReceiveFrom(state.buffer, 0, state.buffer.Length, SocketFlags.None,
					ref state.SenderEndPoint, new AsyncCallback(OnReceive), state);
			}
			catch (ObjectDisposedException)
			{
			}
			catch (Exception e)
			{
				OnErrorEvent(this, e);
				// receive goes on, unless the socket is closed
				try
				{
					state.workSocket.BeginReceiveFrom(state.buffer, 0, state.buffer.Length, SocketFlags.None,
						ref state.SenderEndPoint, new AsyncCallback(OnReceive), state);
				}
				catch (ObjectDisposedException)
				{
				}
			}
		}

		private void ProcessPacket(byte[] buf)
		{
			myLastReceiveTime = DateTime.Now;
			ProcessStatus(buf[buf[0] == (byte)TM.RxData ? 1 : 2], buf[buf[0] == (byte)TM.RxData ? 2 : 3]);
			if (buf[0] == (byte)TM.RxData)
			{
				byte[] data = new byte[buf.Length - 3];
				Array.Copy(buf, 3, data, 0, data.Length);
				myInfo.RxUDP += (ulong)data.Length;
				if (myIsConnected && data.Length > 0) OnSerialDataEvent(this, data);
			}
			else
			{
				myResponse = buf;
				myResponseEvent.Set();
			}
		}

		private void ProcessStatus(byte msr, byte lsr)
		{
			if (NoModemSignals != 1 && (ModemStatus.MS & 0xF0) != (msr & 0xF0))
			{
				ModemStatus.MS = (byte)((ModemStatus.MS & 0x0F) | (msr & 0xF0));
				if (logOnInfo) log.InfoFormat("{0}: modem status changed to 0x{1:X2}", myIPAddress, ModemStatus.MS);
				OnModemStatusChangedEvent(this, ModemStatus.MS);
			}
			uint s = 0;
			if ((lsr & (byte)LSR.OE) != 0) s |= (uint)SerialLineStatusChangeEvent.EV_ERR;
			if ((lsr & (byte)LSR.PE) != 0) s |= (uint)SerialLineStatusChangeEvent.EV_RXPARITY;
			if ((lsr & (byte)LSR.FE) != 0) s |= (uint)SerialLineStatusChangeEvent.EV_RXFLAG;
			if (s != 0 || myTestLineStatus) OnLineStatusChangedEvent(this, myTestLineStatus ? lsr : s);
		}

		/// <summary>Sends a request and returns its answer, null when none came.</summary>
		private byte[] Request(TM cmd, byte[] data)
		{
			byte[] buf = new byte[1 + data.Length];
			buf[0] = (byte)cmd;
			Array.Copy(data, 0, buf, 1, data.Length);
			lock (mySendLock)
			{
				myResponse = null;
				myResponseEvent.Reset();
				mySocket.SendTo(buf, myCtrlEndPoint);
				DateTime end = DateTime.Now.AddMilliseconds(RESPONSE_TIMEOUT);
				while (myResponseEvent.WaitOne(Math.Max(0, (int)end.Subtract(DateTime.Now).TotalMilliseconds)))
				{
					byte[] resp = myResponse;
					if (resp != null && resp[0] == (byte)cmd + 1) return resp;
				}
			}
			if (logOnWarn) log.WarnFormat("{0}: no response on {1}", myIPAddress, cmd);
			return null;
		}

		private bool Result(byte[] resp)
		{
			if (resp == null) return false;
			if (resp[1] == (byte)mimeRiaErrors.ERR_None) return true;
			OnErrorEvent(this, new Exception(ErrorText(resp[1])));
			return false;
		}

		private static string ErrorText(byte result)
		{
			return result < (byte)mimeRiaErrors.ERR_MAX ? MimeRiaErrorMessages.GetMessage((mimeRiaErrors)result) : "Unknown error from device";
		}

		private bool SendOpen()
		{
			byte[] pwd = Encoding.ASCII.GetBytes((Password ?? "").ToUpper());
			byte[] data = new byte[2 + pwd.Length];
			data[0] = (byte)(HasExclusiveAccess ? 1 : 0);
			data[1] = (byte)pwd.Length;
			Array.Copy(pwd, 0, data, 2, pwd.Length);
			byte[] resp = Request(TM.Open, data);
			if (resp == null)
			{
				OnErrorEvent(this, new Exception(String.Format(MSG_ERR_CONNECT, "no response")));
				return false;
			}
			if (resp[1] == (byte)mimeRiaErrors.ERR_None) return true;
			OnErrorEvent(this, new Exception(String.Format(MSG_ERR_CONNECT, ErrorText(resp[1]))));
			return false;
		}

		private void KeepOpenTimer_Elapsed(velnotec.SafeTimer sender)
		{
			if (!myIsConnected) return;
			if (DateTime.Now.Subtract(myLastReceiveTime).TotalMilliseconds < KEEP_OPEN_TIMEOUT) return;
			bool alive = Result(Request(TM.Ping, new byte[0]))
				|| (SendOpen() && Setup(LineControl.Databits, LineControl.Parity, LineControl.Stopbits));
			if (alive)
			{
				myLastAliveTime = DateTime.Now;
				if (!myLost) return;
				myLost = false;
				SendModemControl();
				OnReconnectEvent(this);
			}
			else if (!myLost && DateTime.Now.Subtract(myLastAliveTime).TotalMilliseconds >= DEAD_MAN_TIMEOUT)
			{
				myLost = true;
				OnLostConnectionEvent(this, "dead since " + DEAD_MAN_TIMEOUT + " msec.");
			}
		}
		#endregion
	}

	#region helper types
	/// <summary>State of one asynchronous receive on a device socket.</summary>
	public class AsyncStateObject
	{
		public Socket workSocket;
		public byte[] buffer = new byte[Device.BUFFER_SIZE + 64];
		public EndPoint SenderEndPoint = new IPEndPoint(IPAddress.Any, 0);
	}

	/// <summary>Line status events reported to the driver.</summary>
	public enum SerialLineStatusChangeEvent : uint
	{
		EV_RXFLAG = 0x02,		// framing error
		EV_TXEMPTY = 0x04,
		EV_RXPARITY = 0x08,
		EV_OutOfSync = 0x10,
		EV_ERR = 0x80,			// overrun
	}

	/// <summary>UART errors the compatibility mode device reports in Eth232RxT.UARTError.</summary>
	public enum InternalUART232Error : byte
	{
		Frame = 1, Parity = 2, Overrun = 4,
	}

	/// <summary>Modem status bits the compatibility mode device reports (MSR layout).</summary>
	public enum ModemStatusBits : byte
	{
		ClearToSend = 0x10, DataSetReady = 0x20, Ring = 0x40, Carrier = 0x80,
	}
	#endregion
}
