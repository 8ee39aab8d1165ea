// Stand-in for Windows' System.Management (WMI): Mono's throws NotImplementedException on Linux.
// Answers, from the machine's real state, the queries the project makes:
//   SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = true  (System.Net.NetworkInformation)
//   SELECT * FROM Win32_SystemDriver  (the driver services that the device installer stand-in
//       keeps in the registry, HKLM\SYSTEM\CurrentControlSet\Services: Running while they serve a device)
//   Win32_Processor.DeviceID='CPU0' CurrentClockSpeed  (/sys cpufreq or /proc/cpuinfo)
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Win32;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Management
{
	/// <summary>
	/// Has no members, unlike System.Management's ConnectionOptions, which carries credentials and
	/// authentication settings.
	/// </summary>
	public class ConnectionOptions { }

	public class ManagementScope
	{
		public string Path;
		/// <summary>
		/// The options argument is ignored, and Path stays a plain string rather than the
		/// ManagementPath of System.Management.
		/// </summary>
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

		// an object given by its WMI path; only Win32_Processor.DeviceID='CPU0' is asked for
		public ManagementObject(string path)
		{
			if (!path.StartsWith("Win32_Processor.DeviceID='CPU", StringComparison.OrdinalIgnoreCase))
				throw new ManagementException("Not found");
			myProperties["DeviceID"] = path.Substring(path.IndexOf('\'') + 1).TrimEnd('\'');
			myProperties["CurrentClockSpeed"] = ClockSpeed(int.Parse(path.Substring(path.IndexOf("CPU", StringComparison.OrdinalIgnoreCase) + 3).TrimEnd('\'')));
		}

		// MHz: the kernel's frequency of the CPU, else the x86 "cpu MHz", else half the BogoMIPS
		// (the kernel's delay-loop calibration, about the clock where nothing else tells it)
		static uint ClockSpeed(int cpu)
		{
			foreach (string f in new[] { "scaling_cur_freq", "cpuinfo_cur_freq", "cpuinfo_max_freq" })
			{
				string file = "/sys/devices/system/cpu/cpu" + cpu + "/cpufreq/" + f;
				if (File.Exists(file))
					return uint.Parse(File.ReadAllText(file).Trim()) / 1000;
			}
			string[] info = File.ReadAllLines("/proc/cpuinfo");
			foreach (string key in new[] { "cpu MHz", "BogoMIPS", "bogomips" })
			{
				string line = info.FirstOrDefault(l => l.StartsWith(key) && l.Contains(":"));
				if (line != null)
				{
					double v = double.Parse(line.Substring(line.IndexOf(':') + 1).Trim(), System.Globalization.CultureInfo.InvariantCulture);
					return (uint)Math.Round(key == "cpu MHz" ? v : v / 2);
				}
			}
			throw new ManagementException("Not found");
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

		/// <summary>
		/// The scope is ignored: every query is answered from the local machine, whereas
		/// System.Management connects to the namespace or computer the scope names.
		/// </summary>
		public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) { myQuery = query.QueryString; }
		public ManagementObjectSearcher(string scope, string query) { myQuery = query; }

		public ManagementObjectCollection Get()
		{
			string q = myQuery.ToUpperInvariant();
			if (q.Contains("FROM WIN32_NETWORKADAPTERCONFIGURATION"))
				return new ManagementObjectCollection(NetworkAdapterConfigurations(q.Contains("IPENABLED = TRUE")));
			if (q.Contains("FROM WIN32_SYSTEMDRIVER"))
				return new ManagementObjectCollection(SystemDrivers());
			throw new ManagementException("Invalid class");
		}

		static List<ManagementObject> NetworkAdapterConfigurations(bool ipEnabledOnly)
		{
			List<ManagementObject> result = new List<ManagementObject>();
			foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
			{
				IPInterfaceProperties p = ni.GetIPProperties();
				// Only IPv4 addresses are listed here, while WMI's IPAddress also holds the
				// adapter's IPv6 addresses.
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
				// Always null in this stub, unlike WMI, which gives the adapter's DNS suffix
				// search order.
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

		// driver services (Type 1 kernel, 2 file system driver) from the registry
		static List<ManagementObject> SystemDrivers()
		{
			List<ManagementObject> result = new List<ManagementObject>();
			string[] startModes = { "Boot", "System", "Auto", "Manual", "Disabled" };
			using (RegistryKey services = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services"))
			{
				foreach (string name in services == null ? new string[0] : services.GetSubKeyNames())
				{
					using (RegistryKey svc = services.OpenSubKey(name))
					{
						int type = svc.GetValue("Type") is int t ? t : 0;
						if (type != 1 && type != 2)
							continue;
						int served = 0;
						using (RegistryKey e = svc.OpenSubKey("Enum"))
							if (e != null && e.GetValue("Count") is int n)
								served = n;
						int start = svc.GetValue("Start") is int s ? s : 3;
						ManagementObject o = new ManagementObject();
						o["Name"] = svc.GetValue("Name") as string ?? name; // with its case, see DriverController
						o["DisplayName"] = svc.GetValue("DisplayName") as string ?? name;
						o["ServiceType"] = type == 1 ? "Kernel Driver" : "File System Driver";
						o["StartMode"] = start >= 0 && start < startModes.Length ? startModes[start] : "Unknown";
						o["Started"] = served > 0;
						o["State"] = served > 0 ? "Running" : "Stopped";
						result.Add(o);
					}
				}
			}
			return result;
		}

		public void Dispose() { }
	}
}
