using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using velnotec.mimeRia.mimeRia232;
using Xunit;

namespace mimeRia.Tests
{
	/// <summary>
	/// The mimeRia232 service (004) as its users run it: virtual COM driver and device stand-ins,
	/// the service program in console mode; devices on 127.0.4.x.
	/// </summary>
	public class ServiceTests
	{
		static byte[] Bytes(string text) { return Encoding.ASCII.GetBytes(text); }

		/// <summary>
		/// Header is command, length low byte, length high byte: Packet(0x35, 4 bytes) gives 35 04
		/// 00 and then the 4 bytes; only 16 bits of the length are kept, so 65535 bytes give FF FF.
		/// </summary>
		static byte[] Packet(byte cmd, params byte[] data)
		{
			return new byte[] { cmd, (byte)data.Length, (byte)(data.Length >> 8) }.Concat(data).ToArray();
		}

		/// <summary>
		/// The next packet from the service, skipping its unasked status packets (GetModemStatus,
		/// GetLineStatus); Read and the answers to Get commands carry their data.
		/// </summary>
		static byte[] Next(ServiceRun.Port port)
		{
			// Loops only to drop status packets; their data is still read so that the next header
			// starts at the right byte.
			while (true)
			{
				byte[] hdr = port.Read(3);
				// Read returns fewer than 3 bytes once its 5 s timeout passes, which means the
				// service sent nothing.
				Assert.True(hdr.Length == 3, "no packet from the service");
				// Only these commands have data after the header; for the others the length field
				// is a value of its own, as the Write answer 33 04 00 reports 4 bytes written with
				// nothing following.
				bool hasData = hdr[0] == 0x32 || hdr[0] == 0x34 || hdr[0] == 0x41 || hdr[0] == 0x43 || hdr[0] == 0x44;
				byte[] data = hasData ? port.Read(hdr[1] | hdr[2] << 8) : new byte[0];
				// 0x43 and 0x44 are the unasked status packets and are skipped.
				if (hdr[0] != 0x43 && hdr[0] != 0x44)
					return hdr.Concat(data).ToArray();
			}
		}

		static byte[] Answer(ServiceRun.Port port, byte cmd)
		{
			// Answers come in the order of the requests, so the next non-status packet must carry
			// the command just sent.
			byte[] packet = Next(port);
			Assert.Equal(cmd, packet[0]);
			return packet;
		}

		/// <summary>
		/// Starts the service with one transparent device on COM9 whose driver port is a
		/// pseudo-terminal pair: the test writes the driver's packets to the returned end.
		/// </summary>
		static ServiceRun.Port DriverSide(ServiceRun run, int transparent = 1, params string[] settings)
		{
			// The test's end of the pseudo-terminal pair; the other end is linked into DevDir
			// under the name the service opens for COM9.
			string drv = Path.Combine(run.Dir, "drvCOM9");
			run.Start("socat", "pty,raw,echo=0,link=" + Path.Combine(run.DevDir, "mimeRiaCOM9") + " pty,raw,echo=0,link=" + drv);
			// socat makes the links on its own time; this waits up to 50 × 100 ms, as the Port
			// constructor throws when the path is missing.
			for (int i = 0; i < 50 && !File.Exists(drv); i++) System.Threading.Thread.Sleep(100);
			run.StartDevices("127.0.4.9");
			run.PrepareService(ServiceRun.Device("COM9", "127.0.4.9", transparent), settings);
			run.StartConsole();
			// TM is logged for transparent mode and CM for compatibility mode; waiting for "ok"
			// means the service has opened its port before the test writes.
			run.Service.WaitFor("COM9 - 127.0.4.9 () " + (transparent == 1 ? "TM" : "CM") + "  ok");
			return new ServiceRun.Port(drv);
		}

		static void Echo(ServiceRun.Port port, string text)
		{
			port.Write(Bytes(text));
			Assert.Equal(text, Encoding.ASCII.GetString(port.Read(text.Length)));
		}

