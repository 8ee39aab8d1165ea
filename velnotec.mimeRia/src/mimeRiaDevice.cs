/*
 * Models one networked device that is reached by request/response messages on port 3497, and holds
 * its identity, network settings and login state. Each constructor loads the shared table of
 * device type names from the registry and sets Address, which also sets the inherited
 * TargetEndpoint. It then fills the fields from a version response and pings the device. The
 * RefreshVersionInformation overloads copy a response into the fields, set Modified, and log in
 * automatically when a changed device has an empty password. The command methods each build a
 * protocol struct, serialize it with Convert.ToArray, send it, and validate the reply with
 * CheckAnswer, reporting failures through mimeRiaMessages. MimeRiaErrorMessages turns numeric
 * device error codes into text.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Management;

namespace velnotec.mimeRia
{
	#region mimeRiaDevice

	public class mimeRiaDevice : SyncSocket
	{
		/// <summary>
		/// Registry path under HKEY_LOCAL_MACHINE holding the display names of device types. Each
		/// value name is a device type number as a decimal string, because DeviceTypeName looks
		/// entries up with Convert.ToString((int)DeviceType).
		/// </summary>
		private const string KEY_DEVICETYPENAMES = @"SOFTWARE\velnotec GmbH\mimeRia\DeviceTypeNames";

        /// <summary>
        /// Shared by every instance and filled at most once, by ReadDeviceTypeNames, under a lock
        /// on the table itself. Keys are decimal type numbers and values are trimmed display names.
        /// </summary>
        public static Hashtable myDeviceTypeNames = new Hashtable();

        /// <summary>
        /// Sent in the Magic field of the echo request built by Ping.
        /// </summary>
        const uint MAGIC_MIMERIA = 0xABADABA1;
        const uint MAGIC_SIEMENS_MODEM = 0xABAD;

        /// <summary>
        /// Command byte of the address-set message that SetIP broadcasts.
        /// </summary>
        private const byte COMMAND_COMMON_ADDR_SET_14 = (byte)CommonCommand.IP_Set;

		public DeviceType_T DeviceType;
		public string Name;
		public int Version = 0;
		public int Revision = 0;
		public bool StateInUse = false;
		/// <summary>
		/// Derived from the MAC address by Convert.MAC on every refresh, and used as the hash code.
		/// </summary>
		public ulong ID = 0;
		/// <summary>
		/// Remains 0 after a refresh from the oldest response layout. UploadFirmware masks it with
		/// 0xFFE0 for compatibility checks, and DeviceTypeName compares it with 0xABBA.
		/// </summary>
		public UInt32 CPU_ID = 0;
		/// <summary>
		/// Maintained by Ping, which logs only when the value changes.
		/// </summary>
		public bool Alive = false;
		/// <summary>
		/// Only read here by ToString.
		/// </summary>
		public bool BroadcastAnswer = false;
		/// <summary>
		/// Set to true by Login and never reset in this class.
		/// </summary>
		public bool LoggedIn = false;

        /// <summary>
        /// Gibt an, ob in diese Instanz nach dem Anlegen noch Änderungen eingeflossen sind (z.B. Login)
        /// </summary>
        public bool Modified;

        /// <summary>
        /// Gibt an, ob diese Instanz Subnetzte und Gateways akzeptiert.
        /// </summary>
        public bool SupportsSubnet;

		#region Address

        private IPAddress myAddress = IPAddress.Parse("0.0.0.0");
		public IPAddress Address
		{
			get
			{
				return this.myAddress;
			}
			// Every assignment also rebuilds the inherited TargetEndpoint on port 3497, so
			// TargetEndpoint and Address stay in step.
			set
			{
				this.myAddress= value;
				this.TargetEndpoint = new IPEndPoint(value,3497);
			}
		}

		#endregion
		/// <summary>
		/// Six zero bytes until a version response overwrites mac.
		/// </summary>
		public MACAddrT MAC = new MACAddrT(new byte[0x06]);

		/// <summary>
		/// Holds the decoded password from the last version response, upper-cased, and Login
		/// compares against it.
		/// </summary>
		public string Password = "";
		/// <summary>
		/// Cleared when a modified refresh finds an empty device password, or when SetPassword sets
		/// an empty one.
		/// </summary>
		public bool PasswordRequired = true;
		
		public IPAddress SubnetMask = IPAddress.Parse("0.0.0.0");
		
		public IPAddress Gateway = IPAddress.Parse("0.0.0.0");

		/// <summary>
		/// Reads the reply's leading bytes as Common_Response_T. It throws when RequestCommand does
		/// not echo LastCommand, or when Result is not ERR_None. The callers catch this exception
		/// and report the failure.
		/// </summary>
		public static void CheckAnswer(byte[] RecvData, CommonCommand LastCommand)
		{
			Common_Response_T Response = (Common_Response_T)Convert.ToObject(RecvData, typeof(Common_Response_T));
			if(Response.RequestCommand != (byte)LastCommand)
				throw new Exception(String.Format("Invalid answer from device: Received: {0}, expected: {1}",Response.RequestCommand, LastCommand));

			if(Response.Result != (byte)mimeRiaErrors.ERR_None)
			{
				string ErrorMessage = "Unknown error from device";
				// A code below ERR_MAX is shown by its enum member name. Any higher code, for
				// example one equal to ERR_MAX, falls back to the generic text.
				if(Response.Result < (int)mimeRiaErrors.ERR_MAX)
					ErrorMessage = ((mimeRiaErrors)Response.Result).ToString();
				throw new Exception(String.Format("Device answered with '{0}'", ErrorMessage));

			}
		}

		#region Device
        /// <summary>
        /// Reads device types from the registry
        /// </summary>
		private void ReadDeviceTypeNames()
		{
            // The lock and the Count check together make only the first caller read the registry.
            // Later instances reuse the table.
            lock (mimeRiaDevice.myDeviceTypeNames)
            {
                if (mimeRiaDevice.myDeviceTypeNames.Count == 0)
                {
                    RegistryKey rk = Registry.LocalMachine.OpenSubKey(mimeRiaDevice.KEY_DEVICETYPENAMES);
                    // When the key is missing the table stays empty, so each new instance tries
                    // again, and DeviceTypeName falls back to the enum name meanwhile.
                    if (rk == null)
                        return;
                    string[] names = rk.GetValueNames();
                    foreach (string name in names)
                    {
                        string value = rk.GetValue(name).ToString().Trim();

                        mimeRiaDevice.myDeviceTypeNames[name] = value;
                    }
                    rk.Close();
                }
            }
		}
		#endregion

		/// <summary>
		/// Casting to object avoids calling this operator recursively. Two nulls are equal, and
		/// exactly one null is unequal.
		/// </summary>
		public static bool operator ==(mimeRiaDevice Dev1, mimeRiaDevice Dev2)
		{
			if ((object)Dev1 == null && (object)Dev2 == null)
				return true;
			if ((object)Dev1 == null || (object)Dev2 == null)
				return false;
			return Dev1.Equals(Dev2);
		}

		/// <summary>
		/// Mirrors operator == case by case, with every result inverted.
		/// </summary>
		public static bool operator !=(mimeRiaDevice Dev1, mimeRiaDevice Dev2)
		{
			if ((object)Dev1 == null && (object)Dev2 == null)
				return false;
			if ((object)Dev1 == null || (object)Dev2 == null)
				return true;
			return !Dev1.Equals(Dev2);
		}

		/// <summary>
		/// Compares only type, name, version, revision, address and MAC. ID, CPU_ID, password,
		/// state and subnet fields are ignored. An argument of another runtime type throws an
		/// exception instead of returning false.
		/// </summary>
		public override bool Equals(object o)
		{
			if (o == null)
				return false;
			if (o.GetType() != this.GetType())
				throw new Exception("invalid type: " + o.GetType().ToString() + " AND " + this.GetType().ToString());

			mimeRiaDevice other = (mimeRiaDevice)o;
			if (other.DeviceType == this.DeviceType
				&& other.Name == this.Name
				&& other.Version == this.Version
				&& other.Revision == this.Revision
				&& other.myAddress.Equals(this.myAddress)
				&& Convert.MAC(other.MAC.mac) == Convert.MAC(this.MAC.mac))
				return true;
			return false;
		}

		/// <summary>
		/// ID comes from the MAC, so devices with equal MACs get equal hash codes. The cast keeps
		/// the low 32 bits of the ulong in the default unchecked context.
		/// </summary>
		public override int GetHashCode()
		{
			return (int)this.ID;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(this.Address.ToString());
			sb.Append(" " + this.Name);
			sb.Append(" V" + this.Version + "." + this.Revision);
			sb.Append(" use" + (this.StateInUse ? 'Y' : 'N'));
			sb.Append(" alive" + (this.Alive ? 'Y' : 'N'));
			sb.Append(" bca" + (this.BroadcastAnswer ? 'Y' : 'N'));
			sb.Append(" MAC " + this.MAC);
			return sb.ToString();
		}

		#region Thread Communication
		/// <summary>
		/// Queries the device synchronously. A missing or unusable reply becomes an exception, and
		/// socket errors propagate from RefreshVersionInformation.
		/// </summary>
		public mimeRiaDevice(IPAddress DeviceAddress)
		{
			ReadDeviceTypeNames();
			this.Address = DeviceAddress;
			if(RefreshVersionInformation()== false)
				throw new Exception("Cannot receive version information from " + DeviceAddress.ToString());
		}

        /// <summary>
        /// Builds the instance from a version response that has already been received. Ping returns
        /// false rather than throwing, so an unreachable device still yields an instance, with
        /// Alive false.
        /// </summary>
        public mimeRiaDevice(IPAddress DeviceAddress, Common_Version_Response_T Resp)
        {
			ReadDeviceTypeNames();
            this.Address = DeviceAddress;
			this.RefreshVersionInformation(DeviceAddress, Resp);
            this.Ping();
        }

		/// <summary>
		/// Same sequence as the constructor above, but for the _4 response layout.
		/// </summary>
		public mimeRiaDevice(IPAddress DeviceAddress, Common_Version_Response_4_T Resp)
		{
			ReadDeviceTypeNames();
			this.Address = DeviceAddress;
			this.RefreshVersionInformation(DeviceAddress, Resp);
			this.Ping();
		}

		/// <summary>
		/// Same sequence as the constructor above, but for the _14 response layout.
		/// </summary>
		public mimeRiaDevice(IPAddress DeviceAddress, Common_Version_Response_14_T Resp)
		{
			ReadDeviceTypeNames();
			this.Address = DeviceAddress;
			this.RefreshVersionInformation(DeviceAddress, Resp);
			this.Ping();
		}
		
		
		/// <summary>
		/// Sends Version_Req on a separate SyncSocket with a 5000 ms timeout. It decodes the reply
		/// as the _14 layout when the reply is long enough for it, otherwise as the _4 layout, and
		/// then pings the device. It returns false for an empty reply, a reply too short for either
		/// layout, or a first byte other than Version_Resp. Exceptions are logged and rethrown, and
		/// the socket is closed in every case.
		/// </summary>
		public bool RefreshVersionInformation()
		{
			Common_Request_T req;
			
			req = new Common_Request_T();
			SyncSocket s = new SyncSocket(new IPEndPoint(this.Address,3497));
			try
			{
				req.Command = (byte)CommonCommand.Version_Req;
				req.CommonVersion = (byte)CommonVersion.Version;
				byte[] RecvData = s.SendMessage(Convert.ToArray(req), 5000);

                // The _14 layout is checked first, so a reply long enough for it is never decoded
                // with the _4 layout.
                if (RecvData.Length >= Marshal.SizeOf(typeof(Common_Version_Response_14_T)) && RecvData[0] == (byte)CommonCommand.Version_Resp)
                {
					byte[] recv = new byte[Marshal.SizeOf(typeof(Common_Version_Response_14_T))];
					Array.Clear(recv, 0, recv.Length);
					// Copies exactly the struct size, dropping any trailing bytes, so that
					// Convert.ToObject receives a buffer matching the layout.
					Array.Copy(RecvData, 0, recv, 0, recv.Length);
					Common_Version_Response_14_T resp = (Common_Version_Response_14_T)Convert.ToObject(recv, typeof(Common_Version_Response_14_T));

					RefreshVersionInformation(this.Address, resp);
				}
				else if(RecvData.Length >= Marshal.SizeOf(typeof(Common_Version_Response_4_T)) && RecvData[0] == (byte)CommonCommand.Version_Resp)
				{
					byte[] recv = new byte[Marshal.SizeOf(typeof(Common_Version_Response_4_T))];
					Array.Clear(recv, 0, recv.Length);
					Array.Copy(RecvData, 0, recv, 0, recv.Length);
					Common_Version_Response_4_T resp = (Common_Version_Response_4_T)Convert.ToObject(recv, typeof(Common_Version_Response_4_T));

					RefreshVersionInformation(this.Address, resp);
				}
				else if(RecvData.Length == 0)
				{
					// Only an empty reply is logged as unreachable. The final else rejects
					// malformed replies silently.
					Trace.WriteLine(String.Format("mimeRia Config: {0, -10} device is not reachable",this.Address.ToString()));
					return false;
				}
				else
					return false;
			}
			catch(Exception e)
			{
				mimeRiaMessages.Log(e);
				throw e;
			}
			finally
			{
				s.Close();
			}
	

		// Runs after the socket is closed. Its result only updates Alive and does not affect the
		// return value.
		this.Ping();
		return true;

		}

        /// <summary>
        /// Checks if the device entity differs from the description over the ethernet device.
        /// </summary>
        /// <param name="DeviceAddress">Ip - Address of the device</param>
        /// <param name="Resp">Answer structure from the ethernet device</param>
        public bool RefreshVersionInformation(IPAddress DeviceAddress, Common_Version_Response_14_T Resp)
        {
            this.Modified = !this.Gateway.Equals((IPAddress)Resp.GatewayIP) || !this.SubnetMask.Equals((IPAddress)Resp.SubnetMaskIP);
            // Compares every stored field with the response before any field is overwritten. On a
            // newly built instance Name is still null, so any non-null response name makes
            // Modified true. Passwords are compared after decoding and upper-casing.
            this.Modified = ((int)this.DeviceType != Resp.DeviceType)
                     || (this.Address.ToString() != DeviceAddress.ToString())
                     || (this.Name != Resp.Name)
                     || (this.Version != Resp.Version)
                     || (this.Revision != Resp.Revision)
                     || (this.CPU_ID != Resp.CPU_ID)
                     || (!this.Gateway.Equals((IPAddress)Resp.GatewayIP))
                     || (!this.SubnetMask.Equals((IPAddress)Resp.SubnetMaskIP))
                     || (this.StateInUse != ((Resp.State & 0x01) == 0x01))
                     || (this.Password != mimeRiaPassword.Decode(Resp.Password).ToUpper());

			// The ID is derived from the MAC bytes, which keeps GetHashCode tied to the hardware
			// address.
			this.ID = Convert.MAC(Resp.MAC);
            this.DeviceType = (DeviceType_T)Resp.DeviceType;
            this.MAC.mac = Resp.MAC;
            this.Address = DeviceAddress;
            this.Name = Resp.Name;
            this.CPU_ID = Resp.CPU_ID;
            this.Revision = Resp.Revision;
            this.Password = mimeRiaPassword.Decode(Resp.Password).ToUpper();
            // Bit 0 of State is the in-use flag. For example, State 0x03 gives true and 0x02 gives
            // false.
            this.StateInUse = (Resp.State & 0x01) == 0x01;
            this.Version = Resp.Version;

            this.SubnetMask = (IPAddress)Resp.SubnetMaskIP;
            this.Gateway = (IPAddress)Resp.GatewayIP;

            // Only this layout carries the subnet mask and gateway, so only this overload sets
            // SupportsSubnet to true.
            this.SupportsSubnet = true;


            // With an empty device password, Login("") finds "" equal to the stored Password. It
            // therefore sends nothing and only sets LoggedIn. An unmodified refresh leaves
            // PasswordRequired as it was.
            if (this.Modified)
            {
                if (this.Password == "")
                {
                    this.Login("");
                    this.PasswordRequired = false;
                }
                else
                    this.PasswordRequired = true;
            }

            // Returns true unconditionally. Failures surface only as exceptions from the decode or
            // from Login.
            return true;
        }

        /// <summary>
        /// Checks if the device entity differs from the description over the ethernet device.
        /// </summary>
        /// <param name="DeviceAddress">Ip - Address of the device</param>
        /// <param name="Resp">Answer structure from the ethernet device</param>
        public bool RefreshVersionInformation(IPAddress DeviceAddress, Common_Version_Response_4_T Resp)
        {
            this.Modified = ((int)this.DeviceType != Resp.DeviceType)
                     || (this.Address.ToString() != DeviceAddress.ToString())
                     || (this.Name != Resp.Name)
                     || (this.Version != Resp.Version)
                     || (this.Revision != Resp.Revision)
                     || (this.CPU_ID != Resp.CPU_ID)
                     || (this.StateInUse != ((Resp.State & 0x01) == 0x01))
                     || (this.Password != mimeRiaPassword.Decode(Resp.Password).ToUpper());

            this.ID = Convert.MAC(Resp.MAC);
            this.DeviceType = (DeviceType_T)Resp.DeviceType;
            this.MAC.mac = Resp.MAC;
            this.Address = DeviceAddress;
            this.Name = Resp.Name;
            this.CPU_ID = Resp.CPU_ID;
            this.Revision = Resp.Revision;
            this.Password = mimeRiaPassword.Decode(Resp.Password).ToUpper();
            this.StateInUse = (Resp.State & 0x01) == 0x01;
            this.Version = Resp.Version;
            this.SubnetMask = IPAddress.Parse("0.0.0.0");
            this.Gateway = IPAddress.Parse("0.0.0.0");

            this.SupportsSubnet = false;

            if (this.Modified)
            {
                if (this.Password == "")
                {
                    this.Login("");
                    this.PasswordRequired = false;
                }
                else
                    this.PasswordRequired = true;
            }

            return true;
        }

        /// <summary>
        /// Checks if the device entity differs from the description over the ethernet device.
        /// </summary>
        /// <param name="DeviceAddress">Ip - Address of the device</param>
        /// <param name="Resp">Answer structure from the ethernet device</param>
        public bool RefreshVersionInformation(IPAddress DeviceAddress, Common_Version_Response_T Resp)
        {
            // The oldest layout has no CPU_ID, so CPU_ID is excluded from the change check and
            // forced to 0 below.
            this.Modified = ((int)this.DeviceType != Resp.DeviceType)
                     || (this.Address.ToString() != DeviceAddress.ToString())
                     || (this.Name != Resp.Name)
                     || (this.Version != Resp.Version)
                     || (this.Revision != Resp.Revision)
                     || (this.StateInUse != ((Resp.State & 0x01) == 0x01))
                     || (this.Password != mimeRiaPassword.Decode(Resp.Password).ToUpper());

            this.ID = Convert.MAC(Resp.MAC);
            this.DeviceType = (DeviceType_T)Resp.DeviceType;
            this.MAC.mac = Resp.MAC;
            this.Address = DeviceAddress;
            this.Name = Resp.Name;
            // With CPU_ID 0, UploadFirmware rejects PIC18F4620 and PIC18F87J60 firmware and
            // accepts firmware for any other CPU name.
            this.CPU_ID = 0;
            this.Revision = Resp.Revision;
            this.Password = mimeRiaPassword.Decode(Resp.Password).ToUpper();
            this.StateInUse = (Resp.State & 0x01) == 0x01;
            this.Version = Resp.Version;
            this.SubnetMask = IPAddress.Parse("0.0.0.0");
            this.Gateway = IPAddress.Parse("0.0.0.0");

            this.SupportsSubnet = false;

            if (this.Modified)
            {
                if (this.Password == "")
                {
                    this.Login("");
                    this.PasswordRequired = false;
                }
                else
                    this.PasswordRequired = true;
            }

            return true;
        }

		public String DeviceTypeName
		{
			get
			{
                // The type number is formatted in decimal to match the registry value names. For
                // example, type 12 looks up "12". An empty table gives the enum name. A key that
                // is absent gives "LinuxBox (12)" when CPU_ID is 0xABBA, and "unknown (12)"
                // otherwise.
                string type = System.Convert.ToString((int)DeviceType);
                if (myDeviceTypeNames.Count == 0)
                    return DeviceType.ToString();
                else if (myDeviceTypeNames.Contains(type))
                    return (string)myDeviceTypeNames[type];
                else if(this.CPU_ID == 0xABBA)
                    return String.Format("LinuxBox ({0})", type);
                else
                    return String.Format("unknown ({0})", type);
			}
		}
        
		#endregion

		/// <summary>
		/// UploadFirmware passes the zero-based block index and the block count, not byte counts,
		/// despite the parameter names.
		/// </summary>
		public delegate void FirmwareUploadProgress(int nBytes, int TotalBytes);
		public event FirmwareUploadProgress FirmwareUploadEvent;

		#region Commands

		/// <summary>
		/// Sends Echo_Req with the magic value and waits 3000 ms. An empty reply sets Alive to
		/// false without logging. An error reply makes CheckAnswer throw, which the catch handles.
		/// A log entry is written only when Alive changes.
		/// </summary>
		public bool Ping()
		{
			Common_Ping_T ping;
			
			ping = new Common_Ping_T();
			byte[] RecvData;
			SyncSocket s = new SyncSocket(new IPEndPoint(this.Address,3497));
			try
			{
				ping.Command = (byte)CommonCommand.Echo_Req;
				ping.CommonVersion = (byte)CommonVersion.Version;
				ping.Magic = MAGIC_MIMERIA;
				RecvData = s.SendMessage(Convert.ToArray(ping), 3000);
				if(RecvData.Length == 0)
				{
                    this.Alive = false;
                    s.Close();
					return false;
				}
				else
					CheckAnswer(RecvData, (CommonCommand)ping.Command);
                s.Shutdown(SocketShutdown.Both);
                s.Close();
			}
			catch(Exception e)
			{
                // Logging "Connection lost" only on the change from alive avoids repeating the
                // message for each failed ping.
                if (this.Alive)
                {
                    mimeRiaMessages.Log(this, "Ping: Connection lost." + e.Message);
                    this.Alive = false;
                }
                s.Close();
                return false;				
			}
			if (this.Alive == false)
			{
                mimeRiaMessages.Log(this, "Ping: Connection OK");
                Alive = true;
			}
			return true;
		}

		/// <summary>
		/// Sends the new MAC together with the current Address to the broadcast address on port
		/// 3497, instead of to the device's own endpoint. The reply is awaited for 4000 ms through
		/// this instance's socket and checked by CheckAnswer. The MAC field is not updated here.
		/// </summary>
		public bool SetMAC(byte[] MAC)
		{
			Common_Addr_Set_T set;
			
			set  = new Common_Addr_Set_T();
			try
			{
				set.Command = (byte)CommonCommand.MAC_Set;
				set.CommonVersion = (byte)CommonVersion.Version;
				set.ClientMAC = new MACAddrT(MAC);
				set.ClientIP = new IPAddrT(this.Address);
				byte[] RecvData = this.SendMessage(Convert.ToArray(set),new IPEndPoint(mimeRiaFinder.BroadcastAddress,3497), 4000);
				CheckAnswer(RecvData, (CommonCommand)set.Command);
			}
			catch(Exception e)
			{
				mimeRiaMessages.Log(this, new Exception("Cannot set MAC address", e));
                mimeRiaMessages.UserMessage(this, "Invalid or no answer from device");
                return false;
			}
			mimeRiaMessages.Log(this, "SetMAC: OK");
			return true;
		}


		/// <summary>
		/// Changes the IP address on the device. 
		/// </summary>
		/// <param name="ip">The new IP address</param>
		/// <param name="finder">If the device is located in the same network, the device will became a new IP address.
		/// To get a response from the device, a broadcast with subnetmask 0.0.0.0 is needed.
		/// All ethernet adapters of the computer must send such a broadcast packet
		/// </param>
		/// <returns>The Command has send to all ethernet adapters, but the answer is from the device, from an unknown ip address.
		/// This result must displayed to the user
		/// </returns>
		public bool SetIP(mimeRiaFinder finder, IPAddress ip, IPAddress SubnetMask, IPAddress Gateway)
		{
			// Uses the MAC stored from the last refresh to address the device.
			return SetIP(finder, MAC, ip, SubnetMask, Gateway);
		}

        /// <summary>
        /// Changes the IP address on the device. 
        /// </summary>
        /// <param name="ip">The new IP address</param>
        /// <param name="mac">The MAC-Address of the device whos IP address should be changed</param>
        /// <param name="finder">If the device is located in the same network, the device will became a new IP address.
        /// To get a response from the device, a broadcast with subnetmask 0.0.0.0 is needed.
        /// All ethernet adapters of the computer must send such a broadcast packet
        /// </param>
        /// <returns>The Command has send to all ethernet adapters, but the answer is from the device, from an unknown ip address.
        /// This result must displayed to the user
        /// </returns>
		public bool SetIP(mimeRiaFinder finder, MACAddrT mac, IPAddress ip, IPAddress SubnetMask, IPAddress Gateway)
		{
			// The message is broadcast through the finder and no reply is read, so true means only
			// that sending did not throw. The finder's success flag changes only the log wording.
			// Address is not updated here.
			Common_Addr_Set_14_T set;
			
			set  = new Common_Addr_Set_14_T();
			try
			{
				set.Command = COMMAND_COMMON_ADDR_SET_14;
				set.CommonVersion = (byte)CommonVersion.Version;
				set.ClientMAC = mac;
				set.ClientIP = new IPAddrT(ip);
				set.SubnetMaskIP = new IPAddrT(SubnetMask);
				set.GatewayIP =new IPAddrT(Gateway);
				bool success = finder.SendMessage(Convert.ToArray(set),new IPEndPoint(mimeRiaFinder.BroadcastAddress,3497));
				mimeRiaMessages.Log(this, String.Format("Set IP to {0} {1}", ip.ToString(), success ? "... " : "(Warning: broadcast could not be sent to all network adapters)"));
				return true;
			}
			catch(Exception e)
			{
				mimeRiaMessages.UserMessage(this, "Send IP failed"); 
				mimeRiaMessages.Log(this, new Exception(String.Format("Cannot set IP address to {0} [MAC: {1}]",ip.Address.ToString(), mac.ToString()), e));
				return false;
			}
		}

		/// <summary>
		/// Waits 6000 ms for the reply and checks it. The Name field is not changed here; a later
		/// refresh reads it back from the device.
		/// </summary>
		public bool SetName(string Name)
		{
			Common_Name_Set_T set;
			
			set  = new Common_Name_Set_T();
			try
			{
				set.Command = (byte)CommonCommand.Name_Set;
				set.CommonVersion = (byte)CommonVersion.Version;
				set.Name = Name;
				byte[] answer = this.SendMessage(Convert.ToArray(set), 6000);
				CheckAnswer(answer, (CommonCommand)set.Command);
			}
			catch(Exception e)
			{
				mimeRiaMessages.Log(this, new Exception("Cannot set name", e));
                mimeRiaMessages.UserMessage(this, "Invalid or no answer from device");
                return false;
			}
			mimeRiaMessages.Log(this, "SetName: OK");
			return true;
		}

		/// <summary>
		/// Both passwords are upper-cased before encoding, which makes them case-insensitive. On
		/// success PasswordRequired follows whether the new password is non-empty, but the Password
		/// field keeps its old value until the next refresh.
		/// </summary>
		public bool SetPassword(string aOldPassword, string aNewPassword)
		{
            Common_Password_Set_T pwd;

            pwd = new Common_Password_Set_T();
            try
            {
                pwd.Command = (byte)CommonCommand.Passwort_Set;
                pwd.CommonVersion = (byte)CommonVersion.Version;
                pwd.OldPassword = mimeRiaPassword.Encode(aOldPassword.ToUpper());
                pwd.NewPassword = mimeRiaPassword.Encode(aNewPassword.ToUpper());
                byte[] RecvData = this.SendMessage(Convert.ToArray(pwd), 6000);
                CheckAnswer(RecvData, (CommonCommand)pwd.Command);
            }
            catch (Exception e)
            {
                mimeRiaMessages.Log(this, new Exception("Cannot set password", e));
                mimeRiaMessages.UserMessage(this, "Invalid or no answer from device");
                return false;
            }
            mimeRiaMessages.Log(this, "SetPassword: OK");
            this.PasswordRequired = aNewPassword != "";
            return true;
		}

        /// <summary>
        /// Logs on to the device.
        /// </summary>
        /// <param name="aPassword">The password (case-insensitiv).</param>
        /// <returns></returns>
		public bool Login(string aPassword)
		{
            // Skips the network whenever the given password equals the stored one, ignoring case.
            // Otherwise it sends Passwort_Auth and waits 6000 ms. Any failure, including a
            // timeout, is reported to the user as "Invalid password", and LoggedIn keeps its
            // previous value.
            Common_Password_Auth_T pwd = new Common_Password_Auth_T();
            
            if (aPassword.ToUpper() != this.Password.ToUpper())
            {
                try
                {
                    pwd.Command = (byte)CommonCommand.Passwort_Auth;
                    pwd.CommonVersion = (byte)CommonVersion.Version;
                    pwd.Password = mimeRiaPassword.Encode(aPassword.ToUpper());
                    byte[] RecvData = this.SendMessage(Convert.ToArray(pwd), 6000);
                    CheckAnswer(RecvData, (CommonCommand)pwd.Command);
                }
                catch (Exception e)
                {
                    mimeRiaMessages.Log(this, new Exception("Cannot log in", e));
                    mimeRiaMessages.UserMessage(this, "Invalid password");
                    return false;
                }
            }
			mimeRiaMessages.Log(this, "Login: OK");
			this.LoggedIn = true;
			return true;
		}

		/// <summary>
		/// Loads the firmware file, checks it against CPU_ID, and sends each block in order on one
		/// socket, waiting 4000 ms for each acknowledgement. Any failure, including a compatibility
		/// mismatch, is logged and rethrown, so the method never returns false.
		/// </summary>
		public bool UploadFirmware(string FileName)
		{
			SyncSocket s = new SyncSocket(new IPEndPoint(Address,3497));
			try
			{
				Common_Firmware_Upload_T UploadBlock;
				
				UploadBlock = new Common_Firmware_Upload_T();
				
				mimeRiaFirmware fw = new mimeRiaFirmware();
				fw.Load(FileName);
				// The mask clears the low 5 bits of CPU_ID. For example, 0x1F63 & 0xFFE0 = 0x1F60,
				// so only PIC18F87J60 firmware is accepted for that device. A masked value of
				// 0xC00 is required for PIC18F4620 firmware.
				if (fw.CPU == "PIC18F4620" && (this.CPU_ID & 0xFFE0) != 0xC00)
					throw new Exception("This firmware is not compatible with your device.");

                if (fw.CPU == "PIC18F87J60" && (this.CPU_ID & 0xFFE0) != 0x1F60)
                    throw new Exception("This firmware is not compatible with your device.");

                if ( fw.CPU != "PIC18F87J60" && (this.CPU_ID & 0xFFE0) == 0x1F60)
                    throw new Exception("This firmware is not compatible with your device.");

				UploadBlock.Command = (byte)CommonCommand.Firmware_Upload;
				UploadBlock.CommonVersion = (byte)CommonVersion.Version;
                
				for (int BlockNr = 0; BlockNr < fw.Blocks.Length; BlockNr++)
				{
					FirmwareBlock FwBlock = fw.Blocks[BlockNr];
					
					if (this.FirmwareUploadEvent != null)
						this.FirmwareUploadEvent(BlockNr, fw.Blocks.Length);
					// The same struct is reused for every block, so each per-block field is set
					// again on every pass.
					UploadBlock.Offset = FwBlock.Offset;
					UploadBlock.BlockCRC = FwBlock.BlockCRC;
					UploadBlock.TotalCRC = FwBlock.TotalCRC;
					// Block numbers travel as bytes, and TotalBlockNr is the last index. For
					// example, three blocks are sent as 0, 1 and 2, each with TotalBlockNr 2.
					UploadBlock.BlockNr = (byte)BlockNr;
					UploadBlock.TotalBlockNr = (byte)(fw.Blocks.Length - 1);
					UploadBlock.Result = 0;
                    // Half the byte length, for example 64 data bytes give 32. Integer division
                    // drops an odd final byte from the count.
                    UploadBlock.DataCount = (UInt16)(FwBlock.Data.Length / 2);
                    
					byte[] message = Convert.ToArray(UploadBlock);
					// The serialized header is followed directly by the raw block bytes in one
					// message.
					byte[] data = new byte[message.Length + FwBlock.Data.Length];
					message.CopyTo(data, 0);
					Array.Copy(FwBlock.Data, 0, data, message.Length, FwBlock.Data.Length);

                    byte[] answer = s.SendMessage(data, 4000);

                    // A rejected block throws here and stops the upload. Blocks after it are not
                    // sent.
                    CheckAnswer(answer, (CommonCommand)UploadBlock.Command);
                }
			}
			catch(Exception e)
			{
				mimeRiaMessages.Log(this, new Exception("Cannot upload firmware",e));
				throw e;
			}
			finally
			{
				s.Close();
			}
			return true;
		}

        #endregion Commands

	}
	

	#endregion

	#region mimeRiaErrors

	public class MimeRiaErrorMessages
	{
		/// <summary>
		/// Uses the error code directly as an index into Messages, so a code outside the array
		/// throws IndexOutOfRangeException.
		/// </summary>
		public static string GetMessage(mimeRiaErrors aMessage)
		{
			return Messages[(int)aMessage];
		}

        /// <summary>
        /// Returns ErrorCount entries. Any position beyond the Error array yields "???". For
        /// example, an ErrorCount of 3 with two stored codes gives two messages followed by "???".
        /// </summary>
        public static string[] GetAllMessage(Common_Error_T Error)
        {
            string[] result = new string[Error.ErrorCount];

            for (int i = 0; i < Error.ErrorCount; i++)
                result[i] = (i < Error.Error.Length) ? GetMessage((mimeRiaErrors)Error.Error[i]) : "???";

            return result;
        }

		/// <summary>
		/// The array index is the error code, as the trailing comments show. Entries reading "Free
		/// for further Errors" keep the indices of the later codes in place.
		/// </summary>
		public static string[] Messages = new string[]
			{ 
			"There is no Error"			,					//	0
			"UART: Receive data via UART while no CTS"			,	//	1
			"The RxD Buffer in Internal RAM has been overrun, loss data",		//	2
			"The TxD Buffer in External RAM has been overrun, loss data",		//	3
			"The NIC receive buffer has been overrun, loss data",				//	4
			"Setup: Wrong Baudrate",											//	5
			"Setup: Wrong Parity",												//	6
			"Setup: Wrong DATABITS",											//	7
			"Setup: Wrong Timeout",												//	8
			"UART: The Overrun Error bit is set",								//	9
			"UART: The Framing Error bit is set",								//	10
			"UART: The received Parity bit is wrong",							//	11
			"Invalid Ethernet Command from PC is received",						//	12
			"The Port is already open - Access Denied",							//	13
			"TXD: The ring Buffer is out of synchronization",					//	14
			"RXD: The ring Buffer is out of synchronization",					//	15
			"RXD: No Response from the Server, reset the Buffer",				//	16
			"The Firmware Upload CRC is wrong, the process is breaking off",	//	17
			"Internal Error in NIC DMA",										//	18
			"The UART parameter 'Stop Bits' has wrong value",					//	19
			"Reset because WatchDog Time out",									//	20
			"UDP CRC is wrong",													//	21
			"Ethernet frame is to long",										//	22
			"External RAM for IP-Packets is full from the Ethernet side",		//	23
			"External RAM for IP-Packets is full from the PPP side",			//	24
			"Invalid PPP Message reveiced. Discarded",							//	25
			"No Answer for LCP Echo-Request",									//	26
			"Device BOOT",														//	27
			"Wrong PPP CRC received",											//	28
			"The PPP-LCP protocol is Up",										//	29
			"The Link (PPP-LCP) connection is closed",							//	30
			"The PPP-IPCP protocol is Up",										//	31
			"The PPP-IPCP protocol is Down",									//	32
			"The Config data in EEPROM isn't correct. Use Default",				//	33
			"The reason for the processor Reset was Watchdog Time Out",			//	34
			"The reason for the processor Reset was Normal Power Up",			//	35
			"The reason for the processor Reset was from SLEEP",				//	36
			"The reason for the processor Reset was from Brown Out",			//	37
			"The Password is wrong",											//	38
			"The DCF77 signal has good quality",								//	39
			"The DCF77 antenna is disconnected or the signal's quality is bad",	//	40
			"The connection with the GPS Receiver is established",				//	41
			"The GPS Receiver is disconnected",									//	42
			"The SNTP Server is synchronized",									//	43
			"The SNTP Server isn't synchronized",								//	44
			"The size of received PPPoE packet is too-long, more of 1494 Bytes",//	45
			"The Access Concentrator would create too-long PPPoE packet, more of 1494 Bytes",//	46
			"Ignore PADI packet, It don't come from a unicast address",			//  47
			"The Host sends a PADO packet without Service-Name TAG",			//	48
			"The Host sends a PADO packet with invalid Service-Name TAG",		//	49
			"The Modem is disconnected",										//	50
            "The NIC (RTL8019) is set to half duplex mode",                     //  51
            "The NIC (RTL8019) is set to full duplex mode",                     //  52
            "System error when changing host password.",                        //  53
            "System error when changing subnet mask.",                          //  54
            "System error when changing gateway.",                              //  55
            "NTP daemon cannot restart.",                                       //  56
            "System error when updating the system configuration for next boot",//  57
            "System error when reading NTP parameters from filesystem.",        //  58
            "System error when writing NTP parameters to filesystem.",          //  59
            "Cannot connect to the MySQL database.",                            //  60
            "Error when reading the digital parameters out of the MySQL database.",//  61
            "Error when writing the digital parameters into the MySQL database.",// 62
            "Error when reading the analog parameters out of the MySQL database.",//63
            "Error when writing the analog parameters into the MySQL database.",  // 64
            "CAN Driver finished with Error",                                   // 65
            "CAN Driver-Init finished with Error",                              // 66
            "MySQL Client - Query failed",                                      // 67
            "MySQL Client connected to the Server",                             // 68
            "MySQL Client disconnected from the Server",                        // 69
            "Shutdown with 'Ctrl+C'",                                           // 70
            "MySQL config Table is corrupted",                                  // 71
            "MySQL events Table is corrupted",                                  // 72
            "MySQL messages Table is corrupted",                                // 73
            "MySQL configAnalog Table is corrupted",                            // 74
            "Free for further Errors",                                          // 75
            "Free for further Errors",                                          // 76
            "Free for further Errors",                                          // 77
            "Free for further Errors",                                          // 78
            "Free for further Errors",                                          // 79
            "Free for further Errors",                                          // 80
            "Free for further Errors",                                          // 81
            "Free for further Errors",                                          // 82
            "Free for further Errors",                                          // 83
            "Free for further Errors",                                          // 84
            "Socket is not available",                                          // 85
            "On TelNet Connection is closed",                                   // 86
            "Free for further Errors",                                          // 87
            "Free for further Errors",                                          // 88
            "Free for further Errors",                                          // 89
            "Free for further Errors",                                          // 90
            "Free for further Errors",                                          // 91
			};
	}

	#endregion

}
