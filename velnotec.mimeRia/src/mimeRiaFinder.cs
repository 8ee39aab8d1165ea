/*
 * Discovers devices on the local networks over UDP and keeps them in a table keyed by an ID
 * derived from each device's MAC address. The constructor opens one AsyncSocket per usable local
 * address and starts two one-shot timers. The broadcast timer sends a version request from every
 * socket, and every sixth round also a set-time request; the ping timer pings a snapshot of the
 * known devices. Replies arrive through OnRecvEvent, are decoded into one of three version
 * response layouts and merged into the table by RecvVersionMessage, which raises FoundEvent for
 * new devices and ChangeEvent for changed ones. Both timer handlers re-arm their timer only after
 * finishing and take one static lock, so they never overlap.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using velnotec.mimeRia;

namespace velnotec.mimeRia
{
	/// <summary>
	/// Hashtable whose keys, as set by this class, are device IDs mapped to mimeRiaDevice objects;
	/// myKeys mirrors those keys in insertion order so devices can also be reached by position.
	/// </summary>
	public class mimeRiaFinder : Hashtable
	{
		#region EVENTS / DELEGATES
		public delegate void Found( mimeRiaDevice aDevice );
		public event Found FoundEvent;
		
		public delegate void Change( mimeRiaDevice aDevice );
		public event Change ChangeEvent;
		#endregion
		
		/// <summary>
		/// Holds one socket per usable local IP address; broadcasts and SendMessage go out through
		/// all of them.
		/// </summary>
		protected ArrayList mySockets = new ArrayList();
		/// <summary>
		/// Target of the broadcasts (appSettings "BroadcastAddress", default 255.255.255.255).
		/// </summary>
		public static readonly IPAddress BroadcastAddress = IPAddress.Parse(
			System.Configuration.ConfigurationManager.AppSettings["BroadcastAddress"] ?? "255.255.255.255");
		protected System.Timers.Timer myBroadcastTimer, myPingTimer;


		public mimeRiaFinder()
		{
			// An adapter may carry several addresses. An address that fails IsValid is only
			// traced, and a socket that fails to open is logged and skipped, so the finder starts
			// with whatever sockets succeeded, possibly none.
			ArrayList adapters = NetworkConfiguration.GetTCPIPSettings();
			foreach (NetworkConfiguration.AdapterTCPIPSettings adapter in adapters)
			{
				foreach(IPAddress localIP in adapter._ips)
				{
					if (!IsValid(localIP))
					{
						Trace.WriteLine("mimeRia Config: inactive network adapter \"" + adapter._description + "\"");
						continue;
					}
					try
					{
						AsyncSocket newsocket = new AsyncSocket(new IPEndPoint(localIP, 0),
							new IPEndPoint(0L, 3497));
						newsocket.OnRecvEvent += new AsyncSocket.OnRecv(OnRecvEvent);
						mySockets.Add(newsocket);
						Trace.WriteLine(string.Format("mimeRia Config: {0,-15}  on \"{1}\"", localIP.ToString(), adapter._description));
					}
					catch (Exception e)
					{
						mimeRiaMessages.Log(e);
					}
				}
			}
			// start broadcast timer
			myBroadcastTimer = new System.Timers.Timer(4000);
			// AutoReset is off, so the timer fires once and OnBroadcastTimerEvent re-enables it
			// after sending; the period is therefore 4 s plus the send time rather than a fixed 4
			// s rate.
			myBroadcastTimer.AutoReset = false;
			myBroadcastTimer.Elapsed += new ElapsedEventHandler(OnBroadcastTimerEvent);
			myBroadcastTimer.Enabled = true;
			
			myPingTimer = new System.Timers.Timer(3000);
			myPingTimer.AutoReset = false;
			myPingTimer.Elapsed += new ElapsedEventHandler(OnPingTimerEvent);
			myPingTimer.Enabled = true;
		}
		
		private bool IsValid(IPAddress ip)
		{
			byte[] iplocal = ip.GetAddressBytes();
			if ((iplocal.Length > 3) && iplocal[0] == 0 && iplocal[1] == 0 && iplocal[2] == 0 && iplocal[3] == 0)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Keys in insertion order, kept in step with the table by the indexer setter, Add, Remove
		/// and Clear. Each adder checks Contains first so entries stay unique, and boxed ulong keys
		/// compare by value.
		/// </summary>
		protected ArrayList myKeys = new ArrayList();

		public mimeRiaDevice this[int Index]
		{
			get
			{
				// Index is a position in myKeys, not a key; an index out of range throws from
				// ArrayList.
				return (mimeRiaDevice)base[myKeys[Index]];
			}
		}


		public override object this[object oKey]
		{
			set
			{
				// Assigning to an existing key replaces the value but keeps the key's original
				// position in myKeys.
				base[oKey] = value;
				if (!myKeys.Contains(oKey))
				{
					myKeys.Add(oKey);
				}
			}
			get
			{
				return base[oKey];
			}
		}
		
		public bool Contains(IPAddress aAddress)
		{
			for (int i = 0; i < Values.Count; i++)
			{
				mimeRiaDevice device = this[i];
				if (device.Address.ToString() == aAddress.ToString())
				{
					return true;
				}
			}
			return false;
		}
		
		public mimeRiaDevice GetByID( ulong oKey)
		{
			// An absent ID yields null, because the Hashtable indexer returns null for a missing
			// key.
			return (mimeRiaDevice)base[oKey];
		}
		
		public override void Add(object oKey, object oValue)
		{
			// Hashtable.Add throws on an existing key before myKeys is touched, so a duplicate
			// leaves both collections unchanged.
			base.Add(oKey, oValue);
			if (!myKeys.Contains(oKey))
			{
				myKeys.Add(oKey);
			}
		}
		
		public override void Remove(object oKey)
		{
			// Only ulong keys (device IDs) can be removed; any other key type throws, even when it
			// is present in the table.
			if (oKey.GetType() != typeof(System.UInt64))
			{
				throw (new Exception("Can't remove from collection with an key type of " + oKey.GetType().ToString()));
			}
			base.Remove(oKey);
			myKeys.Remove(oKey);
		}

		public void Remove(mimeRiaDevice aDevice)
		{
			Remove(aDevice.ID);
		}
		public void Remove(int Index)
		{
			Remove(myKeys[Index]);
		}
		
		public override void Clear()
		{
			base.Clear();
			myKeys.Clear();
		}
		
		public bool Add(IPAddress aAddress)
		{
			try
			{
				// Any exception from building or inserting the device is logged and reported as
				// false.
				mimeRiaDevice device = new mimeRiaDevice(aAddress);
				Add(device);
			}
			catch (Exception e)
			{
				mimeRiaMessages.Log(e);
				return false;
			}
			return true;
		}
		
		private void Add(mimeRiaDevice aDevice)
		{
			lock(this)
			{
				// A device with ID 0 is still stored under key 0 but never counts as new, so it
				// gets no log entry and no FoundEvent. Contains here is Hashtable.Contains on the
				// boxed ID, not the IPAddress overload.
				bool isNew = aDevice.ID != 0 && !this.Contains(aDevice.ID);
				this[aDevice.ID] = aDevice;
				if (isNew == true)
				{
					mimeRiaMessages.Log(aDevice,
						string.Format("Found: V={0} SupportSubnet={1}{2}", aDevice.Version, aDevice.SupportsSubnet,
							(aDevice.Version == 0) ? " - device unknown" : ""));
					// A new device with Version 0 is logged as unknown and kept in the table, but
					// FoundEvent is not raised for it.
					if ((aDevice.Version != 0) && (FoundEvent != null))
						FoundEvent(aDevice);
				}
			}
		}
		
		/// <summary>
		/// Static, so the broadcast and ping handlers of all finder instances are serialized
		/// against each other.
		/// </summary>
		private static object lockfinder = new object();

		public void OnBroadcastTimerEvent(Object source, ElapsedEventArgs e)
		{
			lock(lockfinder)
			{
				SendBroadcast();
				myBroadcastTimer.Enabled = true;
			}
		}

		public void OnPingTimerEvent(Object source, ElapsedEventArgs e)
		{
			lock(lockfinder)
			{
				try
				{
					Hashtable devices;
					// Iterates a shallow copy so that devices added by the receive thread during
					// slow pings cannot break the enumeration; the device objects themselves are
					// shared.
					devices = (Hashtable)Clone();
					foreach (mimeRiaDevice device in devices.Values)
					{
						bool wasAlive, isAlive;
						// Alive is captured before Ping so a transition in either direction is
						// detected; for example, false followed by true raises one ChangeEvent.
						wasAlive = device.Alive;
						isAlive = device.Ping();
						if (isAlive != wasAlive)
						{
							DeviceHasChanged(device);
						}
						// A device that was alive but did not answer by broadcast is queried
						// directly; ChangeEvent fires only if that refresh sets Modified.
						if (false == device.BroadcastAnswer)
						{
							if (wasAlive == true)
							{
								device.Modified = false;
								device.RefreshVersionInformation();
								if (device.Modified)
								{
									DeviceHasChanged(device, string.Format("Broadcast: No Response"));
								}
							}

						}
						
						Trace.WriteLine(string.Format("mimeRia Config: {0,-15}  {1,-8}  {2,-9}",
							device.Address.ToString(), isAlive ? "Ping YES" : "Ping NO",
								wasAlive ? "Alive YES" :"Alive NO "));
					}
				}
				catch (Exception ex)
				{
					Trace.WriteLine("mimeRia Config: OnPingTimerEvent failed [" + ex.Message + "]\n" + ex);
				}
				// Re-armed even after an exception, so one failure does not stop the pinging.
				myPingTimer.Enabled = true;
			}
		}
		
		// Methods about Device Change Notification

		private void DeviceHasChanged(mimeRiaDevice aDevice)
		{
			DeviceHasChanged(aDevice, "Changed");

		}
		private void DeviceHasChanged(mimeRiaDevice aDevice, string msg)
		{
			mimeRiaMessages.Log(aDevice, msg);
			if (ChangeEvent != null)
				ChangeEvent(aDevice);
		}

		// Methods about Find / Absent

		private void OnRecvEvent(byte[] recvData, IPEndPoint ep)
		{
			lock(this)
			{
				// The layouts are tried in this order and the first whose marshalled size fits the
				// datagram wins, so a datagram long enough for an earlier layout never reaches a
				// later check. All three require the first byte to be a version response.
				if (recvData.Length >= Marshal.SizeOf(new Common_Version_Response_14_T())
					&& recvData[0] == (byte)CommonCommand.Version_Resp)
				{
					VersionReader<Common_Version_Response_14_T> reader = new VersionReader<Common_Version_Response_14_T>();
					RecvVersionMessage(reader.ToVersionMsg(recvData), ep.Address, true);
					return;
				}
				if (recvData.Length >= Marshal.SizeOf(new Common_Version_Response_4_T())
					&& recvData[0] == (byte)CommonCommand.Version_Resp)
				{
					VersionReader<Common_Version_Response_4_T> reader = new VersionReader<Common_Version_Response_4_T>();
					RecvVersionMessage(reader.ToVersionMsg(recvData), ep.Address, true);
					return;
				}
				if (recvData.Length >= Marshal.SizeOf(new Common_Version_Response_T())
					&& recvData[0] == (byte)CommonCommand.Version_Resp)
				{
					VersionReader<Common_Version_Response_T> reader = new VersionReader<Common_Version_Response_T>();
					RecvVersionMessage(reader.ToVersionMsg(recvData), ep.Address, true);
					return;
				}
				// Set-time replies carry the echoed command in byte 2 and an error code in byte 3;
				// the Length > 3 test keeps byte 3 in range.
				if (recvData.Length >= Marshal.SizeOf(new Common_Response_T())
					&& recvData.Length > 3
					&& recvData[2] == (byte)CommonCommand.SetTime_Req)
				{
					CommonCommand cmd = (CommonCommand)recvData[2];
					mimeRiaErrors error = (mimeRiaErrors)recvData[3];
					if (error != mimeRiaErrors.ERR_None)
					{
						mimeRiaMessages.Log(string.Format("The device {0} reports the following error: {1} ({2})",
							ep.Address.ToString(), MimeRiaErrorMessages.GetMessage(error), cmd));
					}
					else
					{
						// A successful set-time reply re-enables the ping timer.
						myPingTimer.Enabled = true;
					}
					return;
				}
				// Any other datagram is logged as hex together with the sender address.
				mimeRiaMessages.Log("Unexpected response: " + Convert.ToHexString(recvData) + "from " + ep.Address.ToString());
			}
		}

		private void RecvVersionMessage(Common_Version_Response_T Resp, IPAddress From, bool ViaBroadcast)
		{
			// Because the ID comes from the MAC, a device keeps its table entry even when it
			// replies from a different address.
			ulong oid = Convert.MAC(Resp.MAC);
			mimeRiaDevice device = (mimeRiaDevice)this[oid];
			if (device == null)
			{
				device = new mimeRiaDevice(From, Resp);
			}
			else
			{
				// Clearing Modified first makes the check after Add report only the changes made
				// by this reply.
				device.Modified = false;
			}
			device.RefreshVersionInformation(From, Resp);
			
			device.BroadcastAnswer = ViaBroadcast;
			// Add runs before the Modified check, so for a new device FoundEvent fires before any
			// ChangeEvent from the same reply.
			Add(device);
			if (device.Modified)
			{
				DeviceHasChanged(device);
			}
		}
		
		/// <summary>
		/// Same steps as the overload above, for the version 4 response layout.
		/// </summary>
		private void RecvVersionMessage(Common_Version_Response_4_T Resp, IPAddress From, bool ViaBroadcast)
		{
			ulong oid = Convert.MAC(Resp.MAC);
			mimeRiaDevice device = (mimeRiaDevice)this[oid];
			if (device == null)
			{
				device = new mimeRiaDevice(From, Resp);
			}
			else
			{
				device.Modified = false;
			}
			device.RefreshVersionInformation(From, Resp);
			
			device.BroadcastAnswer = ViaBroadcast;
			Add(device);
			if (device.Modified)
			{
				DeviceHasChanged(device);
			}
		}

		private void RecvVersionMessage(Common_Version_Response_14_T Resp, IPAddress From, bool ViaBroadcast)
		{
			ulong oid = Convert.MAC(Resp.MAC);
			mimeRiaDevice device = (mimeRiaDevice)this[oid];
			if (device == null)
			{
				device = new mimeRiaDevice(From, Resp);
			}
			else
			{
				device.Modified = false;
			}
			device.RefreshVersionInformation(From, Resp);
			
			device.BroadcastAnswer = ViaBroadcast;
			Add(device);
			if (device.Modified)
			{
				DeviceHasChanged(device);
			}
		}

		public bool SendMessage(byte[] Message, IPEndPoint Target)
		{
			// Returns false if any socket throws or sends fewer bytes than the message length,
			// even when other sockets succeed.
			bool allSent = true;
			foreach(AsyncSocket c in mySockets)
			{
				try
				{
					int sent = c.SendTo(Message, SocketFlags.None, Target);
					if (sent != Message.Length)
					{
						allSent = false;
					}
				}
				catch (Exception e)
				{
					allSent = false;
					mimeRiaMessages.Log(e);
				}
			}
			return allSent;
		}
		private void SendBroadcast()
		{
			// The request is two bytes, command then protocol version, broadcast to port 3497 from
			// each socket.
			byte [] sendData = new byte[2] {(byte)CommonCommand.Version_Req, (byte)CommonVersion.Version};
			byte [] sendDataST = CreateSetTimeRequest();
			foreach(AsyncSocket c in mySockets)
			{
				try
				{
					c.SendTo(sendData, SocketFlags.None, new IPEndPoint(BroadcastAddress, 3497));
					if (sendDataST != null)
						c.SendTo(sendDataST, SocketFlags.None, new IPEndPoint(BroadcastAddress, 3497));
				}
				catch (Exception e)
				{
					mimeRiaMessages.Log(e);
				}
			}
		}

		static int mySetTimeRequestCounter = 0;
		private byte[] CreateSetTimeRequest()
		{
			// The static counter makes this return null for five calls, then build a request on
			// the sixth and reset; with the 4 s broadcast timer that gives one set-time broadcast
			// roughly every 24 s.
			mySetTimeRequestCounter++;
			if (mySetTimeRequestCounter <= 5)
				return null;
			mySetTimeRequestCounter = 0;
			Common_SetTime_T Req = new Common_SetTime_T();
			Req.Command = (byte)CommonCommand.SetTime_Req;
			Req.CommonVersion = (byte)CommonVersion.Version;
			DateTime t1970 = new DateTime(1970, 1, 1, 0, 0, 0, 0);
			DateTime utcNow = DateTime.Now.ToUniversalTime();
			// Ticks are 100 ns, so dividing by 10,000,000 gives seconds; the difference is whole
			// seconds since the Unix epoch in UTC, truncated to uint.
			Req.TheTime = (uint)((utcNow.Ticks / 10000000) - (t1970.Ticks / 10000000));
			return Convert.ToArray(Req);
		}

		private class VersionReader<VMsg>
		{
			public VMsg ToVersionMsg(byte[] recvData)
			{
				// Copies at most the marshalled size into a zeroed buffer: a shorter datagram
				// leaves the trailing fields zero and a longer one is truncated. A conversion
				// failure is logged and default(VMsg) is returned.
				byte [] Buffer = new byte[Marshal.SizeOf(typeof(VMsg))];
				Array.Clear(Buffer, 0, Buffer.Length);
				Array.Copy(recvData, 0, Buffer, 0, Math.Min(recvData.Length, Buffer.Length));
				try
				{
					return (VMsg)Convert.ToObject(Buffer,typeof(VMsg));
				}
				catch (Exception e)
				{
					mimeRiaMessages.Log(e);
					return default(VMsg);
				}
			}
		}
	}
}