		[Fact]
		public void S1_ConsoleModeOpensEachPortAndStopsOnCtrlC()
		{
			using (ServiceRun run = new ServiceRun())
			{
				run.StartDriver("COM5", "COM6");
				run.StartDevices("127.0.4.2 --password secret 127.0.4.3");
				string conf = Directory.CreateDirectory(Path.Combine(run.Dir, "conf{1}")).FullName;	// braces in the path
				run.PrepareService(ServiceRun.Device("COM5", "127.0.4.2", 1) + ServiceRun.Device("COM6", "127.0.4.3", 0, "secret"), "DeviceConfigPath", conf);
				// PrepareService writes DeviceConfig.xml only into Dir and SvcDir, while the later
				// settings pair replaced its default DeviceConfigPath of Dir with conf, so the
				// file is copied there.
				File.Copy(Path.Combine(run.Dir, "DeviceConfig.xml"), Path.Combine(conf, "DeviceConfig.xml"));
				run.StartConsole();
				// Each device is numbered [i/n] in the order of the list.
				run.Service.WaitFor("[1/2] COM5 - 127.0.4.2 () TM  ok", "[2/2] COM6 - 127.0.4.3 () CM  ok");
				// The service runs under script, so the Ctrl+C byte on its input reaches it as an
				// interrupt; every port must report closed before goodbye.
				run.Service.CtrlC();
				run.Service.WaitFor("COM5 - 127.0.4.2 () closed", "COM6 - 127.0.4.3 () closed", "*** goodbye ***");

				ServiceRun.Proc usage = run.Start(Path.Combine(run.SvcDir, "mimeRia232.Service.exe"), "-?");
				usage.WaitFor("[-exe] start as Console Application");
			}
		}

		[Fact]
		public void ConsoleModeStopsOnAMissingOrEmptyConfiguration()
		{
			// null writes no DeviceConfig.xml at all; a device with an empty COM port makes the
			// file count as empty, and each case has its own message.
			foreach (string devices in new[] { null, ServiceRun.Device("", "127.0.4.2", 1) })
				using (ServiceRun run = new ServiceRun())
				{
					run.PrepareService(devices);
					run.StartConsole();
					run.Service.WaitFor(devices == null ? "Device configuration not found, empty or corrupted" : "Device configuration file is empty");
					// The service must end by itself within 10 s.
					Assert.True(run.Service.Process.WaitForExit(10000));
				}
		}

		[Fact]
		public void S3_TransparentModeBridgesBytesAndLineSettings()
		{
			using (ServiceRun run = new ServiceRun())
			{
				run.StartDriver("COM5");
				run.StartDevices("--password secret 127.0.4.2");
				run.PrepareService(ServiceRun.Device("COM5", "127.0.4.2", 1, "secret"));
				run.StartConsole();
				run.Service.WaitFor("COM5 - 127.0.4.2 () TM  ok");
				using (ServiceRun.Port com5 = run.OpenPort("COM5", 19200))
				{
					run.Devices.WaitFor("transparent open", "transparent setup 19200,8,n,1,");
					Echo(com5, "through the transparent mode");
					// Asks the device directly while the port is open; it must report itself in
					// use.
					Assert.True(new velnotec.mimeRia.mimeRiaDevice(System.Net.IPAddress.Parse("127.0.4.2")).StateInUse);
				}
			}
		}

