// Stand-in for mimeRia converters (the hardware): simulates one or more devices on loopback addresses.
// Usage: DeviceStandIn [--broadcast ip] [device options] ip [[device options] ip ...]
//   device options hold for the addresses after them (--mac for the next one only; default 02.00.<ip bytes>):
//   --type <DeviceType_T name or number>  --name <text>  --mac <00.1A.2B.3C.4D.5E>  --password <text>
//   --version <n>  --revision <n>  --cpu <CPU_ID, 0x.. for hex>  --mask <ip>  --gateway <ip>
// Each device answers on its own socket <ip>:3497; one socket on the broadcast address (default 127.255.255.255,
// shared with SO_REUSEADDR) hands broadcast requests to every device. Only senders in 127.0.0.0/8 are answered.
// Commands on standard input:
//   error <device ip> <code or name> [...] [to <ip>[:port]]   send an error report (default: last host, port 3497)
//   list                                                       show the devices
//   quit
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using velnotec.mimeRia;
using Convert = velnotec.mimeRia.Convert;

namespace DeviceStandIn
{
	public class StandIn
	{
		public List<Device> Devices = new List<Device>();
		public IPAddress BroadcastAddress = IPAddress.Parse("127.255.255.255");
		Socket myBroadcastSocket;

		/// <summary>
		/// Parses the command line and starts the devices it names.
		/// </summary>
		public static StandIn Start(string[] args)
		{
			StandIn standIn = new StandIn();
			Device options = new Device(null);
			for (int i = 0; i < args.Length; i++)
			{
				string value = args[i].StartsWith("--") && i + 1 < args.Length ? args[i + 1] : null;
				switch (args[i])
				{
					case "--broadcast": standIn.BroadcastAddress = IPAddress.Parse(value); break;
					case "--type":
						options.Type = (DeviceType_T)Enum.Parse(typeof(DeviceType_T), value, true);
						break;
					case "--name": options.Name = value; break;
					case "--mac": options.MAC = ParseMAC(value); break;
					case "--password": options.Password = value; break;
					case "--version": options.Version = byte.Parse(value); break;
					case "--revision": options.Revision = byte.Parse(value); break;
					case "--cpu":
						options.CPU_ID = value.StartsWith("0x") ? uint.Parse(value.Substring(2), NumberStyles.HexNumber) : uint.Parse(value);
						break;
					case "--mask": options.SubnetMask = IPAddress.Parse(value); break;
					case "--gateway": options.Gateway = IPAddress.Parse(value); break;
					default:
						if (args[i].StartsWith("--"))
							throw new ArgumentException("unknown option " + args[i]);
						standIn.Devices.Add(NewDevice(IPAddress.Parse(args[i]), options));
						options.MAC = new byte[6];
						continue;
				}
				i++;
			}
			if (standIn.Devices.Count == 0)
				throw new ArgumentException("no device address given");
			foreach (Device device in standIn.Devices)
				device.Bind(device.Address);
			standIn.myBroadcastSocket = OpenSocket(new IPEndPoint(standIn.BroadcastAddress, Device.Port));
			Listen(standIn.myBroadcastSocket, delegate(byte[] aData, IPEndPoint aSender)
			{
				foreach (Device device in standIn.Devices.ToArray())
					device.Receive(aData, aSender, true);
			});
			return standIn;
		}

		static Device NewDevice(IPAddress aAddress, Device aOptions)
		{
			Device device = new Device(aAddress);
			byte[] ip = aAddress.GetAddressBytes();
			device.Type = aOptions.Type;
			device.Name = aOptions.Name != "" ? aOptions.Name : "mimeRia-" + ip[3];
			// unless given: a locally administered MAC from the address
			device.MAC = Convert.MAC(aOptions.MAC) != 0 ? aOptions.MAC : new byte[] { 0x02, 0x00, ip[0], ip[1], ip[2], ip[3] };
			device.Password = aOptions.Password;
			device.Version = aOptions.Version;
			device.Revision = aOptions.Revision;
			device.CPU_ID = aOptions.CPU_ID;
			device.SubnetMask = aOptions.SubnetMask;
			device.Gateway = aOptions.Gateway;
			device.Mode = DeviceMode.For(device.Type);
			return device;
		}

