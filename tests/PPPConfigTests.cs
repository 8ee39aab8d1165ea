/*
 * Drives the PPP configuration program through FormDriver.RunMain: each test passes an address and
 * password to its Main, a script acts on the Properties dialog, and the texts of the message boxes
 * it raised are checked, with Open requiring there to be none. PPPDevices is a class fixture that
 * starts four PPP devices sharing one name, MAC and password, and each test uses its own address
 * among them. Tests that write settings reopen the dialog afterwards and read the values back from
 * the device.
 */
extern alias ppp;
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using DeviceStandIn;
using Xunit;
using static mimeRia.Tests.FormDriver;

namespace mimeRia.Tests
{
	/// <summary>
	/// PPP-10 devices of the device stand-in, one address per test so the tests keep apart.
	/// </summary>
	public class PPPDevices : IDisposable
	{
		public PPPDevices()
		{
			// Puts the tools folder on PATH for the ping and traceroute programs the dialog
			// starts.
			UseTools();
		}

		/// <summary>
		/// The field initializer runs before the constructor body, so the devices start before
		/// UseTools.
		/// </summary>
		public StandIn Devices = StandIn.Start(("--type mimeRia_PPP --name PPPtest --mac 00.1A.2B.3C.4D.5E --password secret " +
			"127.0.6.1 127.0.6.2 127.0.6.3 127.0.6.4").Split(' '));

		public void Dispose()
		{
			Devices.Stop();
		}
	}

	/// <summary>
	/// mimeRia.PPP configuration (006) through its Main and dialog.
	/// </summary>
	[Collection("WinForms")]
	public class PPPConfigTests : IClassFixture<PPPDevices>
	{
		/// <summary>
		/// The extern alias picks the PPP program's PropertyApplication; RunMain invokes its
		/// non-public static Main.
		/// </summary>
		static readonly Type Program = typeof(ppp::mimeRia.PropertyApplication);
		readonly PPPDevices myDevices;

		public PPPConfigTests(PPPDevices aDevices)
		{
			myDevices = aDevices;
		}

		static void Open(string aAddress, Action<Form> aScript)
		{
			// Passes the device password; any message box means the test failed.
			Assert.Empty(RunMain(Program, new[] { aAddress, "secret" }, aScript));
		}

		// Q1: the dialog shows the PPP setup the device holds
		[Fact]
		public void OpenShowsTheDeviceSetup()
		{
			Open("127.0.6.1", f =>
			{
				Assert.Equal("Fabrikam mimeRia.PPP Properties 10.0.0.0", f.Text);
				Assert.Equal("00.1A.2B.3C.4D.5E", Find<TextBox>(f, "MACBox").Text);
				Assert.Equal("127.0.6.1", Find<TextBox>(f, "IPBox").Text);
				Assert.Equal("PPPtest", Find<TextBox>(f, "NameBox").Text);
				Assert.Equal("0.0.0.0", Find<TextBox>(f, "GatewayBox").Text);
				Assert.Equal("255.255.255.0", Find<TextBox>(f, "SubnetBox").Text);
				Assert.Equal("115200", Find<ComboBox>(f, "BaudBox").Text);
				Assert.Equal("RTS / CTS", Find<ComboBox>(f, "HandshakeBox").Text);
				Assert.False(Find<CheckBox>(f, "UseModemBox").Checked);
				Assert.Equal("ATZ", Find<TextBox>(f, "InitDialStringBox").Text);
				Assert.Equal(10, Find<NumericUpDown>(f, "TotalReadTimeoutBox").Value);
				Assert.Equal(5, Find<NumericUpDown>(f, "IdleTimeoutBox").Value);
				Assert.Equal(1500, Find<NumericUpDown>(f, "MRUValueBox").Value);
				Assert.Equal("A0000", Find<TextBox>(f, "ACCMValueBox").Text.ToUpper());
				foreach (string box in new[] { "MRUBox", "ACCMBox", "PCOMPBox", "ACOMPBox", "MagicBox" })
					Assert.True(Find<CheckBox>(f, box).Checked, box);
				Assert.True(Find<RadioButton>(f, "GetIPBox").Checked);
				// Apply is disabled straight after loading, so filling the fields does not count
				// as an edit.
				Assert.False(Find<Button>(f, "myApplyButton").Enabled);
				Find<Button>(f, "myCancelButton").PerformClick();
			});
		}

