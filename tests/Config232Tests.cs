extern alias cfg232;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Windows.Forms;
using Microsoft.Win32;
using velnotec.mimeRia;
using velnotec.mimeRia.mimeRia232;
using DeviceStandIn;
using Xunit;
using static mimeRia.Tests.FormDriver;

namespace mimeRia.Tests
{
	/// <summary>
	/// mimeRia.232 devices of the device stand-in: firmware 15 on 127.0.6.12, firmware 10 on 127.0.6.13.
	/// </summary>
	public class Devices232 : IDisposable
	{
		public StandIn Devices = StandIn.Start(("--name Dev232 --password secret --mac 00.1A.2B.3C.4D.60 127.0.6.12 " +
			"--version 10 --mac 00.1A.2B.3C.4D.61 127.0.6.13").Split(' '));

		public Devices232()
		{
			UseTools();
			// the controller supports devices by type name; names a library test registered before are read
			// once per process, without this type
			string type = ((int)DeviceType_T.mimeRia_232).ToString();
			// The table is patched only when it is already filled (Count > 0). The key is the
			// numeric device type as text, e.g. the value of DeviceType_T.mimeRia_232 written as a
			// decimal string.
			lock (mimeRiaDevice.myDeviceTypeNames)
				if (mimeRiaDevice.myDeviceTypeNames.Count > 0)
					mimeRiaDevice.myDeviceTypeNames[type] = "mimeRia_232";
		}

		public void Dispose()
		{
			Devices.Stop();
		}
	}

	/// <summary>
	/// mimeRia.232 configuration (005) through its Main and dialog, with the controller's stand-ins.
	/// </summary>
	[Collection("Controller")]
	public class Config232Tests : IClassFixture<Devices232>, IDisposable
	{
		const string MAC = "00.1A.2B.3C.4D.60";
		/// <summary>
		/// The extern alias keeps the configuration program's mimeRia namespace apart from the
		/// same-named namespace of the other referenced assemblies.
		/// </summary>
		static readonly Type Program = typeof(cfg232::mimeRia.PropertyApplication);
		readonly mimeRia232Config myConfig = new mimeRia232Config();

		public Config232Tests()
		{
			// Each test starts without a configuration file and without a file name left over from
			// an earlier export or import.
			File.Delete(myConfig.FullPath);
			FileName = null;
		}

		public void Dispose()
		{
			ControllerTests.CleanUp();
		}

		// driver and service installed as the installer leaves them
		static void InstallController()
		{
			mimeRia232DeviceDriver.Install();
			ServiceManagerTests.Register(true);
		}

		static void WaitForService()
		{
			// This throws TimeoutException if the service is not Running within 20 seconds.
			new ServiceController(mimeRia232WindowsService.Name).WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(20));
		}

		static DeviceListDevice Entry(string aMac, string aCom)
		{
			DeviceListDevice d = ControllerTests.Device(aCom, "127.0.6.12", aMac);
			d.Comment = "Dev232";
			return d;
		}

		static List<string> Open(string aAddress, Action<Form> aScript)
		{
			return RunMain(Program, new[] { aAddress, "secret" }, aScript);
		}

		[Fact] // P1
		public void StatusAndCheckShowTheControllerState()
		{
			// Without the controller installed, -status reports NOT installed and sets Result to
			// -1. Once installed, -check reports the driver version and sets Result to 0.
			Assert.Contains("Windows service 'velnotec.mimeRia.mimeRia232.Service' is NOT installed", RunMain(Program, new[] { "-status" }, null).Single());
			Assert.Equal(-1, Result);
			InstallController();
			Assert.Contains("is installed [V15.2.0.0]", RunMain(Program, new[] { "-check" }, null).Single());
			Assert.Equal(0, Result);
		}

		[Fact] // P2
		public void RestartRestartsTheControllerAndTellsIt()
		{
			InstallController();
			ControllerTests.WriteConfig(Entry(MAC, "COM5"));
			Assert.Equal(new[] { "Controller successfully Restarted." }, RunMain(Program, new[] { "-restart" }, null));
			Assert.Equal(0, Result);
			// Each COMx gets a partner mimeRiaCOMx, so one device gives NumberOfPairs=1 with two
			// port numbers.
			Assert.Equal("NumberOfPairs=1 PortNumber1=COM5 PortNumber2=mimeRiaCOM5", ControllerTests.PortPairs());
			ControllerTests.ServiceLog("[1/1] COM5 - 127.0.6.12 (" + MAC + ") TM  ok");
		}