		static byte[] ParseMAC(string aText)
		{
			string[] parts = aText.Split('.', ':', '-');
			byte[] mac = new byte[6];
			for (int i = 0; i < 6; i++)
				mac[i] = byte.Parse(parts[i], NumberStyles.HexNumber);
			return mac;
		}

		public void Stop()
		{
			foreach (Device device in Devices)
				device.Close();
			myBroadcastSocket.Close();
		}

		public Device Find(IPAddress aAddress)
		{
			return Devices.Find(delegate(Device d) { return d.Address.Equals(aAddress); });
		}

		#region Sockets

		public static Socket OpenSocket(IPEndPoint aLocal)
		{
			Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			// hosts bind 0.0.0.0:3497 too (mimeRiaServerSocket), and several stand-ins may share the broadcast address
			s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			s.EnableBroadcast = true;
			s.Bind(aLocal);
			return s;
		}

		public delegate void Received(byte[] aData, IPEndPoint aSender);

		/// <summary>
		/// Hands every datagram of aSocket to aReceived on a background thread until the socket is closed.
		/// </summary>
		public static void Listen(Socket aSocket, Received aReceived)
		{
			Thread thread = new Thread(delegate()
			{
				byte[] buffer = new byte[65536];
				while (true)
				{
					EndPoint sender = new IPEndPoint(IPAddress.Any, 0);
					int read;
					try
					{
						read = aSocket.ReceiveFrom(buffer, ref sender);
					}
					catch (ObjectDisposedException)
					{
						return;
					}
					catch (SocketException)		// e.g. interrupted by Close; the next call tells
					{
						continue;
					}
					byte[] data = new byte[read];
					Array.Copy(buffer, data, read);
					try
					{
						aReceived(data, (IPEndPoint)sender);
					}
					catch (Exception e)
					{
						Console.WriteLine("request from {0} failed: {1}", sender, e.Message);
					}
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		#endregion

		/// <summary>
		/// One command from standard input (see the top of this file).
		/// </summary>
		public void Command(string aLine)
		{
			string[] words = aLine.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return;
			if (words[0] == "list")
			{
				foreach (Device device in Devices)
					Console.WriteLine(device);
			}
			else if (words[0] == "error" && words.Length >= 3)
			{
				Device device = Find(IPAddress.Parse(words[1]));
				if (device == null)
				{
					Console.WriteLine("no device " + words[1]);
					return;
				}
				IPEndPoint target = device.LastHost;
				List<mimeRiaErrors> errors = new List<mimeRiaErrors>();
				for (int i = 2; i < words.Length; i++)
				{
					if (words[i] == "to" && i + 1 < words.Length)
					{
						string[] hostPort = words[++i].Split(':');
						target = new IPEndPoint(IPAddress.Parse(hostPort[0]), hostPort.Length > 1 ? int.Parse(hostPort[1]) : Device.Port);
					}
					else
						errors.Add((mimeRiaErrors)Enum.Parse(typeof(mimeRiaErrors), words[i], true));
				}
				device.SendError(target, errors.ToArray());
			}
			else
				Console.WriteLine("commands: list | error <device ip> <code or name> [...] [to <ip>[:port]] | quit");
		}

		static int Main(string[] args)
		{
			StandIn standIn;
			try
			{
				standIn = Start(args);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				Console.WriteLine("Usage: DeviceStandIn [--broadcast ip] [--type t] [--name n] [--mac m] [--password p] " +
					"[--version v] [--revision r] [--cpu id] [--mask ip] [--gateway ip] ip [[options] ip ...]");
				return 1;
			}
			foreach (Device device in standIn.Devices)
				Console.WriteLine(device);
			Console.WriteLine("listening; broadcasts on {0}:{1}", standIn.BroadcastAddress, Device.Port);
			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
			{
				try
				{
					standIn.Command(line);
				}
				catch (Exception e)
				{
					Console.WriteLine(e.Message);
				}
			}
			// without standard input (started in the background) it runs until killed
			if (line == null)
				Thread.Sleep(Timeout.Infinite);
			standIn.Stop();
			return 0;
		}
	}
}