		// Q2: Apply writes to the device and re-reads; invalid input and Cancel send nothing; OK applies and closes
		[Fact]
		public void ApplyAndOkWriteTheSetupToTheDevice()
		{
			Open("127.0.6.2", f =>
			{
				Find<TextBox>(f, "GatewayBox").Text = "127.0.6.254";
				Find<CheckBox>(f, "UseModemBox").Checked = true;
				Find<TextBox>(f, "InitDialStringBox").Text = "ATD5550100";
				Find<ComboBox>(f, "BaudBox").SelectedIndex = 2;
				Button apply = Find<Button>(f, "myApplyButton");
				Assert.True(apply.Enabled);
				apply.PerformClick();
				// After Apply the button is disabled again and the fields show what the device
				// holds.
				Assert.False(apply.Enabled);
				Assert.Equal("127.0.6.254", Find<TextBox>(f, "GatewayBox").Text);
				Assert.Equal("ATD5550100", Find<TextBox>(f, "InitDialStringBox").Text);
			});
			// an incomplete address or an empty ACCM is refused and nothing is sent; OK then keeps the dialog open
			Assert.Equal(new[] { "Some input fields are invalid", "Some input fields are invalid" }, RunMain(Program, new[] { "127.0.6.2", "secret" }, f =>
			{
				Find<TextBox>(f, "SubnetBox").Text = "255.255.0";
				Find<TextBox>(f, "InitDialStringBox").Text = "ATD1";
				Find<Button>(f, "myOKButton").PerformClick();
				Assert.Equal(DialogResult.None, f.DialogResult);
				Find<TextBox>(f, "SubnetBox").Text = "255.255.255.0";
				Find<TextBox>(f, "ACCMValueBox").Text = "";
				Find<Button>(f, "myApplyButton").PerformClick();
				Find<Button>(f, "myCancelButton").PerformClick();
			}));
			Open("127.0.6.2", f =>
			{
				Find<TextBox>(f, "InitDialStringBox").Text = "ATD2";
				// Cancel discards ATD2; the next Open still shows the value applied earlier.
				Find<Button>(f, "myCancelButton").PerformClick();
			});
			Open("127.0.6.2", f =>
			{
				Assert.Equal("255.255.255.0", Find<TextBox>(f, "SubnetBox").Text);
				Assert.Equal("ATD5550100", Find<TextBox>(f, "InitDialStringBox").Text);
				// The baud entry chosen by index 2 reads back as 9600.
				Assert.Equal("9600", Find<ComboBox>(f, "BaudBox").Text);
				Assert.True(Find<CheckBox>(f, "UseModemBox").Checked);
				Find<NumericUpDown>(f, "IdleTimeoutBox").Value = 30;
				Find<Button>(f, "myOKButton").PerformClick();
				Assert.Equal(DialogResult.OK, f.DialogResult);
			});
			Open("127.0.6.2", f =>
			{
				Assert.Equal(30, Find<NumericUpDown>(f, "IdleTimeoutBox").Value);
				Find<Button>(f, "myCancelButton").PerformClick();
			});
		}

