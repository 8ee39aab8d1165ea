// Stand-in for one mimeRia converter (the hardware): a device on a loopback address, UDP port 3497.
// It answers the common protocol of velnotec.mimeRia (commands with the high bit set, CommonCommand) from its
// own state; requests without the high bit go to the mode of its device type (DeviceMode).
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using velnotec.mimeRia;
using Convert = velnotec.mimeRia.Convert;

namespace DeviceStandIn
{
	/// <summary>
	/// The protocol a device type speaks besides the common one (command byte without the high bit).
	/// </summary>
	public abstract class DeviceMode
	{
		/// <summary>
		/// Returns the answer to send back, or null for none.
		/// </summary>
		public abstract byte[] Handle(Device aDevice, byte[] aRequest, IPEndPoint aSender);

		public static DeviceMode For(DeviceType_T aType)
		{
			switch (aType)
			{
				case DeviceType_T.mimeRia_PPP:
					return new PPPMode();
				case DeviceType_T.mimeRia_232:
					return new Serial232Mode();
				default:
					return null;
			}
		}
	}

	public class Device
	{
		public const int Port = 3497;
		const uint MAGIC_MIMERIA = 0xABADABA1;

		public DeviceType_T Type = DeviceType_T.mimeRia_232;
		public string Name = "";
		public byte[] MAC = new byte[6];
		/// <summary>
		/// Plain text; the hosts send it encoded (mimeRiaPassword), compared ignoring case.
		/// </summary>
		public string Password = "";
		public byte Version = 15;
		public byte Revision = 1;
		public uint CPU_ID = 0x0420;
		public IPAddress Address;
		public IPAddress SubnetMask = IPAddress.Parse("255.0.0.0");
		public IPAddress Gateway = IPAddress.Any;
		public bool InUse;
		public DeviceMode Mode;
		/// <summary>
		/// Device clock minus the local clock, set by SetTime_Req.
		/// </summary>
		public TimeSpan ClockOffset;
		public bool TimeSet;
		/// <summary>
		/// Program flash in words, as the host's firmware blocks fill it.
		/// </summary>
		public ushort[] Flash = new ushort[0x10000];
		public int FirmwareUploads;
		/// <summary>
		/// Last host that sent a request; error reports go there.
		/// </summary>
		public IPEndPoint LastHost = new IPEndPoint(IPAddress.Loopback, Port);

		ushort myTotalCRC;
		Socket mySocket;

		public Device(IPAddress aAddress)
		{
			Address = aAddress;
		}

		#region Socket

		/// <summary>
		/// Binds the device's own socket to aAddress:3497 (only loopback addresses are reachable here).
		/// </summary>
		public void Bind(IPAddress aAddress)
		{
			Close();
			Socket s = aAddress.GetAddressBytes()[0] == 127 ? StandIn.OpenSocket(new IPEndPoint(aAddress, Port)) : null;
			mySocket = s;
			Address = aAddress;
			if (s == null)
				Log("not on loopback: unreachable here");
			else
				StandIn.Listen(s, delegate(byte[] aData, IPEndPoint aSender) { Receive(aData, aSender, false); });
		}

		public void Close()
		{
			Socket s = mySocket;
			mySocket = null;
			if (s != null)
				s.Close();
		}

		public void Send(byte[] aData, IPEndPoint aTarget)
		{
			Socket s = mySocket;
			if (s != null && aTarget.Address.GetAddressBytes()[0] == 127)
				s.SendTo(aData, aTarget);
		}

		void Log(string aText)
		{
			Console.WriteLine("{0}: {1}", Address, aText);
		}

		#endregion

		/// <summary>
		/// A request from aSender, to the device's own address or (aBroadcast) to the broadcast address.
		/// </summary>
		public void Receive(byte[] aRequest, IPEndPoint aSender, bool aBroadcast)
		{
			if (aRequest.Length == 0 || aSender.Address.GetAddressBytes()[0] != 127)
				return;
			byte[] answer = null;
			lock (this)
			{
				if (!aBroadcast)
					LastHost = new IPEndPoint(aSender.Address, Port);
				if ((aRequest[0] & 0x80) != 0)
				{
					try
					{
						answer = Common((CommonCommand)aRequest[0], aRequest, aSender, aBroadcast);
					}
					catch (ArgumentException)	// shorter than its struct
					{
						answer = Response((CommonCommand)aRequest[0], mimeRiaErrors.ERR_INVALID_232MSG);
					}
				}
				else if (Mode != null && !aBroadcast)
					answer = Mode.Handle(this, aRequest, aSender);
			}
			if (answer != null)
				Send(answer, aSender);
		}

