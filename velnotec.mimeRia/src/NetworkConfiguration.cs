using System;
using System.Net;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Management;

namespace velnotec.mimeRia {
	/// <summary>
	/// NetworkConfiguration provides access to the IP configuration
	/// parameters for the computer on which the program is currently running.
	/// </summary>
	public class NetworkConfiguration {
		#region Fields
		static ArrayList _settings;
		static readonly object _threadLock = new object();
		#endregion

		#region Constructors
		static NetworkConfiguration() {
		}
		#endregion

		/// <summary>
		/// returns an ArrayList containing all the IP addresses for the local
		/// system
		/// </summary>
		/// <returns>an ArrayList of the non-loopback IP addresses</returns>
		public static ArrayList GetIPAddressList() {
			ArrayList arl = new ArrayList();
			try {
				string hname = Dns.GetHostName();
				IPHostEntry iphe = Dns.GetHostEntry(hname);
				IPHostEntry iphel = Dns.GetHostEntry("");   //Locahost.
				IPAddress[] ipl = iphel.AddressList;
				ipl = Dns.GetHostAddresses(hname);
				// Only loopback addresses are dropped, so the list may mix IPv4 and IPv6. On an
				// exception the error is logged and whatever was collected is returned.
				for (int j = 0; j < ipl.Length; j++) {
					if (!IPAddress.IsLoopback(ipl[j])) {
						arl.Add(ipl[j]);
					}
				}
			}
			catch (Exception ex) {
				mimeRiaMessages.Log(ex);
			}
			return arl;
		}


		/// <summary>
		/// returns the domain name that this computer is a part of
		/// </summary>
		public static string GetLocalDomainName() {
			IPHelperAPI.FIXED_INFO fi = new IPHelperAPI.FIXED_INFO();
			// An empty string is returned when the native call fails.
			if (IPHelperAPI.GetNetworkParams(ref fi) != IPHelperAPI.NO_ERROR) {
				return "";
			}
			return fi.domainName;
		}

		/// <summary>
		/// returns a list (an ArrayList) containing all the DNS servers
		/// in use for all the adapters
		/// </summary>
		public static ArrayList GetDNSServers() {
			// The lock is taken before the lazy load, so only one thread builds the cache. Monitor
			// is reentrant, so RefreshTCPIPSettingCache can take the same lock again from here.
			Monitor.Enter(_threadLock);
			try {
				if (_settings == null) {
					RefreshTCPIPSettingCache();
				}
				ArrayList al = new ArrayList();
				// DNS servers of all adapters are appended in adapter order. Duplicates are kept,
				// and adapters without a list are skipped.
				foreach (AdapterTCPIPSettings settingsRow in _settings) {
					if (settingsRow._dnsServers != null) {
						foreach (IPAddress ip in settingsRow._dnsServers) {
							al.Add(ip);
						}
					}
				}
				return al;
			}
			finally {
				Monitor.Exit(_threadLock);
			}
		}

		/// <summary>
		/// forces a reload (i.e. this method enumerates the computer's 
		/// network adapters once again)
		/// </summary>
		public static void RefreshTCPIPSettingCache() {
			Monitor.Enter(_threadLock);
			try {
				_settings = GetTCPIPSettings();
			}
			finally {
				Monitor.Exit(_threadLock);
			}
		}

		/// <summary>
		/// returns an ArrayList containing the TCP IP settings. Each element
		/// of the ArrayList is an TCPIPSettings structure containing the
		/// TCP IP configuration settings of an adapter
		/// </summary>
		public static ArrayList GetTCPIPSettings() {
			// Never returns null: a WMI failure is traced and the empty list is returned.
			ArrayList settings = new ArrayList();
			try {
				settings = GetTCPIPSettings_WMI();
				Trace.WriteLine(string.Format("mimeRia Config: {0} network adapter found [WMI]", settings.Count));
				return settings;
			}
			catch (Exception ex) {
				Trace.WriteLine("mimeRia Config: get TCP/IP settings failed [" + ex.Message + "]\n" + ex);
			}
			return settings;
		}



		/// <summary>
		/// returns ArrayList containing TCP IP settings
		/// </summary>
		private static ArrayList GetTCPIPSettings_IPHLPAPI() {
			ArrayList settings = new ArrayList();
			ArrayList infos = new ArrayList();
			IPHelperAPI.FIXED_INFO fi = new IPHelperAPI.FIXED_INFO();
			if (IPHelperAPI.GetNetworkParams(ref fi) != IPHelperAPI.NO_ERROR) {
				return settings;
			}
			if (IPHelperAPI.GetAdaptersInfo(ref infos) != IPHelperAPI.NO_ERROR) {
				return settings;
			}
			// Every adapter gets the same DNS servers and domain from the global network
			// parameters, and subnets and suffix order stay null. An adapter whose conversion
			// throws is skipped.
			foreach (IPHelperAPI.IP_ADAPTER_INFO row in infos) {
				AdapterTCPIPSettings adapter = new AdapterTCPIPSettings();
				try {
					adapter._description = row.description;
					adapter._id = row.adapterName;
					adapter._dhcp = row.dhcpEnabled;
					adapter._dnsDomain = fi.domainName;
					adapter._dnsDomainSuffixSearchOrder = null;
					adapter._dnsServers = ConvertIPArrayListToIPAddressArray(fi.dnsServers);
					adapter._gateways = ConvertIPArrayListToIPAddressArray(row.gatewayList);
					adapter._ips = ConvertIPArrayListToIPAddressArray(row.ipAddressList);
					adapter._macAddress = ConvertMACAddressBytesToString(row.address);
					adapter._subnets = null;
					settings.Add(adapter);
				}
				catch (Exception ex) {
					Trace.WriteLine("mimeRia Config: GetTCPIPSettings_IPHLPAPI failed [" + ex.Message + "]\n" + ex);
				}
			}
			return settings;
		}