		// Q3: ping and traceroute output, About logo, and the start errors
		[Fact]
		public void PingTraceRouteAboutAndStartErrors()
		{
			// A recording IExplore goes first on PATH; the finally block restores the plain tools
			// so later RunMain calls do not use it.
			string browser = UseRecordingBrowser("pppconfig-browser");
			try
			{
				Open("127.0.6.3", f =>
				{
					TextBox ping = Find<TextBox>(f, "PingBox");
					TextBox trace = Find<TextBox>(f, "TraceRouteBox");
					// Waits up to 20 seconds, pumping messages, while both outputs fill in; the
					// texts are added to the failure message.
					Assert.True(WaitFor(() => ping.Text.Contains("packet loss") && trace.Text.Contains("127.0.6.3"), 20000),
						ping.Text + trace.Text);
					Assert.Contains("from 127.0.6.3", ping.Text);
					Click(Find<PictureBox>(f, "LogoBox"));
					Assert.True(WaitFor(() => File.Exists(Path.Combine(browser, "url")), 5000));
					Assert.Contains("http://www.fabrikam.example", File.ReadAllText(Path.Combine(browser, "url")));
				});
			}
			finally
			{
				UseTools();
			}
			// With no script RunMain does not wait for the dialog, so the returned texts are the
			// start errors: wrong password, malformed address, no arguments.
			Assert.Contains("Invalid Password", RunMain(Program, new[] { "127.0.6.3", "wrong" }, null)[0]);
			Assert.Equal(new[] { "IPAddres 127.0.6.300 invalid format" }, RunMain(Program, new[] { "127.0.6.300" }, null));
			Assert.StartsWith("Usage:", RunMain(Program, new string[0], null)[0]);
		}

		// types into the box and leaves it
		static void Type(NumericUpDown aBox, string aText)
		{
			foreach (Control edit in aBox.Controls)
				if (edit is TextBox)
					edit.Text = aText;
			// Calls ValidateEditText by reflection so the typed text is parsed and clamped as when
			// the user leaves the box.
			typeof(UpDownBase).GetMethod("ValidateEditText", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(aBox, null);
		}

		// types aText at the end of the box, key by key through its key handling (WM_CHAR)
		static void Type(TextBox aBox, string aText)
		{
			// The caret goes to the end so the characters are appended; sending each through
			// WndProc applies the box's key filtering, which setting Text skips.
			aBox.SelectionStart = aBox.Text.Length;
			foreach (char c in aText)
				typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(aBox,
					new object[] { Message.Create(aBox.Handle, 0x0102, (IntPtr)c, IntPtr.Zero) });
		}

		// "take IP from server" writes client IP 0; ACCM is typed and goes out and back as hex; MRU stays within 128..1500
		[Fact]
		public void ClientIPAccmAndMruRules()
		{
			Open("127.0.6.4", f =>
			{
				Find<RadioButton>(f, "GiveIPBox").Checked = true;
				Find<TextBox>(f, "ClientIPBox").Text = "127.0.6.40";
				Find<TextBox>(f, "ACCMValueBox").Text = "a00";
				// a00 is set directly and ff typed after it, giving A00FF in the box and 0xA00FF
				// in the device's setup bytes.
				Type(Find<TextBox>(f, "ACCMValueBox"), "ff");
				// 2000 is above the range and comes back as 1500; later 100 comes back as 128.
				Type(Find<NumericUpDown>(f, "MRUValueBox"), "2000");
				Find<Button>(f, "myApplyButton").PerformClick();
				Assert.True(Find<RadioButton>(f, "GiveIPBox").Checked);
				Assert.Equal("127.0.6.40", Find<TextBox>(f, "ClientIPBox").Text);
				Assert.Equal("A00FF", Find<TextBox>(f, "ACCMValueBox").Text.ToUpper());
				Assert.Equal(0xA00FFu, BitConverter.ToUInt32(((PPPMode)myDevices.Devices.Find(IPAddress.Parse("127.0.6.4")).Mode).Setup, 29));
				Assert.Equal(1500, Find<NumericUpDown>(f, "MRUValueBox").Value);

				Find<RadioButton>(f, "GetIPBox").Checked = true;
				Type(Find<NumericUpDown>(f, "MRUValueBox"), "100");
				Find<Button>(f, "myApplyButton").PerformClick();
				Assert.True(Find<RadioButton>(f, "GetIPBox").Checked);
				// Switching to GetIP and applying sends client IP 0, read back as 0.0.0.0.
				Assert.Equal("0.0.0.0", Find<TextBox>(f, "ClientIPBox").Text);
				Assert.Equal(128, Find<NumericUpDown>(f, "MRUValueBox").Value);
			});
		}
	}
}
