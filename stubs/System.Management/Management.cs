// Stand-in for Windows' System.Management (WMI): Mono's throws NotImplementedException on Linux.
// Answers, from the machine's real state, the queries the project makes:
//   SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = true  (System.Net.NetworkInformation)
//   Win32_Processor.DeviceID='CPU0' CurrentClockSpeed  (/sys/devices/system/cpu/cpu0/cpufreq)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Management
{
	public class ConnectionOptions { }

	public class ManagementScope
	{
		public string Path;
		public ManagementScope(string path, ConnectionOptions options) { Path = path; }
	}

	public class ObjectQuery
	{
		public string QueryString;
		public ObjectQuery(string query) { QueryString = query; }
	}

	public class ManagementObject : IDisposable
	{
		readonly Dictionary<string, object> myProperties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

		public ManagementObject() { }

		/// <summary>
		/// Win32_Processor.DeviceID='CPUn': CurrentClockSpeed in MHz, from the kernel's cpufreq.
		/// </summary>
		public ManagementObject(string path)
		{
			Text.RegularExpressions.Match m = Text.RegularExpressions.Regex.Match(path, @"^Win32_Processor\.DeviceID='CPU(\d+)'$");
			if (!m.Success)
				throw new ManagementException("Invalid object path");
			string freq = "/sys/devices/system/cpu/cpu" + m.Groups[1].Value + "/cpufreq/scaling_cur_freq";
			if (!IO.File.Exists(freq))
				throw new ManagementException("Not found");
			this["CurrentClockSpeed"] = (uint)(ulong.Parse(IO.File.ReadAllText(freq).Trim()) / 1000);
		}

		public object this[string name]
		{
			get
			{
				object value;
				if (!myProperties.TryGetValue(name, out value))
					throw new ManagementException("Not found");
				return value;
			}
			set { myProperties[name] = value; }
		}

		public void Dispose() { }
	}

	public class ManagementException : Exception
	{
		public ManagementException(string message) : base(message) { }
	}

	public class ManagementObjectCollection : IEnumerable, IDisposable
	{
		readonly List<ManagementObject> myObjects;
		internal ManagementObjectCollection(List<ManagementObject> objects) { myObjects = objects; }
		public int Count { get { return myObjects.Count; } }
		public IEnumerator GetEnumerator() { return myObjects.GetEnumerator(); }
		public void Dispose() { }
	}

	public class ManagementObjectSearcher : IDisposable
	{
		readonly string myQuery;

		public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) { myQuery = query.QueryString; }
		public ManagementObjectSearcher(string scope, string query) { myQuery = query; }

		public ManagementObjectCollection Get()
		{
			string q = myQuery.ToUpperInvariant();
			if (q.Contains("FROM WIN32_NETWORKADAPTERCONFIGURATION"))
				return new ManagementObjectCollection(NetworkAdapterConfigurations(q.Contains("IPENABLED = TRUE")));
			throw new ManagementException("Invalid class");
		}

		static List<ManagementObject> NetworkAdapterConfigurations(bool ipEnabledOnly)
		{
			List<ManagementObject> result = new List<ManagementObject>();
			foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
			{
				IPInterfaceProperties p = ni.GetIPProperties();
				string[] ips = p.UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
					.Select(a => a.Address.ToString()).ToArray();
				bool ipEnabled = ips.Length > 0 && ni.OperationalStatus != OperationalStatus.Down;
				if (ipEnabledOnly && !ipEnabled)
					continue;
				ManagementObject o = new ManagementObject();
				o["Description"] = ni.Description;
				o["SettingID"] = ni.Id;
				byte[] mac = ni.GetPhysicalAddress().GetAddressBytes();
				o["MACAddress"] = mac.Length == 6 ? string.Join(":", mac.Select(b => b.ToString("X2"))) : null;
				o["IPEnabled"] = ipEnabled;
				bool dhcp = false;
				try { dhcp = p.GetIPv4Properties() != null && p.GetIPv4Properties().IsDhcpEnabled; } catch (Exception) { }
				o["DHCPEnabled"] = dhcp;
				o["DNSDomain"] = p.DnsSuffix;
				o["DNSDomainSuffixSearchOrder"] = null;
				o["IPAddress"] = ips;
				o["IPSubnet"] = p.UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
					.Select(a => a.IPv4Mask == null ? "255.0.0.0" : a.IPv4Mask.ToString()).ToArray();
				string[] gateways = p.GatewayAddresses.Where(g => g.Address.AddressFamily == AddressFamily.InterNetwork)
					.Select(g => g.Address.ToString()).ToArray();
				o["DefaultIPGateway"] = gateways.Length > 0 ? gateways : null;
				string[] dns = p.DnsAddresses.Where(d => d.AddressFamily == AddressFamily.InterNetwork)
					.Select(d => d.ToString()).ToArray();
				o["DNSServerSearchOrder"] = dns.Length > 0 ? dns : null;
				result.Add(o);
			}
			return result;
		}

		public void Dispose() { }
	}
}
