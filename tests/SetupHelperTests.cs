/*
 * Runs SetupHelper's ForAdvancedInstaller.Main with -I or -U and a version, as the installer does,
 * and then checks the registry, the driver, the service and the configuration files. Run expects
 * Main to show no message box and returns its code; Box expects one, checks the code and returns
 * the box's text. Each test starts with no device configuration file, and Dispose removes the
 * controller state, both vendor key trees, the old configuration folder and the cached device type
 * names, so no case sees another's leftovers.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using DeviceStandIn;
using Microsoft.Win32;
using SetupHelper;
using velnotec.mimeRia;
using velnotec.mimeRia.mimeRia232;
using Xunit;
using Xunit.Sdk;

namespace mimeRia.Tests
{
	/// <summary>
	/// SetupHelper (008) jobs H1-H3 through ForAdvancedInstaller.Main, as the installer runs it, and the rules of
	/// install and uninstall. Shares the controller's state (registry, services, DeviceConfig.xml).
	/// </summary>
	[Collection("Controller")]
	public class SetupHelperTests : IDisposable
	{
		const string COMPANY = @"SOFTWARE\velnotec GmbH";
		const string SIEMENS = @"SOFTWARE\Siemens";

		// where V15.0 kept the device configuration
		static readonly string OldConfigDir = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "velnotec GmbH", "mimeRia232");
		static readonly string OldConfigFile = Path.Combine(OldConfigDir, mimeRia232Config.ConfigurationFile);

		readonly mimeRia232Config myConfig = new mimeRia232Config();

		public SetupHelperTests()
		{
			// File.Delete does nothing when the file is missing, so this only makes sure none is
			// left.
			File.Delete(myConfig.FullPath);
		}

		public void Dispose()
		{
			ControllerTests.CleanUp();
			Registry.LocalMachine.DeleteSubKeyTree(COMPANY, false);
			Registry.LocalMachine.DeleteSubKeyTree(SIEMENS, false);
			if (Directory.Exists(OldConfigDir))
				Directory.Delete(OldConfigDir, true);
			mimeRiaDevice.myDeviceTypeNames.Clear();
		}

		// runs Main, which shows no message box: one that shows is closed and fails the test
		static int Run(params string[] args)
		{
			int rc = 0;
			string box;
			try
			{
				// A text returned by CloseBox means a box showed and fails the test; a
				// NotNullException from it is taken as no box, and Main's code is passed on.
				box = ControllerTests.CloseBox(() => rc = ForAdvancedInstaller.Main(args));
			}
			catch (NotNullException)
			{
				return rc;
			}
			throw new XunitException("unexpected message box: " + box);
		}

		// runs Main, which shows one message box, and returns the box's text
		static string Box(int expected, params string[] args)
		{
			int rc = 0;
			string text = ControllerTests.CloseBox(() => rc = ForAdvancedInstaller.Main(args));
			Assert.Equal(expected, rc);
			return text;
		}

		void WriteConfig(string file)
		{
			DeviceList dl = new DeviceList();
			dl.Items = new[] { ControllerTests.Device("COM5", "127.0.0.2", "00.11.22.33.44.55") };
			myConfig.Serialize(dl, file);
		}

		static void SetVersion(string key, string version)
		{
			// The key is created even when version is null, so a key without a Version value
			// exists for the checks that look for it.
			using (RegistryKey k = Registry.LocalMachine.CreateSubKey(key))
				if (version != null)
					k.SetValue("Version", version);
		}

		[Fact] // H1
		public void InstallRegistersDriverAndSoftwareMovesTheV15ConfigurationAndStartsTheController()
		{
			// The service is registered first, as the later check reads its log and needs it
			// running.
			ServiceManagerTests.Register(true);
			Directory.CreateDirectory(OldConfigDir);
			WriteConfig(OldConfigFile);

			Assert.Equal(0, Run("-I", "15.1"));

			Assert.True(mimeRia232DeviceDriver.IsInstalled());
			using (RegistryKey k = Registry.LocalMachine.OpenSubKey(COMPANY + @"\MimeRia"))
				Assert.Equal("15.1", k.GetValue("Version"));
			using (RegistryKey k = Registry.LocalMachine.OpenSubKey(COMPANY + @"\EthernetTerminal"))
				Assert.Equal("", k.GetValue("License"));
			Assert.Equal("127.0.0.2", myConfig.Read().Items.Single().ipAddr);
			// The V15.0 folder is moved, not copied: it is gone afterwards.
			Assert.False(Directory.Exists(OldConfigDir));
			ControllerTests.ServiceLog("[1/1] COM5 - 127.0.0.2 (00.11.22.33.44.55) TM  ok");
			Assert.True(mimeRia232DeviceDriver.IsRunning(true));

			// devices are named by the registered type names (read once per process): 26 is not the enum's IO_Extension
			mimeRiaDevice.myDeviceTypeNames.Clear();
			StandIn standIn = StandIn.Start(new[] { "--type", "26", "127.0.8.2" });
			try
			{
				Assert.Equal("IO-Extension", new mimeRiaDevice(IPAddress.Parse("127.0.8.2")).DeviceTypeName);
			}
			finally
			{
				standIn.Stop();
			}
		}

		[Fact] // H2
		public void UninstallStopsTheControllerRemovesTheKeysAndTheDriver()
		{
			ServiceManagerTests.Register(true);
			WriteConfig(myConfig.FullPath);
			Assert.Equal(0, Run("-I", "15.1"));
			// Waits for the service to run, so uninstall has to stop it.
			new ServiceController(mimeRia232WindowsService.Name).WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(20));

			Assert.Equal(0, Run("-U", "15.1"));

			Assert.False(mimeRia232WindowsService.IsRunning(true));
			Assert.False(mimeRia232DeviceDriver.IsInstalled());
			// With no other subkey left, the whole COMPANY key goes; the last test covers the case
			// where it stays.
			Assert.Null(Registry.LocalMachine.OpenSubKey(COMPANY));
		}

		[Fact] // H3
		public void NoArgumentsDoNothingAndAnUnknownOptionShowsTheUsage()
		{
			Assert.Equal(0, Run());
			Assert.Null(Registry.LocalMachine.OpenSubKey(COMPANY));
			Assert.False(mimeRia232DeviceDriver.IsInstalled());

			Assert.Contains("-I <version number>\tinstall mimeRia", Box(0, "-X"));
		}

		[Fact] // the same version installs again only without the driver
		public void SameVersionIsRefusedWhileTheDriverIsInstalled()
		{
			Assert.Equal(0, Run("-I", "15.1"));
			// The same version with the driver present returns -1 and shows a box.
			Assert.Contains("velnotec mimeRia232 Port Driver detected.\nPlease uninstall", Box(-1, "-I", "15.1"));

			mimeRia232DeviceDriver.Uninstall();
			Assert.Equal(0, Run("-I", "15.1"));
		}

		[Fact] // older versions, also under the Siemens name, are refused before the driver is touched
		public void OlderAndSiemensVersionsAreRefusedAsObsolete()
		{
			SetVersion(COMPANY + @"\MimeRia", "15");
			Assert.Contains("Obsolete version 15 of 'mimeria Config' detected", Box(-1, "-I", "15.1"));
			// Each key tree is deleted before the next case, so only one old product is present at
			// a time.
			Registry.LocalMachine.DeleteSubKeyTree(COMPANY);

			SetVersion(COMPANY + @"\velnotec Ethernet Products", null);
			Assert.Contains("Obsolete version of \n'mimeria Config' detected", Box(-1, "-I", "15.1"));
			Registry.LocalMachine.DeleteSubKeyTree(COMPANY);

			SetVersion(SIEMENS + @"\MimeRia", "14");
			Assert.Contains("Obsolete version 14 of 'Siemens Serial Ethernet (SieMOD / SieHUB Configuration)' detected", Box(-1, "-I", "15.1"));
			Registry.LocalMachine.DeleteSubKeyTree(SIEMENS);

			SetVersion(SIEMENS + @"\Siemens Serial Ethernet", null);
			Assert.Contains("Obsolete version of \n'Siemens Serial Ethernet (mimeRia Config)' detected", Box(-1, "-I", "15.1"));

			// None of the refused installs left the driver installed.
			Assert.False(mimeRia232DeviceDriver.IsInstalled());
		}

		[Fact] // only 15.x with x > 0 takes the V15.0 configuration along
		public void V15ConfigurationStaysForOtherVersions()
		{
			foreach (string version in new[] { "15", "15.0", "16.1" })
			{
				Directory.CreateDirectory(OldConfigDir);
				WriteConfig(OldConfigFile);

				Assert.Equal(0, Run("-I", version));

				Assert.True(File.Exists(OldConfigFile), version);
				// Read returns null: no configuration was moved.
				Assert.Null(myConfig.Read());
				// Driver and keys are removed between versions, or the next -I would be refused by
				// the driver check or the obsolete-version check.
				mimeRia232DeviceDriver.Uninstall();
				Registry.LocalMachine.DeleteSubKeyTree(COMPANY);
			}
		}

		[Fact]
		public void UninstallKeepsTheCompanyKeyWhileAnotherProductKeyRemains()
		{
			Assert.Equal(0, Run("-I", "15.1"));
			Registry.LocalMachine.CreateSubKey(COMPANY + @"\OtherProduct").Close();

			Assert.Equal(0, Run("-U", "15.1"));

			using (RegistryKey k = Registry.LocalMachine.OpenSubKey(COMPANY))
			{
				// Only OtherProduct remains: uninstall removed its own subkeys but kept their
				// parent.
				Assert.Equal(1, k.SubKeyCount);
				Assert.NotNull(k.OpenSubKey("OtherProduct"));
			}
		}
	}
}
