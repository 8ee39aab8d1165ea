/*
 * Drives a serial-port-over-UDP device in compatibility mode: commands and serial payload go to
 * the device's control endpoint, and its replies come back through OnReceive. A caller thread
 * sends a command or data block through PrimitiveSend, which resets the matching Response entry,
 * sends the datagram and waits on that entry's event. The receive path sets that event in
 * ProcessPacket after the reply has updated the shared ring-buffer pointers, modem status and
 * out-of-sync flag. SyncObject paces SendData against acknowledgements reported by the device. A
 * separate thread sends the acknowledgements posted by the receive path. Open must run before any
 * send: it resets state, opens the session, starts both timers and then the acknowledgement
 * thread.
 */
using System;
using System.Collections.Generic;
using velnotec.mimeRia.mimeRia232.Service;

namespace velnotec.mimeRia.mimeRia232
{
	/// <summary>
	/// Device class for compatibility mode.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DeviceCompatibilityMode : Device
	{
		/// <summary>
		/// Switches on the SyncObject trace messages; nothing in this class assigns it, so they
		/// stay off unless the initializer is changed.
		/// </summary>
		private static bool logOnSyncTest = false;

		#region Logging
		/// <summary>
		/// Separate loggers for raw UDP payloads and for bytes passed on to the serial side; each
		/// on-flag is read once, when the class is first used.
		/// </summary>
		private static log4net.ILog logRxUDP = log4net.LogManager.GetLogger("RxDataUDP");
		private static bool logOnRxUDP = logRxUDP.IsDebugEnabled;

		private static log4net.ILog logRxCOM = log4net.LogManager.GetLogger("RxDataCOM");
		private static bool logOnRxCOM = logRxCOM.IsDebugEnabled;
		#endregion

		#region TEST-Konstanten ...
		/// <summary>
		/// Per-byte factor in SyncObject.CalcDelay: a block is given 10 * bytes * 1000 / baudrate
		/// milliseconds, plus 50, before the next send.
		/// </summary>
		private const int SEND_REPEAT = 10;
		#endregion

		#region Device data members ...
		/// <summary>
		/// Last sending time stamp.
		/// </summary>
		private DateTime myLastSendTime;

		/// <summary>
		/// Last receiving time stamp.
		/// </summary>
		private DateTime myLastReceiveTime;
		/// <summary>
		/// True after this side detected lost telegrams in ProcessPicState; it goes out in the
		/// OutOfSync byte of every data and ack header until a clean RxdData reply clears it.
		/// </summary>
		private volatile bool myOutOfSync;
		/// <summary>
		/// Set only while Reconnect calls SendOpen, so that SendOpen accepts an access-denied
		/// result and then re-sends the setup.
		/// </summary>
		private bool myReconnect;

		/// <summary>
		/// mySenderLock serializes PrimitiveSend calls so only one request waits for a response at
		/// a time; myReceiverLock serializes ProcessPacket across receive callbacks.
		/// </summary>
		private object mySenderLock;
		private object myReceiverLock;

		/// <summary>
		/// Holds the shared TX header and the pacing events between SendData and the receive path.
		/// </summary>
		private SyncObject mySync;

		/// <summary>
		/// One Response slot per reply command; ProcessPacket fills the slot that matches the first
		/// byte of a received packet, and PrimitiveSend waits on it. Commands with no slot are
		/// never handed to a waiter.
		/// </summary>
		private Dictionary<CompatibilityMode.Command, Response> myLastResponses;

		/// <summary>
		/// The dead-man timer reports a lost connection if the device is still disconnected when it
		/// elapses; each successful keep-open check restarts it.
		/// </summary>
		private velnotec.SafeTimer myDeadManTimer;
		private velnotec.SafeTimer myKeepOpenTimer;

		/// <summary>
		/// Sequence tracking for each direction: the TX ring follows how many of our bytes the
		/// device has confirmed, and the RX ring follows how many device bytes were already passed
		/// on.
		/// </summary>
		private RingBuffer txRingBuffer;
		private RingBuffer rxRingBuffer;
		#endregion

		#region testcounters ...
		/// <summary>
		/// Statistics kept only for the debug summary that Close writes through Log; the properties
		/// are plain read/write fields with no checks, so the uint counts wrap silently.
		/// </summary>
		private class Counter
		{
			private uint myTxBytesSent;
			private uint myTxBytesAcknowledged;
			private uint myTxPaketsSent;

			private uint mySendFailed;
			private uint myPicNoResponse;
			private uint myUartErrors;
			private uint myPicOutOfSync;
			private uint myMeOutOfSync;

			private uint myPicTxLost;
			private uint myPicRxLost;

			private uint myPicRxRepeated;
			private uint myPicTxRepeated;

			public Counter() 
			{
				Reset();
			}

			// Properties
			public uint BytesSent
			{
				get { return(myTxBytesSent); }
				set { myTxBytesSent = value; }
			}
			public uint BytesSentAck
			{
				get { return(myTxBytesAcknowledged); }
				set { myTxBytesAcknowledged = value; }
			}
			public uint PaketsSent
			{
				get { return(myTxPaketsSent); }
				set { myTxPaketsSent = value; }
			}

			public uint SendErrors
			{
				get { return(mySendFailed); }
				set { mySendFailed = value; }
			}
			public uint ResponseErrors
			{
				get { return(myPicNoResponse); }
				set { myPicNoResponse = value; }
			}
			public uint UartErrors
			{
				get { return(myUartErrors); }
				set { myUartErrors = value; }
			}
			public uint OutOfSync
			{
				get { return(myMeOutOfSync); }
				set { myMeOutOfSync = value; }
			}
			public uint PicOutOfSync
			{
				get { return(myPicOutOfSync); }
				set { myPicOutOfSync = value; }
			}
			public uint PicTxLost
			{
				get { return(myPicTxLost); }
				set { myPicTxLost = value; }
			}
			public uint PicRxLost
			{
				get { return(myPicRxLost); }
				set { myPicRxLost = value; }
			}
			public uint PicRxRepeated
			{
				get { return(myPicRxRepeated); }
				set { myPicRxRepeated = value; }
			}
			public uint PicTxRepeated
			{
				get { return(myPicTxRepeated); }
				set { myPicTxRepeated = value; }
			}
	
			// Methods
			public void Reset()
			{
				myTxBytesSent = 0;
				myTxBytesAcknowledged = 0;
				myTxPaketsSent = 0;

				mySendFailed = 0;
				myPicNoResponse = 0;
				myUartErrors = 0;
				myPicOutOfSync = 0;
				myMeOutOfSync = 0;

				myPicTxLost = 0;
				myPicRxLost = 0;

				myPicRxRepeated = 0;
				myPicTxRepeated = 0;
			}
			/// <summary>
			/// Writes four summary lines tagged with the given address, only when debug logging is
			/// on.
			/// </summary>
			public void Log(string address)
			{
				if (logOnDbg)
				{
					string addr = address + ": Statistics";

					log.DebugFormat("{0}: {1} data bytes sent, {2} acknowledged [data sent in {3} pakets]",
						addr, myTxBytesSent, myTxBytesAcknowledged, myTxPaketsSent);
					log.DebugFormat("{0}: {1} >1 TX telegram lost, {2} >1 RX telegram lost [{3} TX repeated, {4} RX repeated/ovl]",
						addr, myPicTxLost, myPicRxLost, myPicTxRepeated, myPicRxRepeated);
					log.DebugFormat("{0}: {1} Uart errors, {2} Pic OutOfSync ({3} OutOfSync)",
						addr, myUartErrors, myPicOutOfSync, myMeOutOfSync);
					log.DebugFormat("{0}: {1} send errors, {2} Pic did not respond", 
						addr, mySendFailed, myPicNoResponse);
				}
			}
		}
		private Counter testCounter;
		#endregion

		#region class Response
		/// <summary>
		/// Hand-off slot between a waiting sender and the receive thread: PrimitiveSend clears
		/// LastResponse and resets Event before sending, and ProcessPacket stores the packet and
		/// then sets Event.
		/// </summary>
		private class Response
		{
			/// <summary>
			/// Response event.
			/// </summary>
			public volatile System.Threading.AutoResetEvent Event;

			/// <summary>
			/// Last received response.
			/// </summary>
			public volatile byte[] LastResponse;

			// Methods
			public Response()
			{
				Event = new System.Threading.AutoResetEvent(false);
				LastResponse = null;
			}
		}
		#endregion

		#region class TXPacketObject
		/// <summary>
		/// Keeps the single TX header used for data packets, acks and as the template for other
		/// commands. Reads and updates take myLock, because the receive thread, the ack thread and
		/// senders all touch it.
		/// </summary>
		private class TXPacketObject
		{
			private object myLock;

			private CompatibilityMode.Eth232TxT myTxd;

			private int myTxdLength;

			/// <summary>
			/// Transmit buffer count written into every header on Reset; Init passes TxBufMax.
			/// </summary>
			private ushort myTBC;


			// Properties
			public CompatibilityMode.CommonHeaderT Hdr
			{
				get 
				{
					CompatibilityMode.CommonHeaderT ret;
					lock (myLock)
					{
						ret = myTxd.Hdr;
					}
					return(ret);
				}
			}
			/// <summary>
			/// Returns the whole message struct copied under the lock, so a caller can change its
			/// copy without touching the shared packet.
			/// </summary>
			public CompatibilityMode.Eth232TxT Msg
			{
				get 
				{
					CompatibilityMode.Eth232TxT ret;
					lock (myLock)
					{
						ret = myTxd;
					}
					return(ret);
				}
			}
			/// <summary>
			/// Marshalled size of the message struct; SendData places the payload right after this
			/// many header bytes.
			/// </summary>
			public int MsgLength
			{
				get { return(myTxdLength); }
			}


			// Constructor
			public TXPacketObject(ushort tbc)
			{
				myTBC = tbc;
				// Measured once here, because the layout is fixed; the cast boxes the struct for
				// Marshal.SizeOf.
				myTxdLength = System.Runtime.InteropServices.Marshal.SizeOf((object)myTxd);
				myLock = new object();
				Reset();
			}

			// Methods
			public void Reset()
			{
				myTxd.Hdr.Command = CompatibilityMode.Command.ipEth232TxdData;
				myTxd.Hdr.QPointer = 0;
				myTxd.Hdr.QDataCount = 0;
				myTxd.Hdr.OutOfSync = 0;
				myTxd.Hdr.ModemStatus = 0;
				myTxd.Hdr.TransmitBufferCount = myTBC;
				myTxd.Pointer = 0;
				myTxd.Fill1 = 0;
				myTxd.Fill2 = 0;
			}
			/// <summary>
			/// Stores the modem status byte; it is called both with the device's status and with
			/// the host's merged RTS/DTR bits.
			/// </summary>
			public void Update(byte ms)
			{
				lock (myLock)
				{
					myTxd.Hdr.ModemStatus = ms;
				}
			}
			/// <summary>
			/// Loads both sequence pointers and counts, plus the out-of-sync flag, in one locked
			/// step, so the ack thread never sends a half-updated header.
			/// </summary>
			public void Update(bool outofsync, ushort QPointer, ushort QDataCount, ushort Pointer, ushort DataCount)
			{
				lock (myLock)
				{
					myTxd.Hdr.OutOfSync = (byte)(outofsync ? 1 : 0);
					myTxd.Hdr.QPointer = QPointer;
					myTxd.Hdr.QDataCount = QDataCount;
					myTxd.Pointer = Pointer;
					myTxd.DataCount = DataCount;
				}
			}
		}
		#endregion

		#region class SyncObject
		/// <summary>
		/// Paces SendData: myEvent opens when the device's RxdData reply has been handled, and
		/// mySendNextEvent opens when the device reports an empty transmit buffer. myBytesSent
		/// counts the bytes of the last block not yet confirmed.
		/// </summary>
		private class SyncObject
		{
			#region TEST-Konstante ...
			/// <summary>
			/// Upper bound in milliseconds for the second wait in Wait.
			/// </summary>
			private const int SENDER_WAIT_ON_ACK = 100;
			#endregion
			#region data ...
			private System.Net.IPAddress myAddress;

			private TXPacketObject myTxPacket;

			/// <summary>
			/// myDelay is the total pause for the current block; myWaitTime is what was still left
			/// of it when Wait began.
			/// </summary>
			private int myDelay;
			private int myWaitTime;

			/// <summary>
			/// Bytes of the last data block that the device has not yet confirmed; SendData reads
			/// it after each send to get the accepted length.
			/// </summary>
			private volatile int myBytesSent;

			private object myLock;

			/// <summary>
			/// Ack gate: starts signaled, is reset while a data reply is being handled, and is set
			/// again by SenderResume.
			/// </summary>
			private volatile System.Threading.AutoResetEvent myEvent;
			/// <summary>
			/// Device-ready gate: reset after an accepted ack and set by SenderNext once the device
			/// reports a transmit buffer count of 0.
			/// </summary>
			private volatile System.Threading.AutoResetEvent mySendNextEvent;
			#endregion


			// Properties
			public TXPacketObject TxPacket
			{
				get { return (myTxPacket); }
			}
			public int TxDelay
			{ 
				get { return (myDelay); }
			}
			public int TxWaitTime
			{
				get { return (myWaitTime); }
			}


			// Constructor
			public SyncObject(System.Net.IPAddress address, ushort tbc)
			{
				myAddress = address;

				myTxPacket = new TXPacketObject(tbc);

				myEvent = new System.Threading.AutoResetEvent(true);
				mySendNextEvent = new System.Threading.AutoResetEvent(true);

				myLock = new object();

				Reset();
			}


			// Methods
			public void Reset()
			{
				// Opens the ack gate but closes the ready gate, so the first block after a reset
				// waits its computed delay unless the device signals readiness first.
				myEvent.Set();
				mySendNextEvent.Reset();

				myTxPacket.Reset();

				myDelay = 0;
				myWaitTime = 0;
				
				myBytesSent = 0;
			}
			/// <summary>
			/// Counts of zero or less are ignored, so control commands sent with datalen 0 leave
			/// the pending data count unchanged.
			/// </summary>
			public void BytesSent(int count)
			{
				lock (myLock)
				{
					if (count > 0)
					{
						myBytesSent = count;
					}
				}
			}
			public int Sent
			{
				get
				{
					int ret;
					lock (myLock)
					{
						ret = myBytesSent;
					}
					return(ret);
				}
				set
				{
					lock (myLock)
					{
						myBytesSent = value;
					}
				}
			}
			public void SenderResume()
			{
				if (logOnSyncTest)
				{
					log.DebugFormat("{0}: *** SYNC TEST *** resume sender (ACK) ...", myAddress);
				}

				myEvent.Set();
			}
			public void SenderNext()
			{
				if (logOnSyncTest)
				{
					log.DebugFormat("{0}: *** SYNC TEST *** resume sender (PIC) ...", myAddress);
				}

				mySendNextEvent.Set();
			}
			public void SenderShouldWaitForAck()
			{
				myEvent.Reset();
			}
			public void SenderShouldWaitForNext()
			{
				if (logOnSyncTest)
				{
					log.DebugFormat("{0}: *** SYNC TEST *** suspend sender (PIC) ...", myAddress);
				}

				mySendNextEvent.Reset();
			}

			/// <summary>
			/// Both waits use timeouts and their results are ignored, so the sender always
			/// continues; the worst case is myWaitTime plus 100 ms.
			/// </summary>
			public void Wait(DateTime lastSendTime, int toSend, uint baudrate)
			{
				CalcDelay(lastSendTime, toSend, baudrate);

				if (logOnSyncTest)
				{
					log.DebugFormat("{0}: *** SYNC TEST *** sender waits on PIC [{1} msec.] ... ", myAddress, myWaitTime);
				}

				// Ends early if SenderNext fires; with myWaitTime 0 it only takes the signal if it
				// is already set.
				mySendNextEvent.WaitOne(myWaitTime);

				if (logOnSyncTest)
				{
					log.DebugFormat("{0}: *** SYNC TEST *** sender waits on RX ACK [max. {1} msec.] ...", myAddress, SENDER_WAIT_ON_ACK);
				}

				myEvent.WaitOne(SENDER_WAIT_ON_ACK);

				if (logOnSyncTest)
				{
					log.DebugFormat("{0}: *** SYNC TEST *** sender proceeds ...", myAddress);
				}
			}

			/// <summary>
			/// Example: 100 bytes at 9600 baud gives 50 + 1,000,000 / 9600 = 50 + 104 = 154 ms; if
			/// the last send was 40 ms ago, myWaitTime becomes 114.
			/// </summary>
			private void CalcDelay(DateTime lastSend, int toSend, uint baudrate)
			{
				// The product is built in int and the division is integer division, so the result
				// is rounded down.
				myDelay = (int)(50 + SEND_REPEAT * toSend * 1000 / baudrate);

				myWaitTime = 0;

				DateTime now = DateTime.Now;
				TimeSpan diff = now.Subtract(lastSend);

				// When more time than myDelay has already passed, myWaitTime stays 0.
				if (myDelay > diff.TotalMilliseconds)
				{
					myWaitTime = myDelay - (int)diff.TotalMilliseconds;
				}
			}
		}
		#endregion

		#region AckThread
		/// <summary>
		/// Binds a WaitCallback and its argument into a parameterless method, so it can serve as a
		/// Thread start routine.
		/// </summary>
		private class WorkerThreadState
		{
			private System.Threading.WaitCallback _callback;
			private Object _data;
			public WorkerThreadState(System.Threading.WaitCallback callback, Object data)
			{
				if (callback == null) throw new ArgumentNullException("callback");
				_callback = callback; _data = data;
			}

			public void Execute()
			{
				_callback.Invoke(_data);
			}
		}

		/// <summary>
		/// Everything the static ack thread uses, so the thread reads no instance members; the
		/// socket and endpoint are captured when Init runs.
		/// </summary>
		private class AckThreadStateObject
		{
			// Attribute
			public System.Net.Sockets.Socket socket;
			public System.Net.IPEndPoint endpoint;

			public volatile System.Threading.AutoResetEvent nextEvent;
			public volatile System.Threading.AutoResetEvent doneEvent;

			public TXPacketObject ack;

			/// <summary>
			/// Own send statistics of the ack thread, seeded from the test counter in
			/// AckSendThreadReset and only logged.
			/// </summary>
			public uint sendCount;
			public uint sendFailedCount;
			public DateTime lastSendTime;
		}

		private volatile AckThreadStateObject myAckThreadState;
		private System.Threading.Thread myAckThread;
		#endregion

		#region Constructor
		/// <summary>
		/// All setup happens in the Init override, not here.
		/// </summary>
		public DeviceCompatibilityMode(DeviceListDevice config, ref StatusInformation info)
		: base (config, ref info)
		{ }
		#endregion

		#region base class overrides ...
		/// <summary>
		/// Builds the buffers, locks, sync object, response slots and timers; the ack thread state
		/// is created here, but the thread itself only starts in Open.
		/// </summary>
		protected override void Init()
		{
			testCounter = new Counter();

			// create ringbuffers
			txRingBuffer = new RingBuffer(BUFFER_SIZE, "TX");
			rxRingBuffer = new RingBuffer(BUFFER_SIZE, "RX");


			mySenderLock = new object();
			myReceiverLock = new object();

			// The device's transmit buffer size becomes the TBC sent in every header.
			mySync = new SyncObject(myCtrlEndPoint.Address, (ushort)TxBufMax);

			// Only these reply commands can wake a sender; an ipEth232Error packet has no slot, so
			// a request answered with an error waits until its timeout.
			myLastResponses = new Dictionary<CompatibilityMode.Command, Response> 
			{
				{CompatibilityMode.Command.ipEth232OpenResponse, new Response()},
				{CompatibilityMode.Command.ipEth232CloseResponse, new Response()},
				{CompatibilityMode.Command.ipEth232SetupResponse, new Response()},
				{CompatibilityMode.Command.ipEth232PingResponse, new Response()},
				{CompatibilityMode.Command.ipEth232RxdData, new Response()},
			};
			// Must follow the mySync creation, because AckSendThreadReset later reads
			// mySync.TxPacket.
			AckSendThreadInit();

			// The keep-open timer is created with its third argument true and the dead-man timer
			// without it; both are started only in Open.
			myKeepOpenTimer = new velnotec.SafeTimer("KeepOpen", KEEP_OPEN_TIMEOUT, true);
			myKeepOpenTimer.OnElapsed += KeepOpenTimer_Elapsed;

			myDeadManTimer = new velnotec.SafeTimer("DeadMan", DEAD_MAN_TIMEOUT);
			myDeadManTimer.OnElapsed += DeadManTimer_Elapsed;
		}
		/// <summary>
		/// Returns every piece of session state to its starting values before a new open: counters,
		/// both rings, sync gates and header, flags, and all pending responses.
		/// </summary>
		private void Reset()
		{
			// reset members 
			testCounter.Reset();

			txRingBuffer.Reset();
			rxRingBuffer.Reset();

			mySync.Reset();

			myReconnect = false;
			myOutOfSync = false;

			foreach (KeyValuePair<CompatibilityMode.Command, Response> entry in myLastResponses)
			{
				entry.Value.Event.Reset();
				entry.Value.LastResponse = null;
			}

			// Runs last so the ack thread state picks up the freshly reset counters and header.
			AckSendThreadReset();
		}
		/// <summary>
		/// Connect to the device.
		/// </summary>
		/// <returns></returns>
		public override bool Open()
		{
			// The start time taken before Reset and SendOpen lets IsOpenTimeout count the whole
			// opening sequence.
			DateTime openTm = DateTime.Now;

			try
			{
				// Clears the state of an earlier session so the new one starts with both ring
				// pointers at zero.
				Reset();

				InitDriverModemStatus();

				myIsConnected = SendOpen();
				if (!myIsConnected)
				{
					return false;
				}
				// Throws if opening took more than 8 seconds; the catch below then reports a
				// connect failure.
				IsOpenTimeout(openTm);

				myKeepOpenTimer.Start();

				myDeadManTimer.Start();

				ManageConnectionState();

				// The ack thread starts only once the session is open; until then
				// AckSendThreadPost would block on doneEvent.
				AckSendThreadStart();

				return (true);
			}
			catch (Exception e)
			{
				// A NullReferenceException adds no text to the message, for example when
				// PrimitiveSend returned no reply and the conversion failed.
				OnErrorEvent(this, new Exception(String.Format("Connect failed.\n{0}\n\nPlease ensure, that the device is powered on and connected to LAN.\nCheck your network settings if this problem still exists.\n", (e is NullReferenceException ? "" : e.Message))));
				myIsConnected = false;
				return (false);
			}
		}
		/// <summary>
		/// disconnect from device
		/// </summary>
		public override void Close()
		{
			// Returns only when there is neither a session nor a live ack thread, so a half-opened
			// device still has its thread stopped.
			if (!myIsConnected && (myAckThread == null || !myAckThread.IsAlive))
			{
				return;		// never opened or already closed
			}

			myDeadManTimer.Stop();

			myKeepOpenTimer.Stop();

			try
			{
				// The close command and the statistics log need a session; any failure while
				// sending is ignored so the teardown below always runs.
				if (myIsConnected)
				{
					SendClose(); 
	
					testCounter.Log(myCtrlEndPoint.Address.ToString());
				}
			}
			catch (System.Exception)
			{ }

			// Runs in both cases, whether or not the close command was sent.
			AckSendThreadStop();

			myIsConnected = false;

			ManageConnectionState();
		}
		/// <summary>
		/// Setup device.
		/// </summary>
		/// <param name="Databits"></param>
		/// <param name="Parity"></param>
		/// <param name="Stopbits"></param>
		/// <returns></returns>
		public override bool Setup(byte Databits, byte Parity, byte Stopbits)
		{
			// The line settings are stored only while connected; otherwise nothing changes and
			// false is returned.
			if (!myIsConnected)
			{
				return (false);
			}

			LineControl.Databits = Databits;
			LineControl.Parity = Parity;
			LineControl.Stopbits = Stopbits;

			try
			{
				// Any exception from the exchange is turned into false.
				return SendSetup();
			}
			catch (Exception)
			{
				return(false);
			}
		}
		/// <summary>
		/// Sets up handflow parameters.
		/// </summary>
		/// <param name="HandShake"></param>
		/// <param name="FlowReplace"></param>
		/// <param name="XonLimit"></param>
		/// <param name="XoffLimit"></param>
		public override void SetupHandflow(uint HandShake, uint FlowReplace, int XonLimit, int XoffLimit)
		{
			if (!myIsConnected)
			{
				return;
			}
			if (logOnInfo)
			{
				log.InfoFormat("{0} -> SetupHandflow: HandShake=0x{1:X} FlowReplace=0x{2:X} XonLimit=0x{3:X} XoffLimit=0x{4:X} [old: 0x{5:X} 0x{6:X} 0x{7:X} 0x{8:X}]",
					myCtrlEndPoint.Address, HandShake, FlowReplace, XonLimit, XoffLimit,
					this.HandShake, this.FlowReplace, this.XonLimit, this.XoffLimit);
			}
			// The new values are stored first because SendSetup reads them from the base
			// properties.
			this.HandShake = HandShake;
			this.FlowReplace = FlowReplace;
			this.XonLimit = XonLimit;
			this.XoffLimit = XoffLimit;

			SendSetup();
		}
		/// <summary>
		/// Send modem control information.
		/// </summary>
		public override void SendModemControl()
		{
			if (!myIsConnected)
			{
				return;
			}

			// Host-side outputs live in the low nibble: DTR sets 0x04 and RTS sets 0x08; the
			// device's inputs stay in the high nibble.
			byte ms = 0;


			if (ModemControl.DTR == 1)
				ms |= 4;
			if (ModemControl.RTS == 1)
				ms |= 8;

			// Example: DTR=1 and RTS=1 give ms=0x0C; with MS=0xB3 the result is 0xBC.
			ModemStatus.MS = (byte)((ModemStatus.MS & 0xF0) | (ms & 0x0F));

			if (logOnInfo)
			{
				log.InfoFormat("{0} -> SendModemControl: RTS={1} DTR={2} -> MS=0x{3:X}",
					myCtrlEndPoint.Address, ModemControl.RTS, ModemControl.DTR, ModemStatus.MS);
			}

			// Puts the new outputs into the shared header while keeping the device's high nibble.
			mySync.TxPacket.Update((byte)((mySync.TxPacket.Hdr.ModemStatus & 0xF0) | (ms & 0x0F)));

			// With timeout 0, PrimitiveSend does not wait for a reply, so the header goes out at
			// once as a zero-count ack.
			SendAck(0, 0, 0);
		}

		#region from base class version 15.1 ...
		/// <summary>
		/// Splits the message into blocks sized by TxDefaultBlockSize and sends each block in one
		/// datagram behind the current header. A block is sent again until the device confirms all
		/// of it or 5 seconds have passed. The return value is the number of bytes confirmed.
		/// </summary>
		public override int SendData(byte[] Message)
		{
			#region check ..
			if (!myIsConnected)
			{
				return(0);
			}
			#endregion

			DateTime start = System.DateTime.Now;
			DateTime current = start;
			TimeSpan elapsed = current.Subtract(start);
			// The 5-second budget covers the whole message, not each block.
			TimeSpan timeout = new TimeSpan(0, 0, 5);		// 5 sec.

			int i = 0;
			int ret = 0;		// sent bytes
			while (ret < Message.Length && elapsed < timeout)
			{
				// A size of 0 or less ends the send early, and the shorter count is returned.
				int blockSize = TxDefaultBlockSize(Message.Length - ret);

				if (blockSize <= 0)
				{
					// exit
					break;
				}

				// The payload goes at offset hdrLen so that only the header needs to be rewritten
				// before each attempt.
				int hdrLen = mySync.TxPacket.MsgLength;
				byte[] buf = new byte[hdrLen + blockSize];

				System.Buffer.BlockCopy(Message, ret, buf, hdrLen, blockSize);		// copy data to send

				int tries = 0;
				int len = 0;

				// len is how much of this block the device has confirmed; a failed or partial try
				// repeats the whole datagram.
				while (len < blockSize && elapsed < timeout)
				{
					// Paces this try using the block size and the time since the last send on any
					// path.
					mySync.Wait(myLastSendTime, blockSize, Baudrate);

					if (tries > 0)
					{
						testCounter.PicTxRepeated++;
					}

					if (logOnInfo)
					{
						log.InfoFormat("{0}:{1} -> data[{2}] ... (blocksize={3} bytesToSend={4} bytesSent={5} sent={6} ({7}.try){8}{9}",
							myCtrlEndPoint.Address, myCtrlEndPoint.Port, Message.Length, TxDefaultBlockSize(Message.Length), blockSize, ret, len, tries + 1,
							tries > 0 ? " *TX repeated*" : "",
							i > 0 ? " [split paket - i=" + i.ToString() + "]" : "");
					}

					// Sends the current RX acknowledgement (last pointer and count), the TX ring
					// position, and blockSize as DataCount.
					mySync.TxPacket.Update(myOutOfSync, rxRingBuffer.LastPointer, rxRingBuffer.LastWritten, txRingBuffer.Pointer, (ushort)blockSize);
					
					// Header bytes are refreshed on every try because the receive thread may have
					// changed pointers or modem status in between.
					System.Buffer.BlockCopy(Convert.ToArray(mySync.TxPacket.Msg), 0, buf, 0, hdrLen);		// copy header to buffer

					try
					{
						if (logOnDbg)
						{
							log.DebugFormat("{0} -> ipEth232TxdData DATA P:{1:X4} DC:{2} - QP:{3:X4} QDC:{4} OutOfSync:{5} MS:{6:X2} TBC:{7} next send in max. {8}/{9} msec. - {10} {11}",
								myCtrlEndPoint.Address,
								mySync.TxPacket.Msg.Pointer, mySync.TxPacket.Msg.DataCount,
								mySync.TxPacket.Msg.Hdr.QPointer, mySync.TxPacket.Msg.Hdr.QDataCount, mySync.TxPacket.Msg.Hdr.OutOfSync, mySync.TxPacket.Msg.Hdr.ModemStatus,
								mySync.TxPacket.Msg.Hdr.TransmitBufferCount,
								mySync.TxWaitTime, mySync.TxDelay,
								rxRingBuffer.ToString(), txRingBuffer.ToString());
						}

						#region TEST COUNTER
						testCounter.BytesSent += (uint)blockSize;
						testCounter.PaketsSent += 1;
						#endregion
						// datalen=blockSize makes PrimitiveSend record the block as pending before
						// waiting for the RxdData reply; the decoded reply is not used here.
						CompatibilityMode.Eth232RxT Resp = (CompatibilityMode.Eth232RxT)Convert.ToObject(PrimitiveSend(buf, RESPONSE_TIMEOUT, myLastResponses[CompatibilityMode.Command.ipEth232RxdData], blockSize), typeof(CompatibilityMode.Eth232RxT));
					
						// Sent is lowered by ProcessPicState as the device confirms bytes.
						// Example: blockSize 100 with 60 confirmed leaves Sent at 40, so len is
						// 60.
						len = blockSize - mySync.Sent;
					}
					catch (Exception e)
					{
						// A failed send or missing reply counts as nothing accepted for this try.
						len = 0;
						if (logOnErr)
						{
							log.ErrorFormat("{0} -> ipEth232TxdData ERROR: {1}", myCtrlEndPoint.Address, e.Message);
						}
					}

					// The confirmed bytes from each try are added to the total and to the shared
					// UDP counter.
					ret += len;
					myInfo.TxUDP += (ulong)len;

					current = System.DateTime.Now;
					elapsed = current.Subtract(start);

					tries++;

				} // end while (len < blockSize)

				i++;

			} // end while (ret < Message.Length)

			return (ret);
		}
		#endregion

		#endregion

		#region private methods ...
		/// <summary>
		/// Reconnect
		/// </summary>
		/// <returns>succeeded</returns>
		private bool Reconnect()
		{
			// Nothing to do while connected, or while traffic in both directions is recent enough
			// for shouldPing to return false.
			if (myIsConnected)
			{
				return (true);
			}

			if (!shouldPing())
			{
				return (true);
			}

			// The flag changes how SendOpen treats an access-denied reply and makes it re-send the
			// setup.
			myReconnect = true;
			myIsConnected = SendOpen();
			myReconnect = false;

			return myIsConnected;
		}
		/// <summary>
		/// Open timeout
		/// </summary>
		/// <param name="tm"></param>
		private void IsOpenTimeout(DateTime tm)
		{
			// Only checks after the fact: once more than 8 seconds have passed it sends the close
			// command, if a session exists, and then throws.
			DateTime now = DateTime.Now;
			TimeSpan diff = now.Subtract(tm);
			TimeSpan timeout = new TimeSpan(0, 0, 8);

			if (diff > timeout)
			{
				if (myIsConnected)
				{
					SendClose();
				}
				throw new System.Exception("Open timeout (8 sec.)");
			}
		}

		#region timer...
		/// <summary>
		/// On each keep-open tick: pings if connected, then tries to reopen if the ping failed or
		/// the device was not connected. The OnReconnectEvent is raised only when a reopen was
		/// needed and worked.
		/// </summary>
		private void KeepOpenTimer_Elapsed(object sender)
		{
			try
			{
				if (myIsConnected)
				{
					myIsConnected = SendPing();
				}
				// Taken before Reconnect runs, so it records whether this tick had to reopen the
				// session.
				bool reconnect = !myIsConnected;

				myIsConnected = Reconnect();

				if (myIsConnected)
				{
					if (reconnect)
						OnReconnectEvent(this);
					// Every successful tick pushes the dead-man deadline back, so the
					// lost-connection event can only fire after the keep-open ticks stop
					// succeeding.
					myDeadManTimer.Restart();
				}
			}
			catch (Exception e)
			{
				myIsConnected = false;
				if (logOnErr)
					log.ErrorFormat("{0}: cannot keep the device open, reason: {1} [KEEP_OPEN_TIMEOUT={2}]",
						myCtrlEndPoint.Address, e == null ? "?" : e.Message, KEEP_OPEN_TIMEOUT);
			}
		}
		/// <summary>
		/// Only reports; it changes no state and does not try to reopen.
		/// </summary>
		private void DeadManTimer_Elapsed(object sender)
		{
			if (!myIsConnected)
			{
				OnLostConnectionEvent(this, "dead since " +  DEAD_MAN_TIMEOUT + " msec.");
			}
		}
		#endregion

		/// <summary>
		/// Shell we ping the device now ?
		/// </summary>
		/// <returns>yes/no</returns>
		private bool shouldPing()
		{
			string fmt = "hh:mm:ss.fff tt";
			DateTime now = DateTime.Now;
			TimeSpan rx = now.Subtract(myLastReceiveTime);
			TimeSpan tx = now.Subtract(myLastSendTime);

			if (logOnDbg)
				log.DebugFormat("{0} -> do we have to ping the device ? RX:{1} TX:{2} - now={3} lastRX={4} lastTX={5}",
						myIPAddress, (rx.TotalMilliseconds > KEEP_OPEN_TIMEOUT ? "yes" : "no"), (tx.TotalMilliseconds > KEEP_OPEN_TIMEOUT ? "yes" : "no"),
						now.ToString(fmt), myLastReceiveTime.ToString(fmt), myLastSendTime.ToString(fmt));

			// Either direction being silent longer than KEEP_OPEN_TIMEOUT is enough to call for a
			// ping.
			if (rx.TotalMilliseconds > KEEP_OPEN_TIMEOUT ||
				tx.TotalMilliseconds > KEEP_OPEN_TIMEOUT)
			{
				return(true);
			}

			return(false);
		}
		#endregion
		
		#region private methods - commands ...
		/// <summary>
		/// Builds the open request from the shared header plus the password and reads the result
		/// byte of the reply. It raises an error event on failure and returns the connection state;
		/// during a reconnect it also re-sends the line setup.
		/// </summary>
		private bool SendOpen()
		{
			CompatibilityMode.Eth232OpenT Open = new CompatibilityMode.Eth232OpenT();

			// Starts from a copy of the shared header, so the current pointers and TBC go out with
			// the open request.
			Open.Hdr = mySync.TxPacket.Hdr;
			Open.Hdr.Command = CompatibilityMode.Command.ipEth232OpenRequest;

			Open.Password = Password;
			Open.PasswordLen = (byte)(Open.Password.Length);

			LogHeader(Open.Hdr, true);

			CompatibilityMode.Eth232OpenT Resp = (CompatibilityMode.Eth232OpenT)Convert.ToObject(
										PrimitiveSend(Convert.ToArray(Open), RESPONSE_TIMEOUT, myLastResponses[CompatibilityMode.Command.ipEth232OpenResponse]), 
										typeof(CompatibilityMode.Eth232OpenT));

			// If no reply arrived, the conversion of the null buffer throws, and the exception
			// reaches the caller.
			myIsConnected = (Resp.Result == (byte)mimeRiaErrors.ERR_None);

			// During a reconnect, an access-denied result also counts as connected.
			if (myReconnect && Resp.Result == (byte)mimeRiaErrors.ERR_ACCESS_DENIED)
			{
				myIsConnected = true;
			}

			if (!myIsConnected)
			{
				OnErrorEvent(this, new Exception(String.Format(MSG_ERR_CONNECT,
					Resp.Result < (byte)mimeRiaErrors.ERR_MAX ? MimeRiaErrorMessages.GetMessage((mimeRiaErrors)Resp.Result) : "Unknown error from device")));
			}

			// A reconnected session gets the line settings again; that call's result becomes the
			// return value.
			if (myIsConnected && myReconnect)
			{
				return SendSetup();
			}

			return (myIsConnected);
		}
		/// <summary>
		/// Sends the close command and waits up to RESPONSE_TIMEOUT; the reply is converted, which
		/// throws when none arrived, and otherwise it is not used.
		/// </summary>
		private void SendClose()
		{
			CompatibilityMode.CommonHeaderT Hdr = mySync.TxPacket.Hdr;
			Hdr.Command = CompatibilityMode.Command.ipEth232CloseRequest;

			LogHeader(Hdr, true);

			CompatibilityMode.CommonHeaderT Resp = (CompatibilityMode.CommonHeaderT)Convert.ToObject(
											PrimitiveSend(Convert.ToArray(Hdr), RESPONSE_TIMEOUT, myLastResponses[CompatibilityMode.Command.ipEth232CloseResponse]),
											typeof(CompatibilityMode.CommonHeaderT));
		}
		private bool SendPing()
		{
			// Returns true without sending while traffic is recent in both directions; a ping is
			// sent only when shouldPing says so.
			if (!shouldPing())
			{
				return (true);
			}

			try
			{
				CompatibilityMode.CommonHeaderT Hdr = mySync.TxPacket.Hdr;
				Hdr.Command = CompatibilityMode.Command.ipEth232PingRequest;

				LogHeader(Hdr, true);

				CompatibilityMode.CommonHeaderT Resp = (CompatibilityMode.CommonHeaderT)Convert.ToObject(
												PrimitiveSend(Convert.ToArray(Hdr), RESPONSE_TIMEOUT, myLastResponses[CompatibilityMode.Command.ipEth232PingResponse]),
												typeof(CompatibilityMode.CommonHeaderT));
				// Any exception, including the failed conversion of a missing reply, makes the
				// ping return false and so starts a reconnect.
				return (true);
			}
			catch (System.Exception)
			{
				return (false);
			}
		}
		/// <summary>
		/// Packs the line parameters, the flow-control flags and the TC57 settings from the base
		/// properties into a setup request. It returns true once a reply has been converted; a
		/// missing reply throws instead.
		/// </summary>
		private bool SendSetup()
		{
			CompatibilityMode.Eth232SetupT Setup = new CompatibilityMode.Eth232SetupT();
			CompatibilityMode.Flags Flags;

			Setup.Hdr = mySync.TxPacket.Hdr;
			Setup.Hdr.Command = CompatibilityMode.Command.ipEth232SetupRequest;
			Setup.ParameterError = 0;		// error

			Setup.Parity = LineControl.ParityToCM;
			Setup.DataBits = LineControl.DatabitsToCM;
			Setup.BaudRate = BaudrateAsShort;
			Setup.RxdTimeout = RxdTimeout;
			Setup.CharTimeout = (byte)CharTimeout;
			Setup.StopBits = LineControl.StopbitsToCM;

			Flags.RS485HalfDuplex = (byte)HalfDuplex;
			Flags.NoModemSignals = (byte)NoModemSignals;
			Flags.UseTC57 = (byte)TC57.Use;
			Flags.FlowCTS = (byte)FlowCTS;
			Flags.FlowDSR = (byte)FlowDSR;
			Flags.FlowRTS = (byte)FlowRTS;
			Flags.FlowDTR = (byte)FlowDTR;
			Flags.FlowXON = (byte)FlowXON;

			Setup.Flags = Flags.Value;

			Setup.TC57.type = TC57.Format;
			Setup.TC57.tf_len = (byte)TC57.Len;
			Setup.TC57.tv_header = (byte)TC57.Header;

			Convert.ToArray(Setup);

			LogHeader(Setup.Hdr, true);

			if (logOnInfo)
			{
				log.InfoFormat("{0} -> SendSetup: {1}, {2}{3}{4} Flags=0x{5:X} - RS485HalfDuplex:{6} NoModemSignals:{7} UseTC57:{8} FlowCTS:{9} FlowDSR:{10} FlowRTS:{11} FlowDTR:{12} FlowXON:{13}",
					myCtrlEndPoint.Address,
					Setup.BaudRate, Setup.DataBits, Setup.Parity, Setup.StopBits, Setup.Flags,
					Flags.RS485HalfDuplex == 0x01 ? "on" : "off", Flags.NoModemSignals == 0x01 ? "on" : "off", Flags.UseTC57 == 0x01 ? "on" : "off",
					Flags.FlowCTS == 0x01 ? "on" : "off", Flags.FlowDSR == 0x01 ? "on" : "off", Flags.FlowRTS == 0x01 ? "on" : "off",
					Flags.FlowDTR == 0x01 ? "on" : "off", Flags.FlowXON == 0x01 ? "on" : "off");
			}

			// The reply is converted and then not used; a missing reply makes Convert.ToObject
			// throw, which Setup turns into false.
			CompatibilityMode.CommonHeaderT Resp = (CompatibilityMode.CommonHeaderT) Convert.ToObject(
										PrimitiveSend(Convert.ToArray(Setup), RESPONSE_TIMEOUT, myLastResponses[CompatibilityMode.Command.ipEth232SetupResponse]),
										typeof(CompatibilityMode.CommonHeaderT));

			return(true);
		}
		/// <summary>
		/// Sends a copy of the shared data header with the given RX count and pointer and DataCount
		/// unchanged. The shared packet keeps its own queue fields.
		/// </summary>
		private int SendAck(ushort count, ushort pointer, int timeout)
		{
			CompatibilityMode.Eth232TxT Ack = mySync.TxPacket.Msg;

			Ack.Hdr.QDataCount = count;
			Ack.Hdr.QPointer = pointer;

			LogHeader(Ack.Hdr, true);

			// The send goes through the locked path but with the caller's timeout;
			// SendModemControl passes 0, so there is no wait.
			this.PrimitiveSend(Convert.ToArray(Ack), timeout, myLastResponses[CompatibilityMode.Command.ipEth232RxdData]);
			
			return(0);
		}

		private void LogHeader(CompatibilityMode.CommonHeaderT hdr, bool isSend)
		{
			if (logOnDbg)
			{
				string info = "";

				// Received headers also log the ring buffer states, to help trace the sequence
				// pointers.
				if (!isSend)
				{
					info = ", " + rxRingBuffer.ToString() + " " + txRingBuffer.ToString() + " " + txRingBuffer.ToStringFormat;
				}

				log.DebugFormat("{0} {1} {2} [{3} bytes] - QP:{4:X4} QDC:{5} OutOfSync:{6} MS:{7:X2} TBC:{8}{9}",
					myCtrlEndPoint.Address, isSend ? "->" : "<-", hdr.Command, Convert.ToArray(hdr).Length,
					hdr.QPointer, hdr.QDataCount, hdr.OutOfSync, hdr.ModemStatus, hdr.TransmitBufferCount, info);
			}
		}
		#endregion

		#region AckSendThread
		/// <summary>
		/// Creates the state object; the ack header and counters are filled later by
		/// AckSendThreadReset.
		/// </summary>
		private void AckSendThreadInit()
		{
			myAckThreadState = new AckThreadStateObject();
			myAckThreadState.socket = mySocket;
			myAckThreadState.endpoint = myCtrlEndPoint;
			myAckThreadState.nextEvent = new System.Threading.AutoResetEvent(false);
			myAckThreadState.doneEvent = new System.Threading.AutoResetEvent(false);
		}
		private void AckSendThreadReset()
		{
			// Points the ack thread at the same shared header that the data sends use.
			myAckThreadState.ack = mySync.TxPacket;
			myAckThreadState.sendCount = testCounter.PaketsSent;
			myAckThreadState.sendFailedCount = testCounter.SendErrors;
			myAckThreadState.lastSendTime = myLastSendTime;
		}
		/// <summary>
		/// A new thread is created on each Open; Close aborts it.
		/// </summary>
		private void AckSendThreadStart()
		{
			myAckThread = new System.Threading.Thread(
				new WorkerThreadState(SendAckThread, myAckThreadState).Execute);

			myAckThread.Start();
		}
		private void AckSendThreadStop()
		{
			// Relies on Thread.Abort; the thread catches ThreadAbortException and sets doneEvent
			// in its finally block.
			myAckThread.Abort();
		}
		/// <summary>
		/// Loads the ack fields into the shared header, wakes the ack thread, and blocks the
		/// receive path until that ack has been sent or has failed.
		/// </summary>
		private void AckSendThreadPost(bool outofsync, ushort QPointer, ushort QDataCount, ushort Pointer, ushort DataCount)
		{
			mySync.TxPacket.Update(outofsync, QPointer, QDataCount, Pointer, DataCount);

			// Reset before Set, so a doneEvent left signaled by an earlier post cannot release
			// this wait early.
			myAckThreadState.doneEvent.Reset();
			myAckThreadState.nextEvent.Set();

			// Waits without a timeout; a post made while the ack thread is not running would block
			// here.
			myAckThreadState.doneEvent.WaitOne(-1);
		}
		/// <summary>
		/// Waits for each post, sends the current shared header as an ack, and signals doneEvent. A
		/// failed send is counted and logged, and the loop keeps running; only an abort or another
		/// exception ends the thread.
		/// </summary>
		private static void SendAckThread(object data)
		{
			AckThreadStateObject stateInfo = (AckThreadStateObject)data;

			try
			{
				if (logOnDbg)
				{
					log.DebugFormat("{0}: SendAckThread started", stateInfo.endpoint.Address);
				}

				while (true)
				{
					// Blocks until AckSendThreadPost wakes it; AutoResetEvent handles one post per
					// wake-up.
					stateInfo.nextEvent.WaitOne(-1);

					// Copies the header under its lock, so later updates during the send do not
					// affect this datagram.
					CompatibilityMode.Eth232TxT ack = stateInfo.ack.Msg;
					byte[] buf = Convert.ToArray(ack);

					if (logOnDbg)
					{
						log.DebugFormat("{0} -> {1} ACK: P:{2:X4} DC:{3} - QP:{4:X4} QDC:{5} OutOfSync:{6} MS:{7:X2} TBC:{8} [lastSend: {9} sendCount={10} sendFailed={11}]",
							stateInfo.endpoint.Address, ack.Hdr.Command,
							ack.Pointer, ack.DataCount,
							ack.Hdr.QPointer, ack.Hdr.QDataCount, ack.Hdr.OutOfSync, ack.Hdr.ModemStatus, ack.Hdr.TransmitBufferCount,
							stateInfo.lastSendTime,
							stateInfo.sendCount, stateInfo.sendFailedCount);
					}

					try
					{
						PrimitiveSend(buf, stateInfo);
					}
					catch (System.Exception e) when (!(e is System.Threading.ThreadAbortException))
					{
						// this ACK is lost, the thread goes on for the next post
						stateInfo.sendFailedCount++;
						if (logOnErr)
							log.Error(e);
					}

					// Releases the waiting poster whether the send worked or not.
					stateInfo.doneEvent.Set();
				}
			}
			catch (System.Threading.ThreadAbortException)
			{
				if (logOnDbg)
				{
					log.DebugFormat("{0}: SendAckThread aborted", stateInfo.endpoint.Address);
				}
			}
			catch (System.Exception e)
			{
				if (logOnErr)
					log.Error(e);
			}
			finally
			{
				// Also runs when the thread ends, so a poster that is waiting at that moment is
				// released.
				stateInfo.doneEvent.Set();
			}
		}
		//
		private static bool PrimitiveSend(byte[] buf, AckThreadStateObject state)
		{
			// Used only by the ack thread: up to three sends 10 ms apart with no reply wait;
			// success means the whole datagram was accepted by SendTo.
			bool success = false;
			int cnt = 0;
			int i = 0;
			for (i = 0; i < 3; i++)
			{
				cnt = state.socket.SendTo(buf, buf.Length, System.Net.Sockets.SocketFlags.None, state.endpoint);
				if (cnt == buf.Length)
				{
					success = true;
					state.sendCount++;
					state.lastSendTime = DateTime.Now;
					if (Device.logOnDbg)
					{
						log.DebugFormat("{0}:{1} -> {2} *** TEST SendAckThread *** send {3} bytes OK [{4}. try]", 
							state.endpoint.Address, state.endpoint.Port, (CompatibilityMode.Command)buf[0], cnt, i + 1);
					}
					break;
				}
				System.Threading.Thread.Sleep(10);
			}
			if (!success)
			{
				state.sendFailedCount++;
				if (Device.logOnErr)
				{
					log.ErrorFormat("{0}:{1} -> {2} send failed [{3}. try]", 
						state.endpoint.Address, state.endpoint.Port, (CompatibilityMode.Command)buf[0], i + 1);
				}
			}
			return (success);
		}
		#endregion AckSendThread

		#region primitive methods
		/// <summary>
		/// Command form with datalen 0, so the pending data count in SyncObject stays as it is.
		/// </summary>
		private byte[] PrimitiveSend(byte[] buf, int timeout, Response response)
		{
			return this.PrimitiveSend(buf, timeout, response, 0);
		}
		/// <summary>
		/// Clears the response slot, sends the datagram up to three times, and waits up to timeout
		/// for ProcessPacket to fill the slot. It returns the stored reply, or null when the send
		/// failed or no reply came in time.
		/// </summary>
		private byte[] PrimitiveSend(byte[] buf, int timeout, Response response, int datalen)
		{
			byte[] ret = null;

			lock (mySenderLock)
			{
				// Cleared inside the lock and before sending, so an old reply cannot be mistaken
				// for this one.
				response.LastResponse = null;
				response.Event.Reset();

				bool send = false;
				int cnt = 0;
				int i = 0;
				for (i = 0; i < 3; i++)
				{
					cnt = mySocket.SendTo(buf, buf.Length, System.Net.Sockets.SocketFlags.None, myCtrlEndPoint);
					if (cnt == buf.Length)
					{
						send = true;
						myLastSendTime = DateTime.Now;
						break;
					}
					System.Threading.Thread.Sleep(10);
				}
				// Runs even when the send failed; for example datalen 100 sets the pending count
				// to 100.
				mySync.BytesSent(datalen);

				if (!send)
				{
					testCounter.SendErrors++;

					if (logOnErr)
					{
						log.ErrorFormat("{0}:{1} -> {2} send failed [{3}. try]",
							myCtrlEndPoint.Address, myCtrlEndPoint.Port, (CompatibilityMode.Command)buf[0], i + 1);
					}

					// Leaving the lock here returns null without waiting; callers that convert the
					// result then throw.
					return (null);
				}

				// With timeout 0 or less there is no wait, and whatever reply already arrived
				// (usually none) is returned.
				if (send && timeout > 0)
				{
					if (!(response.Event.WaitOne(timeout, false)))
					{
						testCounter.ResponseErrors++;
						if (logOnErr)
						{
							log.ErrorFormat("{0}:{1} <- Pic: no reponse on command {2} [{3} msec.]",
								myCtrlEndPoint.Address, myCtrlEndPoint.Port, (CompatibilityMode.Command)buf[0], timeout);
						}
					}
				}

				// A timed-out wait still returns whatever the slot holds, normally null.
				ret = response.LastResponse;
			}

			return (ret);
		}
		#endregion

		#region Pic methods
		/// <summary>
		/// Handles an out-of-sync flag or a ring-sync error from the device: both rings go back to
		/// zero and the line status event reports EV_OutOfSync. myOutOfSync is left unchanged.
		/// </summary>
		private void ProcessOutOfSync(CompatibilityMode.CommonHeaderT Hdr)
		{
			if (logOnWarn)
			{
				log.Warn(myIPAddress + ": ----- Pic: Out of Sync");
			}

			rxRingBuffer.Reset();
			txRingBuffer.Reset();

			OnLineStatusChangedEvent(this, (uint)SerialLineStatusChangeEvent.EV_OutOfSync);
		}
		/// <summary>
		/// Process modem status received from the device.
		/// </summary>
		/// <param name="Hdr">modem status from device `Hdr`</param>
		private void ProcessModemStatus(CompatibilityMode.CommonHeaderT Hdr)
		{
			// With NoModemSignals set, modem status from the device is ignored entirely.
			if (NoModemSignals == 1 /*no modem signals*/)
			{
				return;
			}

			// Stores the device's status byte in the shared header before any of its bits are
			// filtered.
			mySync.TxPacket.Update(Hdr.ModemStatus);

			byte ms = 0;
			byte ms_pic = Hdr.ModemStatus;

			if ((ms_pic & (byte)ModemStatusBits.Carrier) != 0)
			{
				ms |= (byte)ModemStatusBits.Carrier;
			}
			if ((ms_pic & (byte)ModemStatusBits.Ring) != 0)
			{
				ms |= (byte)ModemStatusBits.Ring;
			}
			if ((ms_pic & (byte)ModemStatusBits.DataSetReady) != 0)
			{
				ms |= (byte)ModemStatusBits.DataSetReady;
			}
			if ((ms_pic & (byte)ModemStatusBits.ClearToSend) != 0)
			{
				ms |= (byte)ModemStatusBits.ClearToSend;
			}

			// Only the high nibble, the device's inputs, is compared; changes in the host's
			// outputs raise no event.
			if ((ModemStatus.MS & 0xF0) == (ms & 0xF0))
			{
				return;	// changed ?
			}

			// Example: MS=0x3C and device bits 0x90 give newMS=0x9C.
			byte newMS = (byte)((ModemStatus.MS & 0x0F) | (ms & 0xF0));

			if (logOnInfo)
			{
				log.InfoFormat("{0}: ----- Pic: modem status changed to 0x{1:X} [old: 0x{2:X} new: 0x{3:X}]...", 
					myIPAddress, ms, ModemStatus.MS, newMS);
			}
			ModemStatus.MS = newMS;

			OnModemStatusChangedEvent(this, ms);
		}

		#region Pic state
		/// <summary>
		/// Reads one device header: out-of-sync flag, transmit buffer level and the TX
		/// acknowledgement. Returns true when the header confirmed part of the pending data block;
		/// picOutOfSync reports any resync that happened. With postAck, an out-of-sync state is
		/// sent back at once as a zeroed ack.
		/// </summary>
		private bool ProcessPicState(CompatibilityMode.CommonHeaderT Hdr, bool postAck, out bool picOutOfSync)
		{
			#region Pic State
			picOutOfSync = false;

			bool sent = false;
			if (Hdr.OutOfSync != 0)
			{
				// Pic is out of sync
				ProcessOutOfSync(Hdr);

				picOutOfSync = true;
				testCounter.PicOutOfSync++;
			}

			// EV_TXEMPTY fires only when TxBufFree held TXBUFFER_MAX before this update and the
			// device's count differs from it.
			if (TxBufFree != Hdr.TransmitBufferCount &&
				TxBufFree == TXBUFFER_MAX)
			{
				// Pic has now free space in its TX buffer
				if (logOnInfo)
				{
					log.InfoFormat(myIPAddress + ": ----- Pic: transmit buffer empty");
				}

				OnLineStatusChangedEvent(this, (uint)SerialLineStatusChangeEvent.EV_TXEMPTY);
			}

			// Free space is what the device reports as unused out of TxBufMax.
			TxBufFree = TxBufMax - Hdr.TransmitBufferCount;
			#endregion

			#region Pic received our bytes
			// A QPointer different from our TX pointer means this header does not confirm the
			// pending block; a gap larger than one, as judged by DiffGtOne, forces a full resync.
			if (txRingBuffer.Pointer != Hdr.QPointer)
			{
				// A gap of exactly one is left alone and counts as an older acknowledgement, so
				// sent stays false.
				bool diffgtone = txRingBuffer.DiffGtOne(Hdr.QPointer);
				if (diffgtone)
				{
					// out of sync!
					testCounter.PicTxLost++;
					if (logOnWarn)
					{
						log.WarnFormat("{0}: {1} ----- Pic: >1 TX telegram lost, QP:{2:X4} TXP:{3:X4} => Out Of Sync",
							myIPAddress, Hdr.Command, Hdr.QPointer, txRingBuffer.Pointer);
					}

					rxRingBuffer.Reset();
					txRingBuffer.Reset();
					myOutOfSync = true;
					picOutOfSync = true;
				}
			}
			else
			{
				// update pointers
				int unacknowledged = mySync.Sent;

				// Nothing is pending when Sent is 0, so a matching pointer with no data in flight
				// confirms nothing.
				if (unacknowledged > 0)
				{
					// A confirmation larger than the pending count is ignored. Example: pending
					// 100 and QDataCount 60 are accepted, leaving 40 pending; QDataCount 120 is
					// not.
					sent = Hdr.QDataCount <= unacknowledged;		// not exceed (!)
					if (sent)
					{
						mySync.SenderShouldWaitForNext();			// suspend sender until PIC is ready

						#region TEST COUNTER
						testCounter.BytesSentAck += Hdr.QDataCount;
						#endregion

						// SendData reads the lowered count right after PrimitiveSend returns and
						// treats the difference as accepted.
						mySync.Sent = unacknowledged - Hdr.QDataCount;

						// Write followed by Read moves the TX ring forward by the confirmed count
						// and leaves nothing buffered.
						txRingBuffer.Write(Hdr.QDataCount);
						txRingBuffer.Read(Hdr.QDataCount);
					}
				}
			}
			#endregion

			// On control replies and error packets, a detected desync is reported to the device at
			// once through the ack thread.
			if (postAck && myOutOfSync)
			{
				AckSendThreadPost(myOutOfSync, 0, 0, 0, 0);

				testCounter.OutOfSync++;
			}

			return (sent);
		}
		private void ProcessPicState(CompatibilityMode.CommonHeaderT Hdr, bool postAck)
		{
			bool picOutOfSync;
			ProcessPicState(Hdr, postAck, out picOutOfSync);
		}
		#endregion

		#region Data received (RX)
		/// <summary>
		/// Handles a data or ack packet from the device. It runs the TX acknowledgement through
		/// ProcessPicState, removes bytes already delivered, passes new bytes to the serial side,
		/// reports UART errors, and posts an RX ack. The return value tells whether a waiting
		/// SendData may be woken with this reply.
		/// </summary>
		private bool ProcessRxdData(CompatibilityMode.Eth232RxT Resp, byte[] buf)
		{
			// wait till our datas to sent is not processed by the Pic
			if (Resp.DataCount > 0)
			{
				// A packet that carries data closes the ack gate until this handling ends with
				// SenderResume.
				mySync.SenderShouldWaitForAck();	// suspend sender until RXd data	
			}

			#region TEST InfoRx
			myInfo.RxUDP += Resp.DataCount;
			#endregion

			if (logOnInfo)
				log.InfoFormat("{0} <- ipEth232RxdData {1} P:{2:X4} DC:{3} [(QP:{4:X4} QDC:{5}) <-> (RXP:{6:X4} TXP:{7:X4})] " +
					"MS:{8:X2} OutOfSync:{9} TBC={10} myBytesToSend={11}",
						myIPAddress, (Resp.DataCount > 0 ? "DATA" : "ACK"),
						Resp.Pointer, Resp.DataCount, Resp.Hdr.QPointer, Resp.Hdr.QDataCount,
						rxRingBuffer.Pointer, txRingBuffer.Pointer,
						Resp.Hdr.ModemStatus, Resp.Hdr.OutOfSync, Resp.Hdr.TransmitBufferCount, mySync.Sent);

			bool picOutOfSync;
			// postAck is false here because the RX ack posted further down also carries the
			// out-of-sync flag.
			bool sent = ProcessPicState(Resp.Hdr, false, out picOutOfSync);

			#region WAIT FOR NEXT
			// A transmit buffer count of 0 means the device has no serial output pending, so the
			// sender may stop waiting.
			if (Resp.Hdr.TransmitBufferCount == 0)
			{
				mySync.SenderNext(); // resume sender
			}
			#endregion

			#region
			// calc overlay message (we received already, see 'rxRingBufferPointer')
			ushort ovl = (ushort)(rxRingBuffer.Size + rxRingBuffer.Pointer - Resp.Pointer);	
			// ovl counts leading bytes of this packet that were already delivered. Example: RX
			// pointer 0x0120 and packet pointer 0x0100 give 32; with a wrap, pointer 0x0010 and
			// packet pointer Size-0x10 also give 32.
			if (rxRingBuffer.Pointer >= Resp.Pointer)
			{
				ovl = (ushort)(rxRingBuffer.Pointer - Resp.Pointer);
			}

			// calc data to send to the serial(usb/rs232) interface
			ushort dataCount = 0;
			// Example: DataCount 50 and ovl 32 give 18 new bytes; when ovl is larger than
			// DataCount, no bytes are new.
			if (Resp.DataCount >= ovl)
			{
				dataCount = (ushort)(Resp.DataCount - ovl);
			}

			bool rx_repeated = false;

			// A gap of more than one telegram, as judged by DiffGtOne, forces a resync. A smaller
			// gap is treated as a repeat or overlap, and the RX pointer is moved back to the
			// packet's pointer.
			if (rxRingBuffer.Pointer != Resp.Pointer)
			{
				bool diffgtone = rxRingBuffer.DiffGtOne(Resp.Pointer);
				if (diffgtone)
				{
					// out of sync!
					testCounter.PicRxLost++;
					if (logOnWarn)
					{
						log.WarnFormat("{0} <- ipEth232RxdData: ----- Pic: >1 RX telegram lost, QP:{1:X4} <-> RXP:{2:X4} DC={3}, datacount={4} ovl={5} => Out Of Sync",
							myIPAddress, Resp.Pointer, rxRingBuffer.Pointer, Resp.DataCount, dataCount, ovl);
					}

					rxRingBuffer.Reset();
					txRingBuffer.Reset();
					picOutOfSync = true;			// set flag to update AckPacket
				}
				else
				{
					#region TEST write pointer - LastPointer
					testCounter.PicRxRepeated++;
					rx_repeated = true;

					if (dataCount >= 0)
					{
						// Moving the pointer back lets the ring write below add this packet's
						// DataCount from the packet's own start.
						rxRingBuffer.Pointer = Resp.Pointer;
					}
					#endregion
				}
			}

			// Any packet handled without a desync clears our flag, so the next header no longer
			// reports out of sync.
			if (!picOutOfSync)
			{
				myOutOfSync = false;
			}
			#endregion

			#region UART Error
			byte lineStatus = 0;

			// Maps device UART error bits to line status bits: overrun to EV_ERR, parity to
			// EV_RXPARITY, frame to EV_RXFLAG.
			if ((Resp.UARTError & (byte)InternalUART232Error.Overrun) != 0)
			{
				lineStatus |= (byte)SerialLineStatusChangeEvent.EV_ERR;
			}
			if ((Resp.UARTError & (byte)InternalUART232Error.Parity) != 0)
			{
				lineStatus |= (byte)SerialLineStatusChangeEvent.EV_RXPARITY;
			}
			if ((Resp.UARTError & (byte)InternalUART232Error.Frame) != 0)
			{
				lineStatus |= (byte)SerialLineStatusChangeEvent.EV_RXFLAG;
			}

			if (lineStatus != 0)
			{
				if (logOnWarn)
				{
					log.WarnFormat("{0} <- ipEth232RxdData: ----- Pic: UART errors -{1}{2}{3}",
						myIPAddress, ((lineStatus & (byte)SerialLineStatusChangeEvent.EV_ERR) != 0 ? " Overrun" : ""), 
						((lineStatus & (byte)SerialLineStatusChangeEvent.EV_RXPARITY) != 0 ? " Parity" : ""),
						((lineStatus & (byte)SerialLineStatusChangeEvent.EV_RXFLAG) != 0 ? " Frame" : ""));
				}

				testCounter.UartErrors++;

				OnLineStatusChangedEvent(this, lineStatus);
			}
			#endregion
			#region ...
			// check for overlay bytes
			if (logOnRxUDP && Resp.DataCount > 0)
			{
				int empty = buf.Length - Resp.Length;
				byte[] temp = new byte[empty];

				Array.Copy(buf, Resp.Length, temp, 0, temp.Length);
				logRxUDP.DebugFormat("Total <- Received Data[{0}] - Resp. P:{1:X4} DC:{2}, ovl={3} dataCount={4}: {5}",
					empty, Resp.Pointer, Resp.DataCount, ovl, dataCount, System.Text.Encoding.ASCII.GetString(temp));
			}
			#endregion

			// New bytes are delivered only when the rings were not reset by this packet.
			if (dataCount != 0 && !picOutOfSync)
			{
				byte[] to = new byte[dataCount];
				if (logOnErr && buf.Length < Resp.Length + ovl + to.Length)
				{
					log.ErrorFormat("{0} <- ipEth232RxdData - overlay calculation error" + 
						" / transfer {1} bytes to serial port ... buf[{2}]: start at pos. {3} " +
						"-> Resp[{4}], SerialData[{5}] - ovl={6} rbSize={7} rbP={8} RespP={9}", 
						myIPAddress, dataCount, buf.Length, Resp.Length + ovl, Resp.Length, to.Length, ovl, 
						rxRingBuffer.Size, rxRingBuffer.Pointer, Resp.Pointer);
				}

				#region copy recevied data array
				// New data starts after the fixed struct part of the packet and the ovl bytes
				// already delivered.
				Array.Copy(buf, Resp.Length + ovl, to, 0, to.Length);
				#endregion

				if (logOnRxCOM)
					logRxCOM.DebugFormat("COM <- Received Data[{0}]: {1}", dataCount, System.Text.Encoding.ASCII.GetString(to));

				if (myIsConnected)
				{
					// The handler may close the device, so it is checked just before the call.
					OnSerialDataEvent(this, to);	// could change the connection state (!)
				}
			}

			// The ring moves forward by the whole DataCount, overlap included, because the pointer
			// was already set back to the packet's start.
			if ((Resp.DataCount > 0 && !picOutOfSync))
			{
				rxRingBuffer.Write(Resp.DataCount);
				rxRingBuffer.Read(Resp.DataCount);
			}

			// Data packets and desyncs are acknowledged; a pure ack from the device gets no ack
			// back.
			if (Resp.DataCount > 0 || picOutOfSync)
			{
				AckSendThreadPost(myOutOfSync, rxRingBuffer.LastPointer, rxRingBuffer.LastWritten, txRingBuffer.Pointer, 0);
			}

			if (logOnDbg)
				log.DebugFormat("{0} <- ipEth232RxdData{1}{2} myBytesToSend={3} RX: dataCount={4} ovl={5} picOutOfSync={6} LS={7:X}{8}{9} return {10} - {11} {12}",
						myIPAddress, (sent ? (Resp.DataCount > 0 ? " DATA+ACK" : " ACK") : (Resp.DataCount > 0 ? " DATA" : "")),
						(Resp.DataCount > 0 || picOutOfSync ? " - acknowledged" : ""),
						mySync.Sent, dataCount, ovl, picOutOfSync, lineStatus, sent ? "" : " *Pic: old TX ACK*", 
						rx_repeated ? " *Pic: RX repeated/ovl*" : "", sent,
						rxRingBuffer.ToString(), txRingBuffer.ToString());

			// Opens the ack gate again even when no data arrived, so a waiting sender continues.
			mySync.SenderResume();   // resume sender

			// do not inform caller when its a pure ACK
			return (sent);
		}
		#endregion

		/// <summary>
		/// Process a packet received from the Pic.
		/// </summary>
		/// <param name="buf">udp packet</param>
		private void ProcessPacket(byte[] buf)
		{
			// Decodes the common header, updates state according to the command, and then hands
			// the packet to any sender waiting for that reply command. The lock keeps overlapping
			// receive callbacks from interleaving their state changes.
			lock (myReceiverLock)
			{
				CompatibilityMode.CommonHeaderT Hdr = (CompatibilityMode.CommonHeaderT)Convert.ToObject(buf, typeof(CompatibilityMode.CommonHeaderT));

				// Set to false when the packet must not wake a waiter, for example a pure ack
				// reply to a data send.
				bool success = true;

				// The command is read from the first byte of the datagram.
				switch ((CompatibilityMode.Command)(buf[0]))
				{
					case CompatibilityMode.Command.ipEth232OpenResponse:
						myLastReceiveTime = System.DateTime.Now;
						LogHeader(Hdr, false);
						ProcessModemStatus(Hdr);
						break;
					case CompatibilityMode.Command.ipEth232CloseResponse:
						LogHeader(Hdr, false);
						break;
					case CompatibilityMode.Command.ipEth232SetupResponse:
					case CompatibilityMode.Command.ipEth232PingResponse:
						myLastReceiveTime = System.DateTime.Now;
						LogHeader(Hdr, false);
						// Pic state and modem status are processed only during a session, so
						// replies that arrive before connecting do not change pointers.
						if (myIsConnected)
						{
							ProcessPicState(Hdr, true);
							ProcessModemStatus(Hdr);
						}
						break;
					case CompatibilityMode.Command.ipEth232Error:
						LogHeader(Hdr, false);
						if (myIsConnected)
						{
							CompatibilityMode.Eth232ErrorT Resp = (CompatibilityMode.Eth232ErrorT)Convert.ToObject(buf, typeof(CompatibilityMode.Eth232ErrorT));

							if (logOnErr)
							{
								log.ErrorFormat("{0}: *** Pic: {1} error(s) received ***", myIPAddress, Resp.ErrorCount);
							}

							// first check for out of sync and change internal state
							for (int i = 0; i < Resp.ErrorCount; i++)
							{
								// A TXD ring-sync error resets both rings before the error event
								// is raised.
								if (Resp.Errors[i] == (byte)mimeRiaErrors.ERR_FATAL_TXD_RING_SYNC)
								{
									ProcessOutOfSync(Hdr);
								}

								try
								{
									OnErrorEvent(this, new Exception(
										Resp.Errors[i] < (byte)mimeRiaErrors.ERR_MAX ? MimeRiaErrorMessages.GetMessage((mimeRiaErrors)Resp.Errors[i]) : "Unknown error from device"));
								}
								catch (System.Exception e)
								{
									if (logOnErr)
									{
										log.ErrorFormat("{0}: *** Pic: device error '{1}' UNEXPECTED ***\n{2}", myIPAddress, Resp.Errors[i], e);
									}
								}
							}

							ProcessPicState(Hdr, true);
							ProcessModemStatus(Hdr);

							// Error packets never release a waiter; in any case ipEth232Error has
							// no response slot.
							success = false;		// no notify
						}
						break;
					case CompatibilityMode.Command.ipEth232RxdData:
						myLastReceiveTime = System.DateTime.Now;
						if (myIsConnected)
						{
							CompatibilityMode.Eth232RxT Resp = (CompatibilityMode.Eth232RxT)Convert.ToObject(buf, typeof(CompatibilityMode.Eth232RxT));

							success = ProcessRxdData(Resp, buf);
							ProcessModemStatus(Hdr);
						}
						break;
					default:
						if (logOnErr)
						{
							log.ErrorFormat("{0}: *** Pic: command '{1}' UNEXPECTED ***", myIPAddress, Hdr.Command);
						}
						break;
				} // end switch

				// Unknown commands and packets marked as not to notify are dropped here, and their
				// senders run into the timeout.
				if (!success || !myLastResponses.ContainsKey((CompatibilityMode.Command)buf[0]))
				{
					// no thread is waiting !
					return;
				}

				// The packet is stored before the event is set, so the woken sender sees it.
				myLastResponses[(CompatibilityMode.Command)buf[0]].LastResponse = buf;
				myLastResponses[(CompatibilityMode.Command)buf[0]].Event.Set();

			} // end lock
		}
		#endregion
		
		#region receive thread ...
		/// <summary>
		/// Completes one asynchronous receive, passes datagrams from the device's control port and
		/// address to ProcessPacket, and starts the next receive. Errors are reported through
		/// OnErrorEvent.
		/// </summary>
		protected override void OnReceive(IAsyncResult ar)
		{
			AsyncStateObject state = (AsyncStateObject)ar.AsyncState;
			System.Net.Sockets.Socket socket = state.workSocket;

			try
			{
				try
				{
					int receivedBytes = socket.EndReceiveFrom(ar, ref state.SenderEndPoint);
					System.Net.IPEndPoint remoteEndPoint = (System.Net.IPEndPoint)state.SenderEndPoint;
					
					// Datagrams from any other source or port are dropped without notice.
					if (remoteEndPoint.Port == PORT_CTRL &&
						remoteEndPoint.Address.Equals(myCtrlEndPoint.Address))
					{
						// Copied because state.buffer is reused by the next receive, which may
						// start before processing ends.
						byte[] tempBuffer = new byte[receivedBytes];
						
						// copy received bytes to own buffer
						System.Array.Copy(state.buffer, 0, tempBuffer, 0, receivedBytes);
						ProcessPacket(tempBuffer);
					}
				}
				catch (System.Exception e)
				{
					OnErrorEvent(this, e);	// receive or process packet
				}

				// Started again after processing, including after a processing error, so one bad
				// packet does not stop reception; if starting it fails, the outer handler reports
				// it and receiving stops.
				socket.BeginReceiveFrom(state.buffer, 
					0, state.buffer.Length, 
					System.Net.Sockets.SocketFlags.None, 
					ref state.SenderEndPoint, 
					new AsyncCallback(OnReceive), 
					state);
			}
			catch (System.Exception e)
			{
				OnErrorEvent(this, e);
			}
		}
		#endregion
	}
}