		[Fact] // P3, P7: device info, port settings from the configuration, About; start errors
		public void OpenShowsDeviceConfigurationAndAbout()
		{
			DeviceListDevice entry = Entry(MAC, "COM7");
			entry.TotalReadTimeout = 250;
			entry.CharacterDistance = 20;
			entry.FlowControlCTS = 1;
			entry.UseTC57 = 1;
			entry.TC57Format = "2";
			entry.TC57Header = "3";
			entry.TC57Len = "5";
			entry.TransparentMode = 1;
			// ExclusiveDeviceAccess 0 shows as a checked MoreThanOneBox: the box is the inverse of
			// the saved value.
			entry.ExclusiveDeviceAccess = 0;
			ControllerTests.WriteConfig(entry);
			string browser = UseRecordingBrowser("config232-browser");
			try
			{
				// Open returns the texts of the message boxes shown. An empty list means the
				// dialog ran without any message.
				Assert.Empty(Open("127.0.6.12", f =>
				{
					Assert.Equal(MAC, Find<TextBox>(f, "MACBox").Text);
					Assert.Equal("127.0.6.12", Find<TextBox>(f, "IPBox").Text);
					Assert.Equal("Dev232", Find<TextBox>(f, "NameBox").Text);
					Assert.Equal("COM7", Find<ComboBox>(f, "ComPortBox").Text);
					Assert.Equal(250, Find<NumericUpDown>(f, "TotalReadTimeoutBox").Value);
					Assert.Equal(20, Find<NumericUpDown>(f, "CharDistanceBox").Value);
					Assert.True(Find<CheckBox>(f, "CTSBox").Checked);
					Assert.True(Find<CheckBox>(f, "UseTC57Button").Checked);
					Assert.True(Find<RadioButton>(f, "FT_2Button").Checked);
					Assert.Equal(3, Find<NumericUpDown>(f, "FTHeaderlenBox").Value);
					Assert.Equal(5, Find<NumericUpDown>(f, "FTHFramelenBox").Value);
					Assert.True(Find<RadioButton>(f, "TransparentBox").Checked);
					Assert.True(Find<CheckBox>(f, "MoreThanOneBox").Checked);
					Assert.Contains("Transparent UDP Mode", Find<TextBox>(f, "textBox2").Text);

					Assert.Contains("V15.1", f.Text);
					Assert.Contains("Configuration Plugin V15.1\r\nDriver V15.2.0.0", Find<TextBox>(f, "textBox1").Text);
					Click(Find<PictureBox>(f, "LogoBox"));
					// The recording browser writes the URL it was asked to open into a file named
					// "url". Polling allows up to 5 seconds for it to appear.
					Assert.True(WaitFor(() => File.Exists(Path.Combine(browser, "url")), 5000));
					Assert.Contains("http://www.devicevendor.example", File.ReadAllText(Path.Combine(browser, "url")));
				}));
			}
			finally
			{
				// This restores the normal tools so that the RunMain calls below do not use the
				// recording browser.
				UseTools();
			}
			// a wrong password: the error is shown, no half-built dialog
			Assert.StartsWith("System.Exception: Invalid Password", RunMain(Program, new[] { "127.0.6.12", "wrong" }, null).Single());
			Assert.Equal(-1, Result);
			// An address without a password only gets the format check. No arguments at all give
			// the usage text.
			Assert.Equal(new[] { "IPAddress 127.0.6.300 invalid format" }, RunMain(Program, new[] { "127.0.6.300" }, null));
			Assert.StartsWith("Usage:", RunMain(Program, new string[0], null).Single());
		}

