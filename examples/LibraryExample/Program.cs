// Example of the velnotec.mimeRia library: finds the devices given on the command line, queries and logs in
// to the first one, sets its name, password and IP, uploads a firmware file and prints the error reports
// devices send, until Enter is pressed.
// Usage: LibraryExample [--password p] [--name n] [--new-password p] [--ip a.b.c.d] [--mask m] [--gateway g]
//                       [--firmware file.hex] ip [ip ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using velnotec.mimeRia;

namespace LibraryExample
{
	class Program
	{
		static int Main(string[] args)
		{
			Dictionary<string, string> options = new Dictionary<string, string>();
			List<IPAddress> addresses = new List<IPAddress>();
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i].StartsWith("--") && i + 1 < args.Length)
					options[args[i]] = args[++i];
				else
					addresses.Add(IPAddress.Parse(args[i]));
			}
			if (addresses.Count == 0)
			{
				Console.WriteLine("Usage: LibraryExample [--password p] [--name n] [--new-password p] [--ip a.b.c.d] " +
					"[--mask m] [--gateway g] [--firmware file.hex] ip [ip ...]");
				return 1;
			}
			string password = Option(options, "--password", "");

			// L8: error reports the devices send to port 3497
			mimeRiaServerSocket errorSocket = new mimeRiaServerSocket();
			errorSocket.OnRecvErrorEvent += delegate(Common_Error_T Error, string[] Messages, IPEndPoint Sender)
			{
				Console.WriteLine("Error report from {0}: {1}", Sender.Address, string.Join("; ", Messages));
			};

			// L1: discovery by broadcast, then by address for those that did not answer
			mimeRiaFinder finder = new mimeRiaFinder();
			finder.FoundEvent += delegate(mimeRiaDevice aDevice)
			{
				Console.WriteLine("Found: {0} ({1}{2})", aDevice, aDevice.DeviceTypeName, aDevice.BroadcastAnswer ? ", by broadcast" : "");
			};
			finder.ChangeEvent += delegate(mimeRiaDevice aDevice) { Console.WriteLine("Changed: {0}", aDevice); };
			Console.WriteLine("Searching, broadcasts to {0} ...", mimeRiaFinder.BroadcastAddress);
			List<IPAddress> missing = new List<IPAddress>(addresses);
			for (int wait = 0; wait < 50 && missing.Count > 0; wait++)
			{
				Thread.Sleep(200);
				missing.RemoveAll(delegate(IPAddress ip) { return Find(finder, new List<IPAddress> { ip }) != null; });
			}
			foreach (IPAddress ip in missing)
				finder.Add(ip);

			// L2: query
			mimeRiaDevice device = Find(finder, addresses.GetRange(0, 1));
			if (device == null)
			{
				Console.WriteLine("No device at {0}", addresses[0]);
				return 1;
			}
			Console.WriteLine("Device {0}: {1}, name '{2}', firmware {3}.{4}, CPU 0x{5:X4}, MAC {6}, mask {7}, gateway {8}, ping {9}",
				device.Address, device.DeviceTypeName, device.Name, device.Version, device.Revision, device.CPU_ID,
				device.MAC, device.SubnetMask, device.Gateway, device.Ping() ? "OK" : "no answer");

			// L3-L5: log in, set name and password
			if (!device.Login(password))
			{
				Console.WriteLine("Login refused");
				return 1;
			}
			Console.WriteLine("Logged in");
			string name = Option(options, "--name", "Example");
			Console.WriteLine("Set name '{0}': {1}", name, device.SetName(name) ? "OK" : "failed");
			string newPassword = Option(options, "--new-password", password);
			Console.WriteLine("Set password: {0}", device.SetPassword(password, newPassword) ? "OK" : "failed");
			device.RefreshVersionInformation();
			Console.WriteLine("Device now: {0}", device);

			// L7: firmware upload with progress
			string firmware = Option(options, "--firmware", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "blink-PIC18F452.hex"));
			device.FirmwareUploadEvent += delegate(int nBytes, int TotalBytes)
			{
				if (nBytes % 32 == 0 || nBytes == TotalBytes - 1)
					Console.WriteLine("Firmware upload: block {0} of {1}", nBytes + 1, TotalBytes);
			};
			try
			{
				device.UploadFirmware(firmware);
				Console.WriteLine("Firmware {0} uploaded", Path.GetFileName(firmware));
			}
			catch (Exception e)
			{
				Console.WriteLine("Firmware upload failed: {0}", e.Message);
			}

			// L6: new IP, subnet mask and gateway (by broadcast; the device answers from its new address)
			if (options.ContainsKey("--ip"))
			{
				IPAddress ip = IPAddress.Parse(options["--ip"]);
				device.SetIP(finder, ip, IPAddress.Parse(Option(options, "--mask", device.SubnetMask.ToString())),
					IPAddress.Parse(Option(options, "--gateway", device.Gateway.ToString())));
				for (int wait = 0; wait < 50 && !device.Address.Equals(ip); wait++)
					Thread.Sleep(200);
				Console.WriteLine("Device now at {0}, mask {1}, gateway {2}, ping {3}", device.Address, device.SubnetMask,
					device.Gateway, device.Ping() ? "OK" : "no answer");
			}

			Console.WriteLine("Listening for error reports on port 3497; press Enter to quit");
			Console.ReadLine();
			return 0;
		}

		static string Option(Dictionary<string, string> aOptions, string aName, string aDefault)
		{
			string value;
			return aOptions.TryGetValue(aName, out value) ? value : aDefault;
		}

		/// <summary>
		/// The finder's device at the first of aAddresses, or null when it has none of them.
		/// </summary>
		static mimeRiaDevice Find(mimeRiaFinder aFinder, List<IPAddress> aAddresses)
		{
			lock (aFinder)
			{
				foreach (mimeRiaDevice device in aFinder.Values)
					if (device.ID != 0 && aAddresses.Exists(delegate(IPAddress ip) { return ip.Equals(device.Address); }))
						return device;
			}
			return null;
		}
	}
}