		#region Common protocol

		byte[] Common(CommonCommand aCommand, byte[] aRequest, IPEndPoint aSender, bool aBroadcast)
		{
			switch (aCommand)
			{
				case CommonCommand.Version_Req:
					return VersionResponse();
				case CommonCommand.MAC_Set:
				{
					Common_Addr_Set_T set = (Common_Addr_Set_T)Convert.ToObject(aRequest, typeof(Common_Addr_Set_T));
					if (!((IPAddress)set.ClientIP).Equals(Address))
						return null;
					MAC = set.ClientMAC.mac;
					Log("MAC set to " + new MACAddrT(MAC));
					return Response(aCommand, mimeRiaErrors.ERR_None);
				}
				case CommonCommand.IP_Set:
				{
					Common_Addr_Set_14_T set = (Common_Addr_Set_14_T)Convert.ToObject(aRequest, typeof(Common_Addr_Set_14_T));
					if (Convert.MAC(set.ClientMAC.mac) != Convert.MAC(MAC))
						return null;
					SubnetMask = (IPAddress)set.SubnetMaskIP;
					Gateway = (IPAddress)set.GatewayIP;
					Log(string.Format("address set to {0} mask {1} gateway {2}", set.ClientIP, SubnetMask, Gateway));
					Bind((IPAddress)set.ClientIP);
					// announces itself from the new address
					return VersionResponse();
				}
				case CommonCommand.SetTime_Req:
				{
					Common_SetTime_T set = (Common_SetTime_T)Convert.ToObject(aRequest, typeof(Common_SetTime_T));
					DateTime time = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(set.TheTime);
					ClockOffset = time - DateTime.UtcNow;
					if (!TimeSet)
						Log("time set to " + time.ToString("u"));
					TimeSet = true;
					return Response(aCommand, mimeRiaErrors.ERR_None);
				}
			}
			if (aBroadcast)
				return null;
			switch (aCommand)
			{
				case CommonCommand.Echo_Req:
				{
					Common_Ping_T ping = (Common_Ping_T)Convert.ToObject(aRequest, typeof(Common_Ping_T));
					return Response(aCommand, ping.Magic == MAGIC_MIMERIA ? mimeRiaErrors.ERR_None : mimeRiaErrors.ERR_INVALID_232MSG);
				}
				case CommonCommand.Passwort_Auth:
				{
					Common_Password_Auth_T auth = (Common_Password_Auth_T)Convert.ToObject(aRequest, typeof(Common_Password_Auth_T));
					return Response(aCommand, IsPassword(auth.Password) ? mimeRiaErrors.ERR_None : mimeRiaErrors.ERR_WRONGPASSWORD);
				}
				case CommonCommand.Passwort_Set:
				{
					Common_Password_Set_T set = (Common_Password_Set_T)Convert.ToObject(aRequest, typeof(Common_Password_Set_T));
					if (!IsPassword(set.OldPassword))
						return Response(aCommand, mimeRiaErrors.ERR_WRONGPASSWORD);
					Password = mimeRiaPassword.Decode(set.NewPassword);
					Log("password set");
					return Response(aCommand, mimeRiaErrors.ERR_None);
				}
				case CommonCommand.Name_Set:
				{
					Common_Name_Set_T set = (Common_Name_Set_T)Convert.ToObject(aRequest, typeof(Common_Name_Set_T));
					Name = set.Name;
					Log("name set to '" + Name + "'");
					return Response(aCommand, mimeRiaErrors.ERR_None);
				}
				case CommonCommand.Firmware_Upload:
					return FirmwareBlock(aRequest);
				default:
					return Response(aCommand, mimeRiaErrors.ERR_INVALID_232MSG);
			}
		}

		/// <summary>
		/// The password check of login, password change and the serial side's open (both modes).
		/// </summary>
		public bool IsPassword(string aEncoded)
		{
			return mimeRiaPassword.Decode(aEncoded ?? "").ToUpper() == Password.ToUpper();
		}