		/// <summary>
		/// returns ArrayList containing TCP IP settings using Windows Management
		/// Instrumentation (WMI)
		/// </summary>
		private static ArrayList GetTCPIPSettings_WMI() {
			ArrayList al = new ArrayList();
			ConnectionOptions conn_options = new ConnectionOptions();
			ManagementScope mgts = new ManagementScope(@"\root\cimv2", conn_options);
			// Only adapters with IP enabled are returned.
			ObjectQuery oq = new ObjectQuery("SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = true");
			ManagementObjectSearcher searcher = new ManagementObjectSearcher(mgts, oq);
			ManagementObjectCollection rs = searcher.Get();
			foreach (ManagementObject row in rs) {
				GetTCPIPSettings_WMI_ListAdd(row, ref al);
				row.Dispose();
			}
			rs.Dispose();
			searcher.Dispose();
			return al;
		}

		/// <summary>
		/// this method is used by the GetTCPIPSettings_WMI method to process
		/// a result row received from WMI and then store the relevant bits of data
		/// into an ArrayList that is a parameter to the method.
		/// </summary>
		private static void GetTCPIPSettings_WMI_ListAdd(ManagementObject row, ref ArrayList al) {
			AdapterTCPIPSettings adapter = new AdapterTCPIPSettings();
			try {
				adapter._description = (string)row["Description"];
				Trace.WriteLine("mimeRia Config: '" + adapter._description + "'");
				adapter._id = (string)row["SettingID"];
				adapter._macAddress = (string)row["MACAddress"];
				// Unboxing a null DHCPEnabled throws, and so does any Parse failure below. The
				// adapter is then dropped whole, because it is added only after every field has
				// converted.
				adapter._dhcp = (bool)row["DHCPEnabled"];
				adapter._dnsDomain = (string)row["DNSDomain"];
				adapter._dnsDomainSuffixSearchOrder = (string[])row["DNSDomainSuffixSearchOrder"];
				adapter._ips = ConvertStringArrayToIPAddressArray((string[])row["IPAddress"]);
				adapter._subnets = ConvertStringArrayToIPAddressArray((string[])row["IPSubnet"]);
				adapter._gateways = ConvertStringArrayToIPAddressArray((string[])row["DefaultIPGateway"]);
				adapter._dnsServers = ConvertStringArrayToIPAddressArray((string[])row["DNSServerSearchOrder"]);
				al.Add(adapter);
				Trace.WriteLine("mimeRia Config: -> " +
					TraceStringArray("IP", (string[])row["IPAddress"]) +
					TraceStringArray(" Subnet", (string[])row["IPSubnet"]) +
					TraceStringArray(" Gateway", (string[])row["DefaultIPGateway"]) +
					TraceStringArray(" DNS", (string[])row["DNSServerSearchOrder"]));
			}
			catch (Exception ex) {
				Trace.WriteLine("mimeRia Config: -> missing configuration, ignore. [" + ex.Message + "]");
			}
		}

		/// <summary>
		/// Converts a string array into a long string and returns the long
		/// string.
		/// </summary>
		private static string TraceStringArray(string name, string[] a) {
			string t = name + ": ";
			// A null array yields just the label. Null entries are skipped, and each value is
			// followed by a space.
			if (a == null) { return t; }
			foreach (string x in a) {
				if (x != null) {
					t = t + x + " ";
				}
			}
			return t;
		}

		/// <summary>
		/// converts a string array into an array of IPAddresses
		/// </summary>
		private static IPAddress[] ConvertStringArrayToIPAddressArray(string[] a) {
			// A null WMI array gives null, not an empty array. One unparsable entry throws.
			if (a == null) {
				return null;
			}
			IPAddress[] ipA = new IPAddress[a.Length];
			int j = 0;
			foreach (string address in a) {
				ipA[j++] = IPAddress.Parse(address);
			}
			return ipA;
		}

		/// <summary>
		/// converts an ArrayList of IPAddress elements into an array of
		/// IPAddress objects.
		/// </summary>
		private static IPAddress[] ConvertIPArrayListToIPAddressArray(ArrayList al) {
			// An empty list gives null, so an adapter without gateways gets _gateways null.
			if (al.Count == 0) {
				return null;
			}
			IPAddress[] a = new IPAddress[al.Count];
			int j = 0;
			foreach (IPAddress ip in al) {
				a[j++] = ip;
			}
			return a;
		}

		/// <summary>
		/// returns a MAC address in the form of a string with each column
		/// separated by a colon and each column represented by a hexadecimal 
		/// number
		/// </summary>
		private static string ConvertMACAddressBytesToString(byte[] mac) {
			// Any length other than 6 gives null. The bytes 0x00,0x1A,0x2B,0x3C,0x4D,0x5E give
			// "00:1A:2B:3C:4D:5E".
			if (mac.Length != 6) {
				return null;
			}
			return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", mac[0], mac[1], mac[2], mac[3], mac[4], mac[5]);
		}

		/// <summary>
		/// define a class to store the TCPIP settings
		/// </summary>
		public class AdapterTCPIPSettings {
			/// <summary>
			/// Any field may be null when the source reported nothing for it.
			/// </summary>
			public string _description;
			public string _id;
			public string _macAddress;
			public bool _dhcp;
			public IPAddress[] _ips;
			public IPAddress[] _subnets;
			public IPAddress[] _gateways;
			public IPAddress[] _dnsServers;
			public string _dnsDomain;
			public string[] _dnsDomainSuffixSearchOrder;
		}

	}
}
