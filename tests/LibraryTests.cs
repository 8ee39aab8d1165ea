/*
 * Tests the device library against StandIn devices: each LibraryTests fact starts a StandIn on its
 * own loopback address, talks to it through mimeRiaFinder, mimeRiaDevice or mimeRiaServerSocket,
 * and checks both what the library reports and what the StandIn recorded. Answers arrive on other
 * threads, so the tests poll with WaitFor before asserting. LibraryRuleTests check firmware
 * parsing, password changes and error decoding, building broken firmware files by rewriting lines
 * of the shipped hex file.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using DeviceStandIn;
using Microsoft.Win32;
using velnotec.mimeRia;
using Xunit;
using Convert = velnotec.mimeRia.Convert;

namespace mimeRia.Tests
{
	/// <summary>
	/// The library jobs L1-L9 (DESIGN.md section 5), each against devices of the stand-in started here on its own
	/// 127.0.0.2x address.
	/// </summary>
	[Collection("Controller")] // the device type names in the registry are shared with the setup tests
	public class LibraryTests
	{
		/// <summary>
		/// Resolved against the test assembly's base directory; Variant reads the same file, so
		/// both test classes need it in the output folder.
		/// </summary>
		internal static readonly string Firmware = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "blink-PIC18F452.hex");

		/// <summary>
		/// Polls at most 100 times with 50 ms sleeps, about 5 seconds, and returns quietly on
		/// timeout; the assertion that follows each call reports the failure.
		/// </summary>
		internal static void WaitFor(Func<bool> aCondition)
		{
			for (int i = 0; i < 100 && !aCondition(); i++)
				Thread.Sleep(50);
		}

		[Fact]
		public void L1_FinderFindsDevicesByBroadcastAndSetsTheirTime()
		{
			// Two devices on one StandIn, so a message sent to one can be shown not to reach the
			// other.
			IPAddress ip = IPAddress.Parse("127.0.0.21"), other = IPAddress.Parse("127.0.0.20");
			// The test treats Devices[0] as the device at the first address listed, ip.
			StandIn standIn = StandIn.Start(new[] { "--name", "Finder", ip.ToString(), other.ToString() });
			try
			{
				mimeRiaFinder finder = new mimeRiaFinder();
				mimeRiaDevice found = null, changed = null, foundOther = null;
				// Each event is filed by address, so the unicast check can tell which device
				// answered.
				finder.FoundEvent += delegate(mimeRiaDevice d) { if (d.Address.Equals(ip)) found = d; else if (d.Address.Equals(other)) foundOther = d; };
				finder.ChangeEvent += delegate(mimeRiaDevice d) { if (d.Address.Equals(ip)) changed = d; };
				// a message to one device reaches that device alone
				Assert.True(finder.SendMessage(new byte[] { (byte)CommonCommand.Version_Req, 15 }, new IPEndPoint(other, 3497)));
				WaitFor(() => foundOther != null);
				// Gives any stray answer from ip time to arrive before asserting that found is
				// still null.
				Thread.Sleep(300);
				Assert.NotNull(foundOther);
				Assert.Null(found);

				// the broadcast timer's work; every sixth round also sets the devices' time
				for (int i = 0; i < 6; i++)
					finder.OnBroadcastTimerEvent(null, null);
				// Waits for both the answer and the time set, because the time is only set in the
				// last of the six rounds.
				WaitFor(() => found != null && standIn.Devices[0].TimeSet);
				Assert.NotNull(found);
				Assert.Equal("Finder", found.Name);
				Assert.True(found.BroadcastAnswer && found.Alive);
				Assert.True(standIn.Devices[0].TimeSet);
				// An offset within five seconds shows that the device was given the host's current
				// clock.
				Assert.InRange(standIn.Devices[0].ClockOffset.TotalSeconds, -5, 5);

				// Renaming on the StandIn side and running one more round must raise ChangeEvent,
				// not a second FoundEvent.
				standIn.Devices[0].Name = "Renamed";
				finder.OnBroadcastTimerEvent(null, null);
				WaitFor(() => changed != null);
				// Assert.Same: the finder updates the device object it already reported instead of
				// making a new one.
				Assert.Same(found, changed);
				Assert.Equal("Renamed", changed.Name);

				// a send that fails on one adapter leaves the broadcasts on the others, and the timer running
				AsyncSocket failing = new AsyncSocket(new IPEndPoint(IPAddress.Loopback, 0), new IPEndPoint(0L, 3497));
				// Closing the socket first makes its send fail; it is inserted at the head of the
				// private mySockets list read by reflection, so renaming that field breaks this
				// test.
				failing.Close();
				((ArrayList)typeof(mimeRiaFinder).GetField("mySockets", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(finder)).Insert(0, failing);
				standIn.Devices[0].Name = "Renamed again";
				finder.OnBroadcastTimerEvent(null, null);
				WaitFor(() => changed.Name == "Renamed again");
				Assert.Equal("Renamed again", changed.Name);
			}
			finally
			{
				standIn.Stop();
			}
		}

		[Fact]
		public void L2_DeviceIsQueriedByAddress()
		{
			// The name for type code 2 is written before the device is queried so DeviceTypeName
			// can be looked up from it.
			using (RegistryKey names = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\velnotec GmbH\mimeRia\DeviceTypeNames"))
				names.SetValue("2", "mimeRia.PPP-10");
			IPAddress ip = IPAddress.Parse("127.0.0.22");
			// Each of these settings is read back and checked below.
			StandIn standIn = StandIn.Start(new[] { "--type", "2", "--version", "14", "--revision", "3", "--cpu", "0x1F60",
				"--mac", "02.00.00.00.00.22", ip.ToString() });
			mimeRiaDevice device = new mimeRiaDevice(ip);
			Assert.Equal(DeviceType_T.mimeRia_PPP, device.DeviceType);
			Assert.Equal("mimeRia.PPP-10", device.DeviceTypeName);
			Assert.Equal(14, device.Version);
			Assert.Equal(3, device.Revision);
			Assert.Equal(0x1F60u, device.CPU_ID);
			Assert.Equal("02.00.00.00.00.22", device.MAC.ToString());
			Assert.True(device.Ping());
			// the same device queried again is equal
			Assert.True(device == new mimeRiaDevice(IPAddress.Parse("127.0.0.22")));
			// Once stopped, the device no longer answers: Ping fails and a new query throws.
			standIn.Stop();
			Assert.False(device.Ping());
			// no answer to the version query: no device
			Assert.ThrowsAny<Exception>(() => new mimeRiaDevice(ip));
		}

		[Fact]
		public void L3_LoginNeedsTheRightPassword()
		{
			IPAddress ip = IPAddress.Parse("127.0.0.23");
			StandIn standIn = StandIn.Start(new[] { "--password", "secret", ip.ToString() });
			try
			{
				mimeRiaDevice device = new mimeRiaDevice(ip);
				// True because the StandIn was started with a password.
				Assert.True(device.PasswordRequired);
				Assert.False(device.Login("wrong"));
				Assert.False(device.LoggedIn);
				// A differently cased password is accepted; L5 and WrongOldPasswordIsRefused read
				// the stored password back in upper case.
				Assert.True(device.Login("Secret"));
				Assert.True(device.LoggedIn);
			}
			finally
			{
				standIn.Stop();
			}
		}

		[Fact]
		public void L4_SetName()
		{
			IPAddress ip = IPAddress.Parse("127.0.0.24");
			StandIn standIn = StandIn.Start(new[] { ip.ToString() });
			try
			{
				// A fresh device object is queried, so the name is read back from the StandIn
				// rather than from the object that set it.
				Assert.True(new mimeRiaDevice(ip).SetName("Lab 4"));
				Assert.Equal("Lab 4", new mimeRiaDevice(ip).Name);
			}
			finally
			{
				standIn.Stop();
			}
		}

		[Fact]
		public void L5_SetPassword()
		{
			IPAddress ip = IPAddress.Parse("127.0.0.25");
			StandIn standIn = StandIn.Start(new[] { "--password", "secret", ip.ToString() });
			try
			{
				// Old password first, then the new one.
				Assert.True(new mimeRiaDevice(ip).SetPassword("secret", "newpw"));
				mimeRiaDevice device = new mimeRiaDevice(ip);
				Assert.Equal("NEWPW", device.Password);
				Assert.True(device.PasswordRequired);
			}
			finally
			{
				standIn.Stop();
			}
		}

		[Fact]
		public void L6_SetIPByBroadcastThenMAC()
		{
			IPAddress ip = IPAddress.Parse("127.0.0.26"), newIP = IPAddress.Parse("127.0.0.36");
			StandIn standIn = StandIn.Start(new[] { "--mac", "02.00.00.00.00.26", ip.ToString() });
			try
			{
				mimeRiaFinder finder = new mimeRiaFinder();
				// The finder is passed in for the address change; afterwards the device answers
				// only at newIP, so the test waits for the StandIn to report the new address
				// before querying there.
				Assert.True(new mimeRiaDevice(ip).SetIP(finder, newIP, IPAddress.Parse("255.255.0.0"), IPAddress.Parse("127.0.0.1")));
				WaitFor(() => standIn.Devices[0].Address.Equals(newIP));
				mimeRiaDevice device = new mimeRiaDevice(newIP);
				Assert.Equal("02.00.00.00.00.26", device.MAC.ToString());
				Assert.Equal(IPAddress.Parse("255.255.0.0"), device.SubnetMask);
				Assert.Equal(IPAddress.Parse("127.0.0.1"), device.Gateway);

				// Six bytes, read back in the dotted hex form used by MAC.ToString.
				Assert.True(device.SetMAC(new byte[] { 0x02, 0, 0, 0, 0, 0x36 }));
				Assert.Equal("02.00.00.00.00.36", new mimeRiaDevice(newIP).MAC.ToString());
			}
			finally
			{
				standIn.Stop();
			}
		}

		[Fact]
		public void L7_UploadFirmware()
		{
			IPAddress ip = IPAddress.Parse("127.0.0.27");
			StandIn standIn = StandIn.Start(new[] { ip.ToString() });
			try
			{
				mimeRiaDevice device = new mimeRiaDevice(ip);
				int events = 0, last = -1, total = 0;
				// Counts progress callbacks; 256 events ending at index 255 with a total of 256
				// match the 256 blocks the firmware loads into.
				device.FirmwareUploadEvent += delegate(int n, int t) { events++; last = n; total = t; };
				Assert.True(device.UploadFirmware(Firmware));
				Assert.Equal(256, events);
				Assert.Equal(255, last);
				Assert.Equal(256, total);
				// Exactly one upload recorded on the StandIn side.
				Assert.Equal(1, standIn.Devices[0].FirmwareUploads);
				// GOTO 0x40 at the reset vector, first word of the file
				Assert.Equal(0xEF20, standIn.Devices[0].Flash[0]);
			}
			finally
			{
				standIn.Stop();
			}
		}

		[Fact]
		public void L8_ErrorReportsAreReceivedWithTheirMessages()
		{
			IPAddress ip = IPAddress.Parse("127.0.0.28");
			StandIn standIn = StandIn.Start(new[] { ip.ToString() });
			// Listens for error reports; the StandIn sends to loopback port 3497. It is closed
			// after the StandIn is stopped, in the finally block.
			mimeRiaServerSocket server = new mimeRiaServerSocket();
			try
			{
				string[] messages = null;
				server.OnRecvErrorEvent += delegate(Common_Error_T e, string[] m, IPEndPoint sender)
				{
					// Only reports from this test's device are kept.
					if (sender.Address.Equals(ip))
						messages = m;
				};
				standIn.Devices[0].SendError(new IPEndPoint(IPAddress.Loopback, 3497), mimeRiaErrors.ERR_WRONGPASSWORD);
				WaitFor(() => messages != null);
				Assert.Equal(new[] { "The Password is wrong" }, messages);
			}
			finally
			{
				standIn.Stop();
				server.Close();
			}
		}

		[Fact]
		public void L9_LocalNetworkSettings()
		{
			// Reads the host's own settings with no StandIn; Assert.Equal on sequences is
			// order-sensitive, so the DNS list must equal the per-adapter lists concatenated in
			// adapter order, and the address list must leave out every loopback address.
			NetworkConfiguration.AdapterTCPIPSettings[] adapters =
				NetworkConfiguration.GetTCPIPSettings().Cast<NetworkConfiguration.AdapterTCPIPSettings>().ToArray();
			Assert.Contains(adapters, a => a._ips != null && a._ips.Contains(IPAddress.Loopback));
			Assert.Equal(adapters.Where(a => a._dnsServers != null).SelectMany(a => a._dnsServers),
				NetworkConfiguration.GetDNSServers().Cast<IPAddress>());
			Assert.DoesNotContain(NetworkConfiguration.GetIPAddressList().Cast<IPAddress>(), IPAddress.IsLoopback);
		}
	}

	/// <summary>
	/// The rules the jobs rest on: firmware files, passwords, error codes.
	/// </summary>
	public class LibraryRuleTests
	{
		/// <summary>
		/// Writes a changed copy of the firmware file to the temp folder under a name built from
		/// aName, so each variant gets its own file; aChange gets all lines and returns the lines
		/// to write.
		/// </summary>
		static string Variant(string aName, Func<string[], string[]> aChange)
		{
			string path = Path.Combine(Path.GetTempPath(), "mimeRia-tests-" + aName + ".hex");
			File.WriteAllLines(path, aChange(File.ReadAllLines(LibraryTests.Firmware)));
			return path;
		}

		[Fact]
		public void FirmwareFileIsAcceptedOrRefused()
		{
			mimeRiaFirmware fw = new mimeRiaFirmware();
			Assert.True(fw.Load(LibraryTests.Firmware));
			Assert.Equal("PIC18F452", fw.CPU);
			Assert.Equal(256, fw.Blocks.Length);
			// the running total is the sum of all block sums
			Assert.Equal((ushort)fw.Blocks.Sum(b => b.BlockCRC), fw.Blocks[255].TotalCRC);

			// One data byte of the first record changes while its trailing checksum byte stays, so
			// loading must fail on the checksum.
			string badChecksum = Variant("checksum", l => l.Select(x => x.Replace(":0400000020EF00F0FD", ":0400000021EF00F0FD")).ToArray());
			Assert.Contains("checksum", Assert.ThrowsAny<Exception>(() => new mimeRiaFirmware().Load(badChecksum)).Message);
			string otherCpu = Variant("cpu", l => l.Select(x => x.Replace("PIC18F452", "PIC16F84")).ToArray());
			Assert.Contains("not a valid firmware", Assert.ThrowsAny<Exception>(() => new mimeRiaFirmware().Load(otherCpu)).Message);
			// Dropping the first two lines leaves too few blocks.
			string tooShort = Variant("short", l => l.Skip(2).ToArray());
			Assert.Contains("not a valid firmware", Assert.ThrowsAny<Exception>(() => new mimeRiaFirmware().Load(tooShort)).Message);

			// a device with a PIC18F87J60 takes no PIC18F452 firmware
			IPAddress ip = IPAddress.Parse("127.0.0.29");
			StandIn standIn = StandIn.Start(new[] { "--cpu", "0x1F60", ip.ToString() });
			try
			{
				Exception e = Assert.ThrowsAny<Exception>(() => new mimeRiaDevice(ip).UploadFirmware(LibraryTests.Firmware));
				Assert.Contains("not compatible", e.Message);
				// No upload counted: the CPU check happens before anything is sent.
				Assert.Equal(0, standIn.Devices[0].FirmwareUploads);
			}
			finally
			{
				standIn.Stop();
			}
		}

		[Fact]
		public void WrongOldPasswordIsRefused()
		{
			IPAddress ip = IPAddress.Parse("127.0.0.31");
			StandIn standIn = StandIn.Start(new[] { "--password", "secret", ip.ToString() });
			try
			{
				Assert.False(new mimeRiaDevice(ip).SetPassword("wrong", "newpw"));
				// A refused change leaves the stored password as it was, in upper case.
				Assert.Equal("SECRET", new mimeRiaDevice(ip).Password);
			}
			finally
			{
				standIn.Stop();
			}
		}

		[Fact]
		public void ErrorPacketDecodesToItsMessages()
		{
			byte[] packet = { (byte)CommonCommand.Error, 15, 0, 15, 2, (byte)mimeRiaErrors.ERR_FIRMWARE_UPLOAD_CRC,
				(byte)mimeRiaErrors.ERR_INVALID_SOCKET, 0, 0, 0, 0, 0 };
			// The packet carries two error codes; they decode to two messages in the same order.
			Common_Error_T error = (Common_Error_T)Convert.ToObject(packet, typeof(Common_Error_T));
			Assert.Equal(new[] { "The Firmware Upload CRC is wrong, the process is breaking off", "Socket is not available" },
				MimeRiaErrorMessages.GetAllMessage(error));

			// an error in a device's answer names its code
			byte[] answer = { (byte)CommonCommand.Response, 15, (byte)CommonCommand.Firmware_Upload, (byte)mimeRiaErrors.ERR_FIRMWARE_UPLOAD_CRC };
			// CheckAnswer reports an error code found in a device's answer by its enum name.
			Exception e = Assert.ThrowsAny<Exception>(() => mimeRiaDevice.CheckAnswer(answer, CommonCommand.Firmware_Upload));
			Assert.Contains("ERR_FIRMWARE_UPLOAD_CRC", e.Message);
		}
	}
}