		/// <summary>
		/// One block of a firmware upload: its sum and the running sum over all blocks must be the
		/// host's BlockCRC and TotalCRC (sums of the offset and word count bytes and the data bytes).
		/// </summary>
		byte[] FirmwareBlock(byte[] aRequest)
		{
			Common_Firmware_Upload_T block = (Common_Firmware_Upload_T)Convert.ToObject(aRequest, typeof(Common_Firmware_Upload_T));
			int header = Marshal.SizeOf(typeof(Common_Firmware_Upload_T));
			int count = block.DataCount * 2;
			if (aRequest.Length < header + count || block.Offset + block.DataCount > Flash.Length)
				return Response(CommonCommand.Firmware_Upload, mimeRiaErrors.ERR_INVALID_232MSG);
			int sum = (block.Offset & 0xff) + (block.Offset >> 8) + (block.DataCount & 0xff) + (block.DataCount >> 8);
			for (int i = 0; i < count; i++)
				sum += aRequest[header + i];
			if (block.BlockNr == 0)
				myTotalCRC = 0;
			if ((ushort)sum != block.BlockCRC || (ushort)(myTotalCRC + sum) != block.TotalCRC)
			{
				Log(string.Format("firmware block {0}: CRC wrong", block.BlockNr));
				return Response(CommonCommand.Firmware_Upload, mimeRiaErrors.ERR_FIRMWARE_UPLOAD_CRC);
			}
			myTotalCRC = (ushort)(myTotalCRC + sum);
			for (int i = 0; i < block.DataCount; i++)
				Flash[block.Offset + i] = BitConverter.ToUInt16(aRequest, header + 2 * i);
			if (block.BlockNr == 0)
				Log("firmware upload started");
			if (block.BlockNr == block.TotalBlockNr)
			{
				FirmwareUploads++;
				Log(string.Format("firmware upload complete: {0} blocks, total CRC 0x{1:X4}", block.TotalBlockNr + 1, myTotalCRC));
			}
			return Response(CommonCommand.Firmware_Upload, mimeRiaErrors.ERR_None);
		}

		public byte[] VersionResponse()
		{
			Common_Version_Response_14_T resp = new Common_Version_Response_14_T();
			resp.Command = (byte)CommonCommand.Version_Resp;
			resp.CommonVersion = (byte)CommonVersion.Version;
			resp.DeviceType = (byte)Type;
			resp.Version = Version;
			resp.Revision = Revision;
			resp.State = (byte)(InUse ? 0x01 : 0x00);
			resp.Name = Name;
			resp.Password = mimeRiaPassword.Encode(Password.ToUpper());
			resp.MAC = MAC;
			resp.CPU_ID = CPU_ID;
			resp.SubnetMaskIP = new IPAddrT(SubnetMask);
			resp.GatewayIP = new IPAddrT(Gateway);
			return Convert.ToArray(resp);
		}

		public static byte[] Response(CommonCommand aRequest, mimeRiaErrors aResult)
		{
			Common_Response_T resp = new Common_Response_T();
			resp.Command = (byte)CommonCommand.Response;
			resp.CommonVersion = (byte)CommonVersion.Version;
			resp.RequestCommand = (byte)aRequest;
			resp.Result = (byte)aResult;
			return Convert.ToArray(resp);
		}

		/// <summary>
		/// Sends an error report (up to 7 codes) from the device's socket, as the devices do on their own.
		/// </summary>
		public void SendError(IPEndPoint aTarget, params mimeRiaErrors[] aErrors)
		{
			Common_Error_T error = new Common_Error_T();
			error.Command = (byte)CommonCommand.Error;
			error.CommonVersion = (byte)CommonVersion.Version;
			error.DeviceType = (byte)Type;
			error.Version = Version;
			error.ErrorCount = (byte)Math.Min(aErrors.Length, 7);
			error.Error = new byte[7];
			for (int i = 0; i < error.ErrorCount; i++)
				error.Error[i] = (byte)aErrors[i];
			Send(Convert.ToArray(error), aTarget);
			Log(string.Format("error report {0} sent to {1}", string.Join(",", aErrors), aTarget));
		}

		#endregion

		public override string ToString()
		{
			return string.Format("{0} {1} '{2}' V{3}.{4} MAC {5} CPU 0x{6:X4} mask {7} gateway {8}{9}", Address, Type, Name,
				Version, Revision, new MACAddrT(MAC), CPU_ID, SubnetMask, Gateway, Password == "" ? "" : " password set");
		}
	}
}