		[Fact]
		public void S4_CompatibilityModeBridgesBytesWithPassword()
		{
			using (ServiceRun run = new ServiceRun())
			{
				run.StartDriver("COM6");
				run.StartDevices("--password secret 127.0.4.3");
				run.PrepareService(ServiceRun.Device("COM6", "127.0.4.3", 0, "secret"));
				run.StartConsole();
				run.Service.WaitFor("COM6 - 127.0.4.3 () CM  ok");
				using (ServiceRun.Port com6 = run.OpenPort("COM6", 38400))
				{
					run.Devices.WaitFor("ipEth232 open from 127.0.0.1", "ERR_None", "ipEth232 setup 38400 baud");
					Echo(com6, "through the compatibility mode");
					// a packet the mode does not expect (an error report) is logged, no error raised
					string host = System.Text.RegularExpressions.Regex.Match(run.Devices.Output, @"open from (\S+): ERR_None").Groups[1].Value;
					run.Devices.Process.StandardInput.WriteLine("error 127.0.4.3 ERR_WRONGPASSWORD to " + host);
					// The report is only logged as UNEXPECTED; the Echo after it and the absent
					// KeyNotFoundException text show the bridge kept working.
					run.Service.WaitFor("UNEXPECTED");
					Echo(com6, "after it");
					Assert.DoesNotContain("not present in the dictionary", run.Service.Output);
				}
			}
			// a write of a whole driver packet (64 KB) goes out in blocks
			using (ServiceRun run = new ServiceRun())
			{
				ServiceRun.Port drv = DriverSide(run, 0);
				drv.Write(Packet(0x31));
				Answer(drv, 0x31);
				drv.Write(Packet(0x33, new byte[65535]));
				byte[] answer;
				// Status and Read packets may come before the answer to Write, so packets are
				// taken until the 0x33 one.
				while ((answer = Next(drv))[0] != 0x33) { }
				// Length FF FF is 65535: every byte of the packet was written.
				Assert.Equal(new byte[] { 0x33, 0xFF, 0xFF }, answer);
			}
		}

		[Fact]
		public void S5_VirtualHardwareRunsWithoutDeviceAndLineStatusTestReportsLineStatus()
		{
			using (ServiceRun run = new ServiceRun())
			{
				run.StartDriver("COM5");
				run.PrepareService(ServiceRun.Device("COM5", "127.0.4.250", 1), "RunningVirtualHW", "true");
				run.StartConsole();
				run.Service.WaitFor("[TEST] DTM: run virtual HW", "COM5 - 127.0.4.250 () TM  ok");
				using (ServiceRun.Port com5 = run.OpenPort("COM5"))
				{
					com5.Write(Bytes("abc"));
					run.Driver.WaitFor("COM5 <- Open OK", "COM5 <- Write OK (3)");
				}
			}
			using (ServiceRun run = new ServiceRun())
			{
				run.StartDriver("COM5");
				run.StartDevices("127.0.4.2");
				run.PrepareService(ServiceRun.Device("COM5", "127.0.4.2", 1), "RunningLineStatusTest", "true");
				run.StartConsole();
				run.Service.WaitFor("[TEST] TransparentMode: run line status test", "COM5 - 127.0.4.2 () TM  ok");
				using (ServiceRun.Port com5 = run.OpenPort("COM5"))
				{
					Echo(com5, "x");
					run.Driver.WaitFor("COM5 <- GetLineStatus");
				}
			}
		}

		[Fact]
		public void S6_DriverCommandsReachTheDeviceAndAreAcknowledged()
		{
			using (ServiceRun run = new ServiceRun())
			{
				ServiceRun.Port drv = DriverSide(run);
				drv.Write(Packet(0x31));									// Open
				// Answers to these commands carry only a header: 01 00 after Open, 04 00 after
				// SetBaudrate, while an error gives 00 00.
				Assert.Equal(new byte[] { 0x31, 0x01, 0x00 }, Answer(drv, 0x31));
				// BitConverter gives the rate little-endian on this platform: 57600 is 00 E1 00
				// 00.
				drv.Write(Packet(0x35, BitConverter.GetBytes(57600)));		// SetBaudrate
				Assert.Equal(new byte[] { 0x35, 0x04, 0x00 }, Answer(drv, 0x35));
				drv.Write(Packet(0x37, 2, 2, 7));							// SetLineControl: 2 stop bits, even, 7 data bits
				Answer(drv, 0x37);
				run.Devices.WaitFor("transparent setup 57600,7,e,2,");
				drv.Write(Packet(0x34));									// GetBaudrate
				Assert.Equal(Packet(0x34, BitConverter.GetBytes(57600)), Answer(drv, 0x34));
				drv.Write(Packet(0x3C));									// SetDtr
				Assert.Equal(new byte[] { 0x3C, 0x01, 0x00 }, Answer(drv, 0x3C));
				run.Devices.WaitFor("transparent modem control DTR=1");
				drv.Write(Packet(0x41));									// GetModemControl: SERIAL_MCR_DTR 0x01
				Assert.Equal(Packet(0x41, 0x01, 0, 0, 0), Answer(drv, 0x41));
				drv.Write(Packet(0x33, Bytes("data")));						// Write: the count in the answer
				// The Write answer and the Read of the returned bytes may come in either order, so
				// both are taken and checked with Contains.
				byte[][] answers = { Next(drv), Next(drv) };				// and the Read of what came back
				Assert.Contains(new byte[] { 0x33, 0x04, 0x00 }, answers);
				Assert.Contains(Packet(0x32, Bytes("data")), answers);
			}
		}

