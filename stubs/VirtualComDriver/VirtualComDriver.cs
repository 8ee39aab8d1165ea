// Stand-in for the mimeRia232 kernel driver (Windows' virtual COM port driver of the mimeRia232 service).
//
// For each port pair COMx/mimeRiaCOMx it makes two pseudo-terminals and links them as
// <dir>/COMx (the application's port) and <dir>/mimeRiaCOMx (the service's port), <dir> being
// MIMERIA232_DEVICE_DIR or /dev, and registers COMx in HKLM\HARDWARE\DEVICEMAP\SERIALCOMM. It
// translates as the driver does (packets: [command][length low][length high][data], see
// 004 DriverCommand): an application opening COMx becomes Open plus the line settings
// (SetBaudrate, SetLineControl, taken from the pty's termios, also whenever they change), its
// bytes become Write packets, closing COMx becomes Close; Read packets from the service become
// bytes on COMx. Acknowledgements (the service echoes each command) are logged on stdout.
//
// Usage: VirtualComDriver [COMx ...]   without ports: the pairs PortConfig wrote in the registry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Mono.Unix;
using Mono.Unix.Native;

namespace VirtualComDriver
{
	static class Program
	{
		const string SERIALCOMM = @"HARDWARE\DEVICEMAP\SERIALCOMM";
		const string VALUE_PREFIX = @"\Device\mimeRia232COM";
		const string ENUM_KEY = @"SYSTEM\CurrentControlSet\Enum\Root\MULTIPORTSERIAL";

		static readonly List<Port> ports = new List<Port>();

		static int Main(string[] args)
		{
			List<string> names = new List<string>(args);
			if (names.Count == 0) names = RegisteredPairs();
			if (names.Count == 0)
			{
				Console.Error.WriteLine("VirtualComDriver: no port pairs given or configured");
				return 1;
			}
			string dir = Environment.GetEnvironmentVariable("MIMERIA232_DEVICE_DIR");
			if (string.IsNullOrEmpty(dir)) dir = "/dev";
			Directory.CreateDirectory(dir);

			RegistryKey key = Registry.LocalMachine.CreateSubKey(SERIALCOMM);
			foreach (string v in key.GetValueNames())
				if (v.StartsWith(VALUE_PREFIX)) key.DeleteValue(v);
			for (int i = 0; i < names.Count; i++)
			{
				Port p = new Port(names[i], dir);
				ports.Add(p);
				key.SetValue(VALUE_PREFIX + i, names[i]);
			}
			key.Close();
			foreach (Port p in ports) new Thread(p.Run) { IsBackground = true }.Start();
			Console.WriteLine("VirtualComDriver: " + string.Join(", ", names.ToArray()) + " ready in " + dir);
			// runs until SIGTERM or SIGINT (Ctrl+C), then removes its ports
			UnixSignal.WaitAny(new UnixSignal[] { new UnixSignal(Signum.SIGTERM), new UnixSignal(Signum.SIGINT) });
			Cleanup();
			Console.WriteLine("VirtualComDriver: stopped");
			return 0;
		}

		static void Cleanup()
		{
			foreach (Port p in ports) p.Remove();
			try
			{
				RegistryKey key = Registry.LocalMachine.CreateSubKey(SERIALCOMM);
				foreach (string v in key.GetValueNames())
					if (v.StartsWith(VALUE_PREFIX)) key.DeleteValue(v);
				key.Close();
			}
			catch (Exception) { }
		}

		/// <summary>The COMx names of the PortNumber values in the driver nodes' Device Parameters.</summary>
		static List<string> RegisteredPairs()
		{
			List<string> names = new List<string>();
			RegistryKey root = Registry.LocalMachine.OpenSubKey(ENUM_KEY);
			if (root == null) return names;
			foreach (string sub in root.GetSubKeyNames())
			{
				RegistryKey parms = root.OpenSubKey(sub + @"\Device Parameters");
				if (parms == null) continue;
				foreach (string v in parms.GetValueNames())
				{
					string port = parms.GetValue(v) as string;
					if (v.StartsWith("PortNumber") && port != null && port.StartsWith("COM") && !names.Contains(port))
						names.Add(port);
				}
			}
			return names;
		}
	}