		[Fact] // P4: Apply and OK save the port settings and restart the controller; "none" deletes the entry
		public void ApplyAndOkSaveThePortSettings()
		{
			InstallController();
			Assert.Empty(Open("127.0.6.12", f =>
			{
				Find<ComboBox>(f, "ComPortBox").SelectedItem = "COM9";
				Find<NumericUpDown>(f, "TotalReadTimeoutBox").Value = 500;
				Find<CheckBox>(f, "XONBox").Checked = true;
				Find<RadioButton>(f, "CompatibilityBox").Checked = true;
				Find<Button>(f, "myApplyButton").PerformClick();
				// Apply disables itself once the settings are saved.
				Assert.False(Find<Button>(f, "myApplyButton").Enabled);
			}));
			DeviceListDevice saved = myConfig.Find(MAC);
			Assert.Equal("COM9", saved.COMPort);
			Assert.Equal(500u, saved.TotalReadTimeout);
			Assert.Equal(1u, saved.FlowControlXon);
			// Choosing CompatibilityBox saves TransparentMode as 0.
			Assert.Equal(0u, saved.TransparentMode);
			Assert.Equal("NumberOfPairs=1 PortNumber1=COM9 PortNumber2=mimeRiaCOM9", ControllerTests.PortPairs());
			ControllerTests.ServiceLog("[1/1] COM9 - 127.0.6.12 (" + MAC + ") CM  ok");

			Assert.Empty(Open("127.0.6.12", f =>
			{
				Assert.Equal("COM9", Find<ComboBox>(f, "ComPortBox").Text);
				Find<ComboBox>(f, "ComPortBox").SelectedItem = "none";
				Find<Button>(f, "myOKButton").PerformClick();
			}));
			Assert.Null(myConfig.Find(MAC));
			// with no device left the service stops by itself
			new ServiceController(mimeRia232WindowsService.Name).WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(20));