		[Fact]
		public void S7_LogsToTheConfiguredFileAndTheEventLog()
		{
			using (ServiceRun run = new ServiceRun())
			{
				run.StartDriver("COM5");
				run.PrepareService(ServiceRun.Device("COM5", "127.0.4.250", 1), "RunningVirtualHW", "true");
				run.StartConsole();
				run.Service.WaitFor("COM5 - 127.0.4.250 () TM  ok");
				Assert.Contains("started with device configuration", File.ReadAllText(Path.Combine(run.SvcDir, "mimeRia232.Service.log")));
				// MONO_EVENTLOG_TYPE keeps the event log as files under Dir/eventlog; all their
				// text is joined and searched.
				string events = string.Concat(Directory.GetFiles(Path.Combine(run.Dir, "eventlog"), "*", SearchOption.AllDirectories).Select(File.ReadAllText));
				Assert.Contains("COM5 - 127.0.4.250 () TM  ok", events);
			}
		}

		[Fact]
		public void DriverPacketsAfterAnInvalidStartByteAndBadBaudRates()
		{
			using (ServiceRun run = new ServiceRun())
			{
				ServiceRun.Port drv = DriverSide(run);
				drv.Write(0x99);											// no command: discarded
				drv.Write(Packet(0x31));
				// The Open after the stray byte is still answered: the service dropped 0x99 and
				// read the next packet from its start.
				Assert.Equal(new byte[] { 0x31, 0x01, 0x00 }, Answer(drv, 0x31));
				// One rate below 2400 and one above 115200, each refused with length 00 00.
				foreach (int baud in new[] { 2399, 115201 })
				{
					drv.Write(Packet(0x35, BitConverter.GetBytes(baud)));
					Assert.Equal(new byte[] { 0x35, 0x00, 0x00 }, Answer(drv, 0x35));	// Error
				}
				run.Service.WaitFor("Received invalid command 0x99", "does not support baudrate 115201");
			}
		}

		[Fact]
		public void CompatibilityOpenWithWrongPasswordIsRefused()
		{
			using (ServiceRun run = new ServiceRun())
			{
				run.StartDriver("COM6");
				run.StartDevices("--password secret 127.0.4.3");
				run.PrepareService(ServiceRun.Device("COM6", "127.0.4.3", 0, "wrong"));
				run.StartConsole();
				// Startup logs ok even with the wrong password; the refusal only comes when an
				// application opens the port.
				run.Service.WaitFor("COM6 - 127.0.4.3 () CM  ok");
				using (ServiceRun.Port com6 = run.OpenPort("COM6"))
				{
					run.Devices.WaitFor("ERR_WRONGPASSWORD");
					run.Driver.WaitFor("COM6 <- Open Error");
				}
			}
		}