	class Port
	{
		enum Cmd : byte
		{
			Close = 0x30, Open = 0x31, Read = 0x32, Write = 0x33, GetBaudrate = 0x34, SetBaudrate = 0x35,
			GetLineControl = 0x36, SetLineControl = 0x37, GetHandflow = 0x38, GetChars = 0x3A,
			GetDtrRts = 0x40, GetModemControl = 0x41, GetModemStatus = 0x43, GetLineStatus = 0x44, GetProperties = 0x45,
		}

		#region libc
		[DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
		[DllImport("libc")] static extern int grantpt(int fd);
		[DllImport("libc")] static extern int unlockpt(int fd);
		[DllImport("libc")] static extern int ptsname_r(int fd, byte[] buf, IntPtr len);
		[DllImport("libc")] static extern int open(string path, int flags);
		[DllImport("libc")] static extern int close(int fd);
		[DllImport("libc")] static extern int symlink(string target, string link);
		[DllImport("libc")] static extern int unlink(string path);
		[DllImport("libc")] static extern int tcgetattr(int fd, byte[] termios);
		[DllImport("libc")] static extern int tcsetattr(int fd, int when, byte[] termios);
		[DllImport("libc")] static extern void cfmakeraw(byte[] termios);
		[DllImport("libc")] static extern uint cfgetospeed(byte[] termios);
		[DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buf, IntPtr count);
		[DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buf, IntPtr count);
		[DllImport("libc", SetLastError = true)] static extern int poll(PollFd[] fds, uint nfds, int timeout);

		[StructLayout(LayoutKind.Sequential)]
		struct PollFd { public int fd; public short events; public short revents; }

		const int O_RDWR = 2, O_NOCTTY = 0x100, POLLIN = 1, POLLHUP = 0x10, CFLAG = 8, CSTOPB = 0x40;
		static readonly uint[] SPEED_CODES = { 9, 11, 12, 13, 14, 15, 0x1001, 0x1002, 0x1003 };
		static readonly uint[] SPEEDS = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200, 230400 };
		#endregion

		readonly string myName, myAppLink, mySvcLink;
		readonly int myApp, mySvc;
		bool myAnnounced;
		uint myBaud;
		byte myStopBits;
		readonly List<byte> myRx = new List<byte>();

		public Port(string name, string dir)
		{
			myName = name;
			myAppLink = Path.Combine(dir, name);
			mySvcLink = Path.Combine(dir, "mimeRia" + name);
			myApp = OpenPty(myAppLink);
			mySvc = OpenPty(mySvcLink);
		}