			// an Apply that saves nothing ("none" for a device without entry) starts the stopped controller again
			ControllerTests.WriteConfig(Entry("00.1A.2B.3C.4D.70", "COM6"));
			// The controller stopped itself above, so it is started here before the dialog opens.
			mimeRia232Controller.Start();
			WaitForService();
			Assert.Empty(Open("127.0.6.12", f =>
			{
				Find<NumericUpDown>(f, "TotalReadTimeoutBox").Value = 300;
				Find<Button>(f, "myApplyButton").PerformClick();
				// Apply stays enabled because nothing was saved for a device without an entry. The
				// WaitForService below checks that the controller runs again anyway.
				Assert.True(Find<Button>(f, "myApplyButton").Enabled);
			}));
			WaitForService();
		}

		[Fact] // P5: the list, delete, export, import and both help boxes
		public void PortAssignmentsListDeleteExportImportAndHelp()
		{
			InstallController();
			ControllerTests.WriteConfig(Entry(MAC, "COM5"), Entry("00.1A.2B.3C.4D.70", "COM6"));
			string export = Path.Combine(MachineState.Dir, "exported.xml");
			File.Delete(export);
			List<string> boxes = Open("127.0.6.12", f =>
			{
				ListView list = Find<ListView>(f, "PortAssignmentBox");
				Find<TabControl>(f, "myTabControl").SelectedTab = Find<TabPage>(f, "Port_Page");
				Assert.Equal(new[] { MAC + " COM5", "00.1A.2B.3C.4D.70 COM6" },
					list.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text + " " + i.SubItems[1].Text));

				FileName = export;
				Find<Button>(f, "myExportButton").PerformClick();
				Assert.True(File.Exists(export));

				list.Items[1].Selected = true;
				Find<Button>(f, "DeletePortAssignmentButton").PerformClick();
				Assert.Equal(1, list.Items.Count);
				WaitForService(); // the import's restart asks it to stop

				FileName = export;
				Find<Button>(f, "myImportButton").PerformClick();
				Assert.Equal(2, list.Items.Count);

				Find<Button>(f, "myHelpConfigButton").PerformClick();
				Find<Button>(f, "myHelpDeletePortButton").PerformClick();
			});
			Assert.Equal(2, myConfig.Read().Items.Length);
			// The import adds the deleted entry back and leaves the remaining one unchanged,
			// giving Added 1 and Unchanged 1.
			Assert.Contains("Added:\t\t1\n", boxes.Single(b => b.Contains("Added:")));
			Assert.Contains("Unchanged:\t1\n", boxes.Single(b => b.Contains("Added:")));
			// The two help boxes are the last messages in order. First comes the configuration
			// help, which names the configuration file, then the delete help.
			Assert.Contains("are saved in\n" + myConfig.FullPath + ".\n", boxes[boxes.Count - 2]);
			Assert.StartsWith("Delete:\nRemoves the selected port assignment.", boxes.Last());
		}

		[Fact] // P6, P8: ping and traceroute output, Start again; the timeouts' help
		public void PingTraceRouteAndTimeoutHelp()
		{
			List<string> dialogs = Open("127.0.6.12", f =>
			{
				TextBox ping = Find<TextBox>(f, "PingBox");
				TextBox trace = Find<TextBox>(f, "TraceRouteBox");
				// Ping and traceroute start by themselves when the dialog opens. On failure the
				// message shows both outputs.
				Assert.True(WaitFor(() => ping.Text.Contains("packet loss") && trace.Text.Contains("127.0.6.12"), 20000), ping.Text + trace.Text);
				Assert.Contains("from 127.0.6.12", ping.Text);
				// Start runs them again once they are done
				Find<TabControl>(f, "myTabControl").SelectedTab = Find<TabPage>(f, "INetInfo_Page");
				// Start is clicked on every poll until the output holds two runs. Two "packet
				// loss" lines split the text into 3 parts.
				Assert.True(WaitFor(() =>
				{
					Find<Button>(f, "TraceAndPingButton").PerformClick();
					return ping.Text.Split(new[] { "packet loss" }, StringSplitOptions.None).Length == 3;
				}, 20000), ping.Text);

				Find<TabControl>(f, "myTabControl").SelectedTab = Find<TabPage>(f, "RS232_Page");
				Find<Button>(f, "TimeoutHelpButton").PerformClick();
			});
			Assert.Contains("Total Read Timeout", dialogs.Single());
		}

		[Fact] // half duplex forces no modem signals and clears flow control; timeouts held within their boxes' limits
		public void HalfDuplexAndTimeoutLimits()
		{
			DeviceListDevice entry = Entry(MAC, "COM5");
			entry.TotalReadTimeout = 40000;
			entry.CharacterDistance = 300;
			entry.FlowControlRTS = 1;
			entry.FlowControlDTR = 1;
			ControllerTests.WriteConfig(entry);
			Assert.Empty(Open("127.0.6.12", f =>
			{
				// The stored 40000 and 300 are shown clamped to the boxes' maximums of 30000 and
				// 255.
				Assert.Equal(30000, Find<NumericUpDown>(f, "TotalReadTimeoutBox").Value);
				Assert.Equal(255, Find<NumericUpDown>(f, "CharDistanceBox").Value);
				Find<CheckBox>(f, "HalfDuplexBox").Checked = true;
				// Checking half duplex checks NoModemSignalsBox by itself.
				Assert.True(Find<CheckBox>(f, "NoModemSignalsBox").Checked);
				foreach (string box in new[] { "CTSBox", "RTSBox", "DSRBox", "DTRBox", "XONBox", "NoModemSignalsBox" })
				{
					Assert.False(Find<CheckBox>(f, box).Enabled, box);
					if (box != "NoModemSignalsBox")
						Assert.False(Find<CheckBox>(f, box).Checked, box);
				}
			}));
		}

		[Fact] // the Mode group only from firmware 11 on; older devices are saved in compatibility mode
		public void ModeGroupOnlyFromFirmware11()
		{
			InstallController();
			DeviceListDevice entry = Entry("00.1A.2B.3C.4D.61", "COM5");
			entry.TransparentMode = 1;
			entry.ExclusiveDeviceAccess = 0;
			ControllerTests.WriteConfig(entry);
			Assert.Empty(Open("127.0.6.13", f =>
			{
				Assert.False(Find<GroupBox>(f, "ModeBox").Visible);
				Find<NumericUpDown>(f, "TotalReadTimeoutBox").Value = 300;
				Assert.True(Find<Button>(f, "myApplyButton").Enabled, "apply");
				Assert.True(Find<RadioButton>(f, "CompatibilityBox").Checked, "compat");
				Assert.False(Find<CheckBox>(f, "MoreThanOneBox").Checked, "exclusive");
				Find<Button>(f, "myOKButton").PerformClick();
			}));
			DeviceListDevice saved = myConfig.Find("00.1A.2B.3C.4D.61");
			// The saved values are forced to compatibility mode with exclusive access, whatever
			// the entry held before.
			Assert.Equal(0u, saved.TransparentMode);
			Assert.Equal(1u, saved.ExclusiveDeviceAccess);
		}
	}
}