		[Fact]
		public void LostConnectionIsReportedAfterTheDeviceStopsAnswering()
		{
			using (ServiceRun run = new ServiceRun())
			{
				run.StartDriver("COM6");
				run.StartDevices("127.0.4.3");
				run.PrepareService(ServiceRun.Device("COM6", "127.0.4.3", 0));
				run.StartConsole();
				run.Service.WaitFor("COM6 - 127.0.4.3 () CM  ok");
				using (ServiceRun.Port com6 = run.OpenPort("COM6"))
				{
					run.Driver.WaitFor("COM6 <- Open OK");
					run.Devices.Stop();
					run.Service.WaitFor(45000, "127.0.4.3: lost connection [dead since 30000 msec.]");
				}
				// closed while lost: once the device is back, the port opens again
				run.StartDevices("127.0.4.3");
				System.Threading.Thread.Sleep(2 * Device.KEEP_OPEN_TIMEOUT);
				using (ServiceRun.Port com6 = run.OpenPort("COM6"))
					Echo(com6, "back again");
			}
		}
	}

	/// <summary>
	/// The service as the service manager runs it: registered by its ProjectInstaller, started and
	/// stopped by the controller (003) with the device installer and service manager stand-ins.
	/// Shares the controller's machine state, so it runs in the controller's collection.
	/// </summary>
	[Collection("Controller")]
	public class ServiceManagerTests : IDisposable
	{
		readonly ServiceRun myRun = new ServiceRun();
		readonly ServiceController myService = new ServiceController(mimeRia232WindowsService.Name);

		internal static void Register(bool install)
		{
			// Among ProjectInstaller's installers only the ServiceInstaller is run, each given a
			// context whose assemblypath is the built service program.
			foreach (Installer installer in new velnotec.mimeRia232.Service.ProjectInstaller().Installers)
			{
				// Mono's Installer runs no nested installers: the service installer is run as installutil would
				installer.Context = new InstallContext();
				installer.Context.Parameters["assemblypath"] = Path.Combine(ServiceRun.Bin("mimeRia232.Service"), "mimeRia232.Service.exe");
				if (installer is ServiceInstaller && install)
					installer.Install(new Hashtable());
				else if (installer is ServiceInstaller)
					installer.Uninstall(new Hashtable());
			}
		}

		public void Dispose()
		{
			// A running service is stopped within 10 s before it is unregistered, then the driver
			// is removed, so the next test of the collection finds neither.
			if (mimeRia232WindowsService.IsInstalled())
			{
				if (myService.Status != ServiceControllerStatus.Stopped)
				{
					myService.Stop();
					myService.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
				}
				Register(false);
			}
			if (mimeRia232DeviceDriver.IsInstalled())
				mimeRia232DeviceDriver.Uninstall();
			myRun.Dispose();
		}

		[Fact]
		public void S2_RunByTheServiceManagerStopsOnTryStopOnlyWithoutOpenPorts()
		{
			mimeRia232DeviceDriver.Install();
			Register(true);
			DeviceListDevice device = new DeviceListDevice();
			device.COMPort = "COM5";
			device.ipAddr = "127.0.4.5";
			device.TC57Format = device.TC57Header = device.TC57Len = "0";
			mimeRia232Config config = new mimeRia232Config();
			config.Serialize(new DeviceList { Items = new[] { device } }, config.FullPath);
			myRun.StartDevices("127.0.4.5");

			Assert.True(mimeRia232Controller.Start());
			myService.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(20));
			// The port path comes from the test process's own MIMERIA232_DEVICE_DIR, as this
			// service was not started through myRun.Start.
			string com5 = Path.Combine(Environment.GetEnvironmentVariable("MIMERIA232_DEVICE_DIR"), "COM5");
			using (ServiceRun.Port port = new ServiceRun.Port(com5))
			{
				myRun.Devices.WaitFor("transparent open");
				port.Write(Encoding.ASCII.GetBytes("online"));
				Assert.Equal("online", Encoding.ASCII.GetString(port.Read(6)));
				// TryStop refuses while the port is open
				Assert.False(mimeRia232Controller.Restart(true));
				Assert.Equal(ServiceControllerStatus.Running, myService.Status);
			}
			myRun.Devices.WaitFor("transparent close");
			Assert.True(mimeRia232Controller.Stop());
			Assert.Equal(ServiceControllerStatus.Stopped, myService.Status);
			Assert.False(mimeRia232DeviceDriver.IsRunning(false));
		}
	}
}