		static int OpenPty(string link)
		{
			int fd = posix_openpt(O_RDWR | O_NOCTTY);
			if (fd < 0 || grantpt(fd) != 0 || unlockpt(fd) != 0)
				throw new IOException("no pseudo-terminal for " + link + " (errno " + Marshal.GetLastWin32Error() + ")");
			byte[] name = new byte[128];
			ptsname_r(fd, name, (IntPtr)name.Length);
			string slave = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));
			byte[] tio = new byte[64];
			tcgetattr(fd, tio);
			cfmakeraw(tio);
			tcsetattr(fd, 0, tio);
			close(open(slave, O_RDWR | O_NOCTTY));		// a slave opened once reports its closing (POLLHUP) from now on
			unlink(link);
			if (symlink(slave, link) != 0) throw new IOException("cannot link " + link);
			return fd;
		}

		public void Remove()
		{
			unlink(myAppLink);
			unlink(mySvcLink);
		}

		public void Run()
		{
			PollFd[] fds = new PollFd[2];
			byte[] buf = new byte[65535];
			while (true)
			{
				fds[0].fd = myApp; fds[1].fd = mySvc;
				fds[0].events = fds[1].events = POLLIN;
				fds[0].revents = fds[1].revents = 0;
				poll(fds, 2, 20);
				bool appOpen = (fds[0].revents & POLLHUP) == 0;
				bool svcOpen = (fds[1].revents & POLLHUP) == 0;
				if (!svcOpen) myAnnounced = false;
				else if (appOpen && !myAnnounced)
				{
					Send(Cmd.Open, new byte[0]);
					myAnnounced = true;
					myBaud = 0;
				}
				else if (!appOpen && myAnnounced)
				{
					Send(Cmd.Close, new byte[0]);
					myAnnounced = false;
				}
				if (myAnnounced) LineSettings();
				if ((fds[0].revents & POLLIN) != 0)
				{
					int n = (int)read(myApp, buf, (IntPtr)buf.Length);
					if (n > 0 && myAnnounced)
					{
						byte[] data = new byte[n];
						Array.Copy(buf, data, n);
						Send(Cmd.Write, data);
					}
				}
				if ((fds[1].revents & POLLIN) != 0)
				{
					int n = (int)read(mySvc, buf, (IntPtr)buf.Length);
					for (int i = 0; i < n; i++) myRx.Add(buf[i]);
					Parse();
				}
				if (((fds[0].revents | fds[1].revents) & POLLIN) == 0)
					Thread.Sleep(20);		// a closed side reports POLLHUP at once
			}
		}

		/// <summary>Sends SetBaudrate and SetLineControl when the application's termios changed.</summary>
		void LineSettings()
		{
			byte[] tio = new byte[64];
			if (tcgetattr(myApp, tio) != 0) return;
			uint code = cfgetospeed(tio);
			int i = Array.IndexOf(SPEED_CODES, code);
			uint baud = i < 0 ? 0 : SPEEDS[i];
			byte stop = (byte)((BitConverter.ToUInt32(tio, CFLAG) & CSTOPB) != 0 ? 2 : 0);
			if (baud == myBaud && stop == myStopBits) return;
			myBaud = baud;
			myStopBits = stop;
			Send(Cmd.SetBaudrate, BitConverter.GetBytes(baud));
			// stop bits, parity, data bits (a pseudo-terminal keeps 8 data bits, no parity)
			Send(Cmd.SetLineControl, new byte[] { stop, 0, 8 });
		}

		void Send(Cmd cmd, byte[] data)
		{
			for (int sent = 0; sent < data.Length || sent == 0; )
			{
				int len = Math.Min(data.Length - sent, 65535);
				byte[] pkt = new byte[3 + len];
				pkt[0] = (byte)cmd;
				pkt[1] = (byte)(len & 0xFF);
				pkt[2] = (byte)(len >> 8);
				Array.Copy(data, sent, pkt, 3, len);
				WriteAll(mySvc, pkt);
				Console.WriteLine("{0} -> {1} [{2}]", myName, cmd, len);
				sent += len;
				if (len == 0) break;
			}
		}

		static void WriteAll(int fd, byte[] data)
		{
			int done = 0;
			while (done < data.Length)
			{
				byte[] part = new byte[data.Length - done];
				Array.Copy(data, done, part, 0, part.Length);
				int n = (int)write(fd, part, (IntPtr)part.Length);
				if (n <= 0) return;
				done += n;
			}
		}

		/// <summary>
		/// Takes the complete packets from the service: Read and the service's own status packets
		/// carry [length] data bytes, as do the answers to Get commands; the answers to all other
		/// commands are the 3 header bytes with the result (0 = Error) in the length field.
		/// </summary>
		void Parse()
		{
			while (myRx.Count >= 3)
			{
				Cmd cmd = (Cmd)myRx[0];
				if ((byte)cmd < 0x30 || (byte)cmd > 0x49)
				{
					myRx.RemoveAt(0);		// not a packet start
					continue;
				}
				int info = myRx[1] | (myRx[2] << 8);
				bool hasData = cmd == Cmd.Read || cmd == Cmd.GetModemStatus || cmd == Cmd.GetLineStatus || cmd == Cmd.GetProperties
					|| cmd == Cmd.GetBaudrate || cmd == Cmd.GetLineControl || cmd == Cmd.GetHandflow || cmd == Cmd.GetChars
					|| cmd == Cmd.GetDtrRts || cmd == Cmd.GetModemControl;
				int len = 3 + (hasData ? info : 0);
				if (myRx.Count < len) return;
				byte[] data = myRx.GetRange(3, len - 3).ToArray();
				myRx.RemoveRange(0, len);
				if (cmd == Cmd.Read)
					WriteAll(myApp, data);
				else
					Console.WriteLine("{0} <- {1} {2}", myName, cmd, hasData ? BitConverter.ToString(data) : info == 0 ? "Error" : "OK (" + info + ")");
			}
		}
	}
}
