using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace velnotec.SerialPort
{
	/// <summary>
	/// Base class of a serial port user: opens the port, reads it on a thread of its own and hands
	/// every received byte to OnRxChar; Send writes to it.
	/// Outside Windows the ports are the virtual COM driver's pseudo-terminals, found under the
	/// directory of the environment variable MIMERIA232_DEVICE_DIR (default /dev), e.g.
	/// /dev/mimeRiaCOM5. A pseudo-terminal has no real line, so the line settings are not applied.
	/// </summary>
	public abstract class CommBase : IDisposable
	{
		#region nested types
		public class CommBaseSettings
		{
			public string	port		= "COM1";
			public int		baudRate	= 2400;
			public int		dataBits	= 8;
			public Parity	parity		= Parity.none;
			public StopBits	stopBits	= StopBits.one;
		}

		/// <summary>Parity, numbered as Windows' DCB does.</summary>
		public enum Parity { none = 0, odd = 1, even = 2, mark = 3, space = 4 }

		/// <summary>Stop bits, numbered as Windows' DCB does.</summary>
		public enum StopBits { one = 0, onePointFive = 1, two = 2 }

		public struct ModemStatus
		{
			public bool cts, dsr, rlsd, ring;
		}

		/// <summary>Byte-valued ASCII control characters.</summary>
		public enum ASCII : byte
		{
			NULL = 0x00, SOH = 0x01, STX = 0x02, ETX = 0x03, EOT = 0x04, ENQ = 0x05, ACK = 0x06, BELL = 0x07,
			BS = 0x08, HT = 0x09, LF = 0x0A, VT = 0x0B, FF = 0x0C, CR = 0x0D, SO = 0x0E, SI = 0x0F,
			DC1 = 0x11, DC2 = 0x12, DC3 = 0x13, DC4 = 0x14, NAK = 0x15, SYN = 0x16, ETB = 0x17,
			CAN = 0x18, EM = 0x19, SUB = 0x1A, ESC = 0x1B, FS = 0x1C, GS = 0x1D, RS = 0x1E, US = 0x1F,
			SP = 0x20, DEL = 0x7F
		}
		#endregion

		#region libc
		[DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
		[DllImport("libc", SetLastError = true)] static extern int close(int fd);
		[DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buf, IntPtr count);
		[DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buf, IntPtr count);
		[DllImport("libc", SetLastError = true)] static extern int poll(PollFd[] fds, uint nfds, int timeout);
		[DllImport("libc", SetLastError = true)] static extern int tcflush(int fd, int queue);

		[StructLayout(LayoutKind.Sequential)]
		struct PollFd { public int fd; public short events; public short revents; }

		const int O_RDWR = 2, O_NOCTTY = 0x100, POLLIN = 1, TCIOFLUSH = 2;
		#endregion

		private int myFd = -1;
		private volatile bool myStop;
		private Thread myRxThread;

		/// <summary>The file the port name stands for.</summary>
		public static string PortPath(string port)
		{
			string dir = Environment.GetEnvironmentVariable("MIMERIA232_DEVICE_DIR");
			return Path.Combine(string.IsNullOrEmpty(dir) ? "/dev" : dir, port);
		}

		/// <summary>
		/// Opens the port and starts the receiver; false when the port cannot be opened.
		/// </summary>
		public bool Open(CommBaseSettings settings)
		{
			if (myFd >= 0) return false;
			myFd = open(PortPath(settings.port), O_RDWR | O_NOCTTY);
			if (myFd < 0)
			{
				OnDebugLog(string.Format("cannot open {0} (errno {1})", PortPath(settings.port), Marshal.GetLastWin32Error()));
				return false;
			}
			myStop = false;
			myRxThread = new Thread(ReceiveThread);
			myRxThread.IsBackground = true;
			myRxThread.Name = "CommBase " + settings.port;
			myRxThread.Start();
			return true;
		}

		/// <summary>Discards what is waiting in the port in either direction.</summary>
		public void Flush()
		{
			if (myFd >= 0) tcflush(myFd, TCIOFLUSH);
		}

		public void Send(byte[] data)
		{
			int fd = myFd;
			if (fd < 0) throw new CommPortException("Port not open");
			int sent = 0;
			while (sent < data.Length)
			{
				byte[] part = data;
				if (sent > 0)
				{
					part = new byte[data.Length - sent];
					Array.Copy(data, sent, part, 0, part.Length);
				}
				long n = (long)write(fd, part, (IntPtr)part.Length);
				if (n < 0) throw new CommPortException("Write failed (errno " + Marshal.GetLastWin32Error() + ")");
				sent += (int)n;
			}
		}

		public void Close()
		{
			if (myFd < 0) return;
			BeforeClose(false);
			myStop = true;
			if (myRxThread != null && myRxThread != Thread.CurrentThread) myRxThread.Join(1000);
			close(myFd);
			myFd = -1;
		}

		public void Dispose()
		{
			Close();
		}

		private void ReceiveThread()
		{
			byte[] buf = new byte[4096];
			PollFd[] fds = new PollFd[1];
			try
			{
				while (!myStop)
				{
					fds[0].fd = myFd; fds[0].events = POLLIN; fds[0].revents = 0;
					if (poll(fds, 1, 100) <= 0 || (fds[0].revents & POLLIN) == 0)
					{
						if (fds[0].revents != 0) Thread.Sleep(100);		// other side not open (hang-up)
						continue;
					}
					long n = (long)read(myFd, buf, (IntPtr)buf.Length);
					if (n <= 0) { Thread.Sleep(100); continue; }
					for (int i = 0; i < n && !myStop; i++)
						OnRxChar(buf[i]);
				}
			}
			catch (Exception e)
			{
				if (!myStop) OnRxException(new CommPortException(e));
			}
		}

		#region overridables
		protected virtual void OnRxChar(byte ch) { }
		protected virtual void OnRxException(Exception e) { }
		protected virtual void OnStatusChange(ModemStatus mask, ModemStatus state) { }
		protected virtual void BeforeClose(bool error) { }
		protected virtual void OnDebugLog(string msg) { }
		#endregion
	}
}
