/*
 * A tabbed settings dialog for one networked serial device: the constructor logs in to the device
 * at the given address, loads that device's entry from a shared configuration list into the
 * controls, and starts ping and trace-route runs against the address. Settings2Controls and
 * Controls2Settings move values between that entry and the controls. Any edit fires Form_Modified,
 * which enables Apply, and DoApply stops the serial driver controller, writes the entry (or
 * deletes it when the port is "none") and restarts the controller. Non-admin users get most
 * editing controls disabled, and the port-assignment tab lists, deletes, imports and exports
 * entries of the same static list.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using velnotec.mimeRia;
using velnotec.mimeRia.mimeRia232;

namespace mimeRia
{

	public class Properties : Form
	{
		/// <summary>
		/// Logged-in device; its address, MAC, name, password and version feed the controls, the
		/// saved entry and the title.
		/// </summary>
		private mimeRiaDevice myDevice;
		private ErrorProvider myErrorProvider;
		/// <summary>
		/// Set once in InitializeApplication; AllowChanges reads it.
		/// </summary>
		private bool myIsAdmin;
		/// <summary>
		/// This device's entry in the shared configuration list; Controls2Settings overwrites its
		/// fields before saving it.
		/// </summary>
		private DeviceListDevice myConfig;
		/// <summary>
		/// Both callers are started once in the constructor and restarted only from
		/// TraceAndPingButton_Click.
		/// </summary>
		private ProcessCaller myPingProcessCaller;
		private ProcessCaller myTraceRouteProcessCaller;
		private System.Windows.Forms.TabControl myTabControl;
		private System.Windows.Forms.TabPage TCPIP_Page;
		private System.Windows.Forms.TabPage RS232_Page;
		private System.Windows.Forms.TabPage TC57_Page;
		private System.Windows.Forms.TabPage INetInfo_Page;
		private System.Windows.Forms.TabPage About_Page;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.GroupBox groupBox8;
		private System.Windows.Forms.Label Label1;
		private System.Windows.Forms.Label Label2;
		private System.Windows.Forms.Label Label3;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.TextBox TraceRouteBox;
		private System.Windows.Forms.TextBox PingBox;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.TextBox MACBox;
		private MaskedTextBox.MaskedTextBox IPBox;
		private System.Windows.Forms.TextBox NameBox;
		private System.Windows.Forms.Button myOKButton;
		private System.Windows.Forms.Button myApplyButton;
		private System.Windows.Forms.Button myCancelButton;
		private System.Windows.Forms.PictureBox LogoBox;
		private System.Windows.Forms.CheckBox UseTC57Button;
		private mimeRia.CheckedUpDown FTHeaderlenBox;
		private mimeRia.CheckedUpDown FTHFramelenBox;
		private System.Windows.Forms.RadioButton FT_3Button;
		private System.Windows.Forms.RadioButton FT_2Button;
		private System.Windows.Forms.RadioButton FT_1_2Button;
		private System.Windows.Forms.RadioButton FT_1_1Button;
		private System.Windows.Forms.Button TraceAndPingButton;
		private System.Windows.Forms.Button TimeoutHelpButton;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label12;
		private mimeRia.CheckedUpDown CharDistanceBox;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label10;
		private mimeRia.CheckedUpDown TotalReadTimeoutBox;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox ComPortBox;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.CheckBox HalfDuplexBox;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.CheckBox NoModemSignalsBox;
		private System.Windows.Forms.TabPage Port_Page;
		private System.Windows.Forms.GroupBox groupBoxDeletePort;
		private System.Windows.Forms.Button myHelpDeletePortButton;
		private System.Windows.Forms.Button myDeleteportAssignmentButton;
		private System.Windows.Forms.ListView PortAssignmentBox;
		private System.Windows.Forms.ColumnHeader MAC_Column;
		private System.Windows.Forms.ColumnHeader Port_Column;
		private System.Windows.Forms.ColumnHeader IP_Column;
		private System.Windows.Forms.GroupBox groupBoxConfig;
		private System.Windows.Forms.Button myHelpConfigButton;
		private System.Windows.Forms.Button myExportButton;
		private System.Windows.Forms.Button myImportButton;
		private System.Windows.Forms.ColumnHeader Comment_Column;

		public Properties(IPAddress aAddress, string Password)
		{
			//
			// Required for Windows Form Designer support
			//
			try 
			{
				// Runs first because every later step reads or writes controls.
				InitializeComponent();

				myErrorProvider = new ErrorProvider(this);

				// Must come before the list read and Settings2Controls, which both need myDevice.
				OpenDevice(aAddress, Password);
				
				// The device is looked up in the shared static list.
				myConfig = myMimeRia232ConfigList.Read(myDevice);
				Settings2Controls();

				// Runs after OpenDevice because SetAboutTextAndTitle reads the device version.
				InitializeApplication();

				myTraceRouteProcessCaller = new ProcessCaller(this);
				myTraceRouteProcessCaller.FileName = "tracert.exe";
				myTraceRouteProcessCaller.Arguments = aAddress.ToString();
				myTraceRouteProcessCaller.StdErrReceived += new DataReceivedHandler(OnTraceRouteStreamInfo);
				myTraceRouteProcessCaller.StdOutReceived += new DataReceivedHandler(OnTraceRouteStreamInfo);
				myTraceRouteProcessCaller.Start();

				myPingProcessCaller = new ProcessCaller(this);
				myPingProcessCaller.FileName = "ping.exe";
				myPingProcessCaller.Arguments = aAddress.ToString();
				myPingProcessCaller.StdErrReceived += new DataReceivedHandler(OnPingStreamInfo);
				myPingProcessCaller.StdOutReceived += new DataReceivedHandler(OnPingStreamInfo);
				myPingProcessCaller.Start();
				
				// Filling the controls fires their change handlers, so Apply is switched off again
				// and the form opens with no pending change.
				myApplyButton.Enabled = false;
			}
			catch(Exception Ex) 
			{
				mimeRiaMessages.Log(Ex.Message);
				// Rethrows so the caller gets no half-built form; the error is logged here as well
				// as inside OpenDevice.
				throw;
			}
		}

		private void DisallowChanges()
		{
			myApplyButton.Enabled = false;
		}

		private void AllowChanges()
		{
			// Apply is enabled only for admins here; DisallowChanges has no such check.
			if (myIsAdmin)
			{
				myApplyButton.Enabled = true;
			}
		}

		private void InitializeApplication()
		{
			SetAboutTextAndTitle();

			// Called before myIsAdmin is read, so Apply starts disabled for every user.
			DisallowChanges();

			myIsAdmin = mimeRiaSecurity.IsAdmin();
			if (myIsAdmin)
			{
				return;
			}

			// For non-admins only the RS232, port-assignment, INet info and About pages stay
			// enabled; the TCP/IP and TC57 pages are disabled.
			foreach(TabPage TP in myTabControl.TabPages)
			{
				if (TP.Name != "RS232_Page" && TP.Name != "Port_Page" && TP.Name != "About_Page" && TP.Name != "INetInfo_Page")
				{
					TP.Enabled = false;
				}
			}

			// On the pages that stay enabled, the COM port group, the timeouts, the assignment
			// list, Delete and Import are still locked, leaving Export and the help buttons
			// usable.
			groupBox5.Enabled = false;

			TotalReadTimeoutBox.Enabled = false;
			CharDistanceBox.Enabled = false;
			PortAssignmentBox.Enabled = false;
			myDeleteportAssignmentButton.Enabled = false;
			myImportButton.Enabled = false;
		}

		public static string GetExtendedInfo(IPAddress aAddress, byte[] MAC)
		{
			MACAddrT MyMAC = new MACAddrT(MAC);
			// The list is keyed by the MAC's string form; with no entry the result is an empty
			// string.
			DeviceListDevice Device = myMimeRia232ConfigList.Find(MyMAC.ToString());
			if (Device == null)
				return "";
			return Device.COMPort;
		}

		/// <summary>
		/// On failure this logs, closes the form and rethrows. The constructor's catch then logs
		/// and hands it on to the caller, so the config read, the control setup and both
		/// diagnostic processes are skipped.
		/// </summary>
		private void OpenDevice(IPAddress aAddress, string Password)
		{
			try 
			{
				myDevice = new mimeRiaDevice(aAddress);
				if (!myDevice.Login(Password))
				{
					Thread.Sleep(3000); // avoids trying out tons of passwords
					throw new Exception("Invalid Password");
				}
			}
			catch(Exception Ex) 
			{
				mimeRiaMessages.Log(Ex);
				Close();
				throw Ex;
			}
		}

		/// <summary>
		/// Builds the port choices: defaultValue first when non-empty, then each COM1 to COM255 not
		/// already in the SerialCOMM table, plus exceptValue even if it is there. Example: table
		/// holds COM1 and COM3, exceptValue "COM3", default "none" gives none, COM2, COM3, COM4
		/// through COM255. Settings2Controls passes "none", so index 0 always means no port.
		/// </summary>
		private static string[] AvailableComPorts(string exceptValue, string defaultValue)
		{
			ArrayList AvailableComPortNames = new ArrayList();
			Hashtable SerialPorts = SerialCOMM.Read();

			if (defaultValue != "") AvailableComPortNames.Add(defaultValue);
    
			string ComPortName;
			for(int i = 1; i <= 255; i++) 
			{
				ComPortName = string.Format("COM{0}", i);
				// Keeps the device's own port in the list even when the table already records it
				// as used.
				if (!SerialPorts.Contains(ComPortName) || ComPortName == exceptValue)
				{
					AvailableComPortNames.Add(ComPortName);
				}
			}
			return (string[]) AvailableComPortNames.ToArray(typeof(string));
		}

		private void Settings2Controls()
		{
			IPBox.Text = myDevice.Address.ToString();
			MACBox.Text = myDevice.MAC.ToString();
			NameBox.Text = myDevice.Name;

			string MyPassword = mimeRiaPassword.Encode(myConfig.Password);

			// Each assignment below fires the control's change handler, which enables Apply.
			CharDistanceBox.Value = (decimal)myConfig.CharacterDistance;
			TotalReadTimeoutBox.Value = (decimal)myConfig.TotalReadTimeout;
			NoModemSignalsBox.Checked = (myConfig.NoModemSignals == 1);
			HalfDuplexBox.Checked = (myConfig.HalfDuplex == 1);
			UseTC57Button.Checked = (myConfig.UseTC57 == 1);

			ComPortBox.Items.AddRange(AvailableComPorts(myConfig.COMPort, "none"));

			// An empty port is shown as "none" so the selection matches item 0.
			if (myConfig.COMPort == "") myConfig.COMPort = "none";
			ComPortBox.SelectedItem = myConfig.COMPort;

			// Header length is read from the entry only for format FT2 or higher, frame length
			// only for FT1.2 or higher; otherwise both show 2. A non-numeric format string makes
			// the conversion throw, which the constructor logs and rethrows.
			if (myConfig.TC57Format.Equals("") || Convert.ToUInt32(myConfig.TC57Format) < (uint)TC57Format.FormatFT2)
			{
				FTHeaderlenBox.Value = 2;
			}
			else
			{
				FTHeaderlenBox.Value = Convert.ToUInt32(myConfig.TC57Header);
			}

			if (myConfig.TC57Format.Equals("") || Convert.ToUInt32(myConfig.TC57Format) < (uint)TC57Format.FormatFT1_2)
			{
				FTHFramelenBox.Value = 2;
			}
			else
			{
				FTHFramelenBox.Value = Convert.ToUInt32(myConfig.TC57Len);
			}

			uint convertedTC57Format = 0;
			if ("" != myConfig.TC57Format)
			{
				convertedTC57Format = UInt32.Parse(myConfig.TC57Format);
			}

			// The value is cut to a byte before matching; any value that is not one of the four
			// formats selects FT1.1.
			switch((byte)convertedTC57Format)
			{
				case (byte)TC57Format.FormatFT1_1:
					FT_1_1Button.Checked = true;
					break;
				case (byte)TC57Format.FormatFT1_2:
					FT_1_2Button.Checked = true;
					break;
				case (byte)TC57Format.FormatFT2:
					FT_2Button.Checked = true;
					break;
				case (byte)TC57Format.FormatFT3:
					FT_3Button.Checked = true;
					break;
				default:
					FT_1_1Button.Checked = true;
					break;
			}

			// Called explicitly because checking a radio button that is already checked fires no
			// event; it may also reset the length boxes to 2.
			UpdateTC57CheckedState();
		}

		private bool Controls2Settings()
		{
			System.String myComPort = (System.String) ComPortBox.SelectedItem;
			myConfig.COMPort = myComPort;
			// Transparent mode is always written as 0.
			myConfig.TransparentMode = 0;

			// FT1.1 is kept when no radio button is checked.
			TC57Format myTC57Format = TC57Format.FormatFT1_1;

			if (FT_1_1Button.Checked)
				myTC57Format = TC57Format.FormatFT1_1;
			else
				if (FT_1_2Button.Checked)
					myTC57Format = TC57Format.FormatFT1_2;
				else
					if (FT_2Button.Checked)
						myTC57Format = TC57Format.FormatFT2;
					else
						if (FT_3Button.Checked)
							myTC57Format = TC57Format.FormatFT3;

			// MAC, address and comment come from the device, not from the read-only boxes.
			myConfig.macID = myDevice.MAC.ToString();
			myConfig.ipAddr = myDevice.Address.ToString();
			myConfig.Comment = myDevice.Name;

			myConfig.Password = mimeRiaPassword.Encode(myDevice.Password);

			myConfig.CharacterDistance = (uint) CharDistanceBox.Value;
			myConfig.TotalReadTimeout = (uint) TotalReadTimeoutBox.Value;
			myConfig.NoModemSignals = (uint) (NoModemSignalsBox.Checked ? 1 : 0);
			myConfig.HalfDuplex = (uint) (HalfDuplexBox.Checked ? 1 : 0);
			myConfig.UseTC57 = (uint) (UseTC57Button.Checked ? 1 : 0);
			myConfig.TC57Format = ((byte) myTC57Format).ToString();
			myConfig.TC57Len = FTHFramelenBox.Value.ToString();
			myConfig.TC57Header = FTHeaderlenBox.Value.ToString();

			// Choosing "none" removes this device's entry instead of saving it; either way the
			// list's bool result tells DoApply whether it was stored.
			if (myConfig.COMPort == "none")
			{
				return myMimeRia232ConfigList.Delete(myConfig);
			}
			return myMimeRia232ConfigList.Update(myConfig);
		}

		private void DoApply()
		{
			try 
			{
				Cursor.Current = Cursors.WaitCursor;

				// If the driver cannot be stopped nothing is saved and Apply stays enabled.
				if (!mimeRia232Controller.Stop())
				{
					return;
				}

				// The driver is stopped now: when the list is not saved, it is started again on the
				// configuration it had.
				bool saved = false;
				try
				{
					saved = Controls2Settings();
				}
				finally
				{
					if (!saved)
					{
						mimeRia232Controller.Start();
					}
				}
				if (!saved)
				{
					return;
				}

				// Item 0 is "none", so after deleting the entry the controls go back to their
				// defaults.
				if (ComPortBox.SelectedIndex == 0) 
				{
					SetDefaultValues();
				}

				// Apply is disabled only when the restart succeeds; otherwise the user can retry.
				if (mimeRia232Controller.Restart(false))
				{
					DisallowChanges();
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show("Change configuration failed.\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			finally 
			{
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Each assignment fires its change handler and enables Apply; DoApply then disables it
		/// after a successful restart.
		/// </summary>
		private void SetDefaultValues()
		{
			UseTC57Button.Checked = false;
			FT_1_1Button.Checked = true;

			ComPortBox.SelectedIndex = 0;
			NoModemSignalsBox.Checked = false;
			HalfDuplexBox.Checked = false;

			// The timeout labels show milliseconds, so these are 100 ms total read and 10 ms
			// character distance.
			TotalReadTimeoutBox.Value = 100;
			CharDistanceBox.Value = 10;
		}

		private void OnTraceRouteStreamInfo(object sender, velnotec.mimeRia.DataReceivedEventArgs e)
		{
			// Blank output lines are dropped.
			if (e.Text != "")
			{
				TraceRouteBox.AppendText(e.Text + System.Environment.NewLine);
			}
		}

		private void OnPingStreamInfo(object sender, velnotec.mimeRia.DataReceivedEventArgs e)
		{
			if (e.Text != "")
			{
				PingBox.AppendText(e.Text + System.Environment.NewLine);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Properties));
			this.myTabControl = new System.Windows.Forms.TabControl();
			this.TCPIP_Page = new System.Windows.Forms.TabPage();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.Label3 = new System.Windows.Forms.Label();
			this.NameBox = new System.Windows.Forms.TextBox();
			this.Label2 = new System.Windows.Forms.Label();
			this.IPBox = new MaskedTextBox.MaskedTextBox();
			this.Label1 = new System.Windows.Forms.Label();
			this.MACBox = new System.Windows.Forms.TextBox();
			this.TC57_Page = new System.Windows.Forms.TabPage();
			this.groupBox8 = new System.Windows.Forms.GroupBox();
			this.label16 = new System.Windows.Forms.Label();
			this.label18 = new System.Windows.Forms.Label();
			this.label15 = new System.Windows.Forms.Label();
			this.label14 = new System.Windows.Forms.Label();
			this.FT_3Button = new System.Windows.Forms.RadioButton();
			this.FT_2Button = new System.Windows.Forms.RadioButton();
			this.FT_1_2Button = new System.Windows.Forms.RadioButton();
			this.FT_1_1Button = new System.Windows.Forms.RadioButton();
			this.UseTC57Button = new System.Windows.Forms.CheckBox();
			this.FTHeaderlenBox = new mimeRia.CheckedUpDown();
			this.FTHFramelenBox = new mimeRia.CheckedUpDown();
			this.RS232_Page = new System.Windows.Forms.TabPage();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.label12 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.label13 = new System.Windows.Forms.Label();
			this.CharDistanceBox = new mimeRia.CheckedUpDown();
			this.TotalReadTimeoutBox = new mimeRia.CheckedUpDown();
			this.TimeoutHelpButton = new System.Windows.Forms.Button();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.label5 = new System.Windows.Forms.Label();
			this.HalfDuplexBox = new System.Windows.Forms.CheckBox();
			this.label4 = new System.Windows.Forms.Label();
			this.NoModemSignalsBox = new System.Windows.Forms.CheckBox();
			this.label6 = new System.Windows.Forms.Label();
			this.ComPortBox = new System.Windows.Forms.ComboBox();
			this.Port_Page = new System.Windows.Forms.TabPage();
			this.groupBoxConfig = new System.Windows.Forms.GroupBox();
			this.myHelpConfigButton = new System.Windows.Forms.Button();
			this.myExportButton = new System.Windows.Forms.Button();
			this.myImportButton = new System.Windows.Forms.Button();
			this.groupBoxDeletePort = new System.Windows.Forms.GroupBox();
			this.myHelpDeletePortButton = new System.Windows.Forms.Button();
			this.myDeleteportAssignmentButton = new System.Windows.Forms.Button();
			this.PortAssignmentBox = new System.Windows.Forms.ListView();
			this.MAC_Column = new System.Windows.Forms.ColumnHeader();
			this.Port_Column = new System.Windows.Forms.ColumnHeader();
			this.IP_Column = new System.Windows.Forms.ColumnHeader();
			this.Comment_Column = new System.Windows.Forms.ColumnHeader();
			this.INetInfo_Page = new System.Windows.Forms.TabPage();
			this.TraceAndPingButton = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.PingBox = new System.Windows.Forms.TextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.TraceRouteBox = new System.Windows.Forms.TextBox();
			this.About_Page = new System.Windows.Forms.TabPage();
			this.LogoBox = new System.Windows.Forms.PictureBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.myOKButton = new System.Windows.Forms.Button();
			this.myApplyButton = new System.Windows.Forms.Button();
			this.myCancelButton = new System.Windows.Forms.Button();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.myTabControl.SuspendLayout();
			this.TCPIP_Page.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.TC57_Page.SuspendLayout();
			this.groupBox8.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.FTHeaderlenBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.FTHFramelenBox)).BeginInit();
			this.RS232_Page.SuspendLayout();
			this.groupBox4.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.CharDistanceBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.TotalReadTimeoutBox)).BeginInit();
			this.groupBox5.SuspendLayout();
			this.Port_Page.SuspendLayout();
			this.groupBoxConfig.SuspendLayout();
			this.groupBoxDeletePort.SuspendLayout();
			this.INetInfo_Page.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.About_Page.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.LogoBox)).BeginInit();
			this.SuspendLayout();
			// 
			// myTabControl
			// 
			this.myTabControl.Controls.Add(this.TCPIP_Page);
			this.myTabControl.Controls.Add(this.TC57_Page);
			this.myTabControl.Controls.Add(this.RS232_Page);
			this.myTabControl.Controls.Add(this.Port_Page);
			this.myTabControl.Controls.Add(this.INetInfo_Page);
			this.myTabControl.Controls.Add(this.About_Page);
			this.myTabControl.Location = new System.Drawing.Point(4, 7);
			this.myTabControl.Name = "myTabControl";
			this.myTabControl.SelectedIndex = 0;
			this.myTabControl.Size = new System.Drawing.Size(400, 460);
			this.myTabControl.TabIndex = 0;
			this.myTabControl.SelectedIndexChanged += new System.EventHandler(this.myTabControl_TabPageChanged);
			// 
			// TCPIP_Page
			// 
			this.TCPIP_Page.Controls.Add(this.groupBox3);
			this.TCPIP_Page.Location = new System.Drawing.Point(4, 22);
			this.TCPIP_Page.Name = "TCPIP_Page";
			this.TCPIP_Page.Size = new System.Drawing.Size(392, 434);
			this.TCPIP_Page.TabIndex = 0;
			this.TCPIP_Page.Text = "TCP/IP";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.Label3);
			this.groupBox3.Controls.Add(this.NameBox);
			this.groupBox3.Controls.Add(this.Label2);
			this.groupBox3.Controls.Add(this.IPBox);
			this.groupBox3.Controls.Add(this.Label1);
			this.groupBox3.Controls.Add(this.MACBox);
			this.groupBox3.Location = new System.Drawing.Point(16, 16);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(328, 104);
			this.groupBox3.TabIndex = 0;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Info";
			// 
			// Label3
			// 
			this.Label3.Location = new System.Drawing.Point(14, 71);
			this.Label3.Name = "Label3";
			this.Label3.Size = new System.Drawing.Size(100, 20);
			this.Label3.TabIndex = 5;
			this.Label3.Text = "Name";
			// 
			// NameBox
			// 
			this.NameBox.Location = new System.Drawing.Point(127, 71);
			this.NameBox.Name = "NameBox";
			this.NameBox.ReadOnly = true;
			this.NameBox.Size = new System.Drawing.Size(184, 20);
			this.NameBox.TabIndex = 4;
			this.NameBox.TabStop = false;
			// 
			// Label2
			// 
			this.Label2.Location = new System.Drawing.Point(14, 45);
			this.Label2.Name = "Label2";
			this.Label2.Size = new System.Drawing.Size(100, 20);
			this.Label2.TabIndex = 3;
			this.Label2.Text = "IP";
			// 
			// IPBox
			// 
			this.IPBox.Location = new System.Drawing.Point(127, 45);
			this.IPBox.Masked = MaskedTextBox.MaskedTextBox.Mask.None;
			this.IPBox.Name = "IPBox";
			this.IPBox.ReadOnly = true;
			this.IPBox.Size = new System.Drawing.Size(184, 20);
			this.IPBox.TabIndex = 2;
			this.IPBox.TabStop = false;
			// 
			// Label1
			// 
			this.Label1.Location = new System.Drawing.Point(14, 20);
			this.Label1.Name = "Label1";
			this.Label1.Size = new System.Drawing.Size(100, 20);
			this.Label1.TabIndex = 1;
			this.Label1.Text = "MAC";
			// 
			// MACBox
			// 
			this.MACBox.Location = new System.Drawing.Point(127, 20);
			this.MACBox.Name = "MACBox";
			this.MACBox.ReadOnly = true;
			this.MACBox.Size = new System.Drawing.Size(184, 20);
			this.MACBox.TabIndex = 0;
			this.MACBox.TabStop = false;
			// 
			// TC57_Page
			// 
			this.TC57_Page.Controls.Add(this.groupBox8);
			this.TC57_Page.Location = new System.Drawing.Point(4, 22);
			this.TC57_Page.Name = "TC57_Page";
			this.TC57_Page.Size = new System.Drawing.Size(392, 434);
			this.TC57_Page.TabIndex = 2;
			this.TC57_Page.Text = "TC57";
			// 
			// groupBox8
			// 
			this.groupBox8.Controls.Add(this.label16);
			this.groupBox8.Controls.Add(this.label18);
			this.groupBox8.Controls.Add(this.label15);
			this.groupBox8.Controls.Add(this.label14);
			this.groupBox8.Controls.Add(this.FT_3Button);
			this.groupBox8.Controls.Add(this.FT_2Button);
			this.groupBox8.Controls.Add(this.FT_1_2Button);
			this.groupBox8.Controls.Add(this.FT_1_1Button);
			this.groupBox8.Controls.Add(this.UseTC57Button);
			this.groupBox8.Controls.Add(this.FTHeaderlenBox);
			this.groupBox8.Controls.Add(this.FTHFramelenBox);
			this.groupBox8.Location = new System.Drawing.Point(16, 16);
			this.groupBox8.Name = "groupBox8";
			this.groupBox8.Size = new System.Drawing.Size(360, 296);
			this.groupBox8.TabIndex = 0;
			this.groupBox8.TabStop = false;
			// 
			// label16
			// 
			this.label16.Location = new System.Drawing.Point(168, 192);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(32, 23);
			this.label16.TabIndex = 19;
			this.label16.Text = "byte";
			// 
			// label18
			// 
			this.label18.Location = new System.Drawing.Point(16, 192);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(104, 16);
			this.label18.TabIndex = 18;
			this.label18.Text = "Header length";
			// 
			// label15
			// 
			this.label15.Location = new System.Drawing.Point(168, 227);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(32, 23);
			this.label15.TabIndex = 13;
			this.label15.Text = "byte";
			// 
			// label14
			// 
			this.label14.Location = new System.Drawing.Point(16, 229);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(104, 16);
			this.label14.TabIndex = 12;
			this.label14.Text = "Fixed Frame length";
			// 
			// FT_3Button
			// 
			this.FT_3Button.Location = new System.Drawing.Point(16, 150);
			this.FT_3Button.Name = "FT_3Button";
			this.FT_3Button.Size = new System.Drawing.Size(96, 24);
			this.FT_3Button.TabIndex = 4;
			this.FT_3Button.Text = "Format FT 3";
			this.FT_3Button.CheckedChanged += new System.EventHandler(this.FT_57Button_CheckedChanged);
			// 
			// FT_2Button
			// 
			this.FT_2Button.Location = new System.Drawing.Point(16, 119);
			this.FT_2Button.Name = "FT_2Button";
			this.FT_2Button.Size = new System.Drawing.Size(104, 24);
			this.FT_2Button.TabIndex = 3;
			this.FT_2Button.Text = "Format FT 2";
			this.FT_2Button.CheckedChanged += new System.EventHandler(this.FT_57Button_CheckedChanged);
			// 
			// FT_1_2Button
			// 
			this.FT_1_2Button.Location = new System.Drawing.Point(16, 88);
			this.FT_1_2Button.Name = "FT_1_2Button";
			this.FT_1_2Button.Size = new System.Drawing.Size(104, 24);
			this.FT_1_2Button.TabIndex = 2;
			this.FT_1_2Button.Text = "Format FT 1.2";
			this.FT_1_2Button.CheckedChanged += new System.EventHandler(this.FT_57Button_CheckedChanged);
			// 
			// FT_1_1Button
			// 
			this.FT_1_1Button.Location = new System.Drawing.Point(16, 57);
			this.FT_1_1Button.Name = "FT_1_1Button";
			this.FT_1_1Button.Size = new System.Drawing.Size(104, 24);
			this.FT_1_1Button.TabIndex = 1;
			this.FT_1_1Button.Text = "Format FT 1.1";
			this.FT_1_1Button.CheckedChanged += new System.EventHandler(this.FT_57Button_CheckedChanged);
			// 
			// UseTC57Button
			// 
			this.UseTC57Button.Location = new System.Drawing.Point(16, -5);
			this.UseTC57Button.Name = "UseTC57Button";
			this.UseTC57Button.Size = new System.Drawing.Size(72, 24);
			this.UseTC57Button.TabIndex = 0;
			this.UseTC57Button.Text = "use TC57";
			this.UseTC57Button.CheckedChanged += new System.EventHandler(this.UseTC57Button_CheckedChanged);
			// 
			// FTHeaderlenBox
			// 
			this.FTHeaderlenBox.Location = new System.Drawing.Point(119, 189);
			this.FTHeaderlenBox.Name = "FTHeaderlenBox";
			this.FTHeaderlenBox.Size = new System.Drawing.Size(48, 20);
			this.FTHeaderlenBox.TabIndex = 0;
			this.FTHeaderlenBox.ValueChanged += new System.EventHandler(this.Form_Modified);
			// 
			// FTHFramelenBox
			// 
			this.FTHFramelenBox.Location = new System.Drawing.Point(119, 224);
			this.FTHFramelenBox.Name = "FTHFramelenBox";
			this.FTHFramelenBox.Size = new System.Drawing.Size(49, 20);
			this.FTHFramelenBox.TabIndex = 0;
			this.FTHFramelenBox.ValueChanged += new System.EventHandler(this.Form_Modified);
			// 
			// RS232_Page
			// 
			this.RS232_Page.Controls.Add(this.groupBox4);
			this.RS232_Page.Controls.Add(this.groupBox5);
			this.RS232_Page.Location = new System.Drawing.Point(4, 22);
			this.RS232_Page.Name = "RS232_Page";
			this.RS232_Page.Size = new System.Drawing.Size(392, 434);
			this.RS232_Page.TabIndex = 1;
			this.RS232_Page.Text = "RS232";
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.label12);
			this.groupBox4.Controls.Add(this.label11);
			this.groupBox4.Controls.Add(this.label10);
			this.groupBox4.Controls.Add(this.label13);
			this.groupBox4.Controls.Add(this.CharDistanceBox);
			this.groupBox4.Controls.Add(this.TotalReadTimeoutBox);
			this.groupBox4.Controls.Add(this.TimeoutHelpButton);
			this.groupBox4.Location = new System.Drawing.Point(16, 144);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(360, 80);
			this.groupBox4.TabIndex = 1;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Timeouts";
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(18, 49);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(94, 20);
			this.label12.TabIndex = 12;
			this.label12.Text = "CharDistance";
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(184, 24);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(48, 20);
			this.label11.TabIndex = 10;
			this.label11.Text = "ms";
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(16, 24);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(100, 20);
			this.label10.TabIndex = 9;
			this.label10.Text = "TotalReadTimeout";
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(184, 48);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(48, 20);
			this.label13.TabIndex = 13;
			this.label13.Text = "ms";
			// 
			// CharDistanceBox
			// 
			this.CharDistanceBox.Location = new System.Drawing.Point(124, 46);
			this.CharDistanceBox.Name = "CharDistanceBox";
			this.CharDistanceBox.Size = new System.Drawing.Size(61, 20);
			this.CharDistanceBox.TabIndex = 5;
			this.CharDistanceBox.ValueChanged += new System.EventHandler(this.Form_Modified);
			// 
			// TotalReadTimeoutBox
			// 
			this.TotalReadTimeoutBox.Location = new System.Drawing.Point(124, 24);
			this.TotalReadTimeoutBox.Name = "TotalReadTimeoutBox";
			this.TotalReadTimeoutBox.Size = new System.Drawing.Size(60, 20);
			this.TotalReadTimeoutBox.TabIndex = 4;
			this.TotalReadTimeoutBox.ValueChanged += new System.EventHandler(this.Form_Modified);
			// 
			// TimeoutHelpButton
			// 
			this.TimeoutHelpButton.Location = new System.Drawing.Point(240, 32);
			this.TimeoutHelpButton.Name = "TimeoutHelpButton";
			this.TimeoutHelpButton.Size = new System.Drawing.Size(88, 23);
			this.TimeoutHelpButton.TabIndex = 14;
			this.TimeoutHelpButton.Text = "What is this ?";
			this.TimeoutHelpButton.Click += new System.EventHandler(this.TimeoutHelpButton_Click);
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.label5);
			this.groupBox5.Controls.Add(this.HalfDuplexBox);
			this.groupBox5.Controls.Add(this.label4);
			this.groupBox5.Controls.Add(this.NoModemSignalsBox);
			this.groupBox5.Controls.Add(this.label6);
			this.groupBox5.Controls.Add(this.ComPortBox);
			this.groupBox5.Location = new System.Drawing.Point(16, 16);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(360, 120);
			this.groupBox5.TabIndex = 0;
			this.groupBox5.TabStop = false;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(13, 88);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(115, 18);
			this.label5.TabIndex = 5;
			this.label5.Text = "Half Duplex (RS485)";
			// 
			// HalfDuplexBox
			// 
			this.HalfDuplexBox.Location = new System.Drawing.Point(140, 84);
			this.HalfDuplexBox.Name = "HalfDuplexBox";
			this.HalfDuplexBox.Size = new System.Drawing.Size(104, 24);
			this.HalfDuplexBox.TabIndex = 3;
			this.HalfDuplexBox.CheckedChanged += new System.EventHandler(this.Form_Modified);
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(13, 60);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(100, 18);
			this.label4.TabIndex = 3;
			this.label4.Text = "No Modem Signals";
			// 
			// NoModemSignalsBox
			// 
			this.NoModemSignalsBox.Location = new System.Drawing.Point(140, 56);
			this.NoModemSignalsBox.Name = "NoModemSignalsBox";
			this.NoModemSignalsBox.Size = new System.Drawing.Size(104, 24);
			this.NoModemSignalsBox.TabIndex = 2;
			this.NoModemSignalsBox.CheckedChanged += new System.EventHandler(this.Form_Modified);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(13, 23);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(100, 18);
			this.label6.TabIndex = 1;
			this.label6.Text = "COM-Port";
			// 
			// ComPortBox
			// 
			this.ComPortBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.ComPortBox.ItemHeight = 13;
			this.ComPortBox.Location = new System.Drawing.Point(140, 20);
			this.ComPortBox.Name = "ComPortBox";
			this.ComPortBox.Size = new System.Drawing.Size(121, 21);
			this.ComPortBox.TabIndex = 1;
			this.ComPortBox.SelectedIndexChanged += new System.EventHandler(this.Form_Modified);
			// 
			// Port_Page
			// 
			this.Port_Page.Controls.Add(this.groupBoxConfig);
			this.Port_Page.Controls.Add(this.groupBoxDeletePort);
			this.Port_Page.Controls.Add(this.PortAssignmentBox);
			this.Port_Page.Location = new System.Drawing.Point(4, 22);
			this.Port_Page.Name = "Port_Page";
			this.Port_Page.Size = new System.Drawing.Size(392, 434);
			this.Port_Page.TabIndex = 6;
			this.Port_Page.Text = "PortAssignment";
			// 
			// groupBoxConfig
			// 
			this.groupBoxConfig.Controls.Add(this.myHelpConfigButton);
			this.groupBoxConfig.Controls.Add(this.myExportButton);
			this.groupBoxConfig.Controls.Add(this.myImportButton);
			this.groupBoxConfig.Location = new System.Drawing.Point(5, 378);
			this.groupBoxConfig.Name = "groupBoxConfig";
			this.groupBoxConfig.Size = new System.Drawing.Size(383, 54);
			this.groupBoxConfig.TabIndex = 6;
			this.groupBoxConfig.TabStop = false;
			this.groupBoxConfig.Text = "Device Configuration List";
			// 
			// myHelpConfigButton
			// 
			this.myHelpConfigButton.Location = new System.Drawing.Point(298, 20);
			this.myHelpConfigButton.Name = "myHelpConfigButton";
			this.myHelpConfigButton.Size = new System.Drawing.Size(75, 23);
			this.myHelpConfigButton.TabIndex = 2;
			this.myHelpConfigButton.Text = "Help";
			this.myHelpConfigButton.UseVisualStyleBackColor = true;
			this.myHelpConfigButton.Click += new System.EventHandler(this.myHelpConfigButton_Click);
			// 
			// myExportButton
			// 
			this.myExportButton.Location = new System.Drawing.Point(165, 20);
			this.myExportButton.Name = "myExportButton";
			this.myExportButton.Size = new System.Drawing.Size(75, 23);
			this.myExportButton.TabIndex = 1;
			this.myExportButton.Text = "Export";
			this.myExportButton.UseVisualStyleBackColor = true;
			this.myExportButton.Click += new System.EventHandler(this.myExportButton_Click);
			// 
			// myImportButton
			// 
			this.myImportButton.Location = new System.Drawing.Point(45, 20);
			this.myImportButton.Name = "myImportButton";
			this.myImportButton.Size = new System.Drawing.Size(75, 23);
			this.myImportButton.TabIndex = 0;
			this.myImportButton.Text = "Import";
			this.myImportButton.UseVisualStyleBackColor = true;
			this.myImportButton.Click += new System.EventHandler(this.myImportButton_Click);
			// 
			// groupBoxDeletePort
			// 
			this.groupBoxDeletePort.Controls.Add(this.myHelpDeletePortButton);
			this.groupBoxDeletePort.Controls.Add(this.myDeleteportAssignmentButton);
			this.groupBoxDeletePort.Location = new System.Drawing.Point(4, 313);
			this.groupBoxDeletePort.Name = "groupBoxDeletePort";
			this.groupBoxDeletePort.Size = new System.Drawing.Size(384, 54);
			this.groupBoxDeletePort.TabIndex = 4;
			this.groupBoxDeletePort.TabStop = false;
			this.groupBoxDeletePort.Text = "Port Assignment";
			// 
			// myHelpDeletePortButton
			// 
			this.myHelpDeletePortButton.Location = new System.Drawing.Point(298, 19);
			this.myHelpDeletePortButton.Name = "myHelpDeletePortButton";
			this.myHelpDeletePortButton.Size = new System.Drawing.Size(75, 23);
			this.myHelpDeletePortButton.TabIndex = 3;
			this.myHelpDeletePortButton.Text = "Help";
			this.myHelpDeletePortButton.UseVisualStyleBackColor = true;
			this.myHelpDeletePortButton.Click += new System.EventHandler(this.myHelpDeletePortButton_Click);
			// 
			// myDeleteportAssignmentButton
			// 
			this.myDeleteportAssignmentButton.Location = new System.Drawing.Point(45, 19);
			this.myDeleteportAssignmentButton.Name = "myDeleteportAssignmentButton";
			this.myDeleteportAssignmentButton.Size = new System.Drawing.Size(73, 23);
			this.myDeleteportAssignmentButton.TabIndex = 1;
			this.myDeleteportAssignmentButton.Text = "Delete";
			this.myDeleteportAssignmentButton.Click += new System.EventHandler(this.DeletePortAssignment_Click);
			// 
			// PortAssignmentBox
			// 
			this.PortAssignmentBox.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.MAC_Column,
            this.Port_Column,
            this.IP_Column,
            this.Comment_Column});
			this.PortAssignmentBox.FullRowSelect = true;
			this.PortAssignmentBox.Location = new System.Drawing.Point(3, 3);
			this.PortAssignmentBox.MultiSelect = false;
			this.PortAssignmentBox.Name = "PortAssignmentBox";
			this.PortAssignmentBox.Size = new System.Drawing.Size(393, 304);
			this.PortAssignmentBox.TabIndex = 0;
			this.PortAssignmentBox.TabStop = false;
			this.PortAssignmentBox.UseCompatibleStateImageBehavior = false;
			this.PortAssignmentBox.View = System.Windows.Forms.View.Details;
			// 
			// MAC_Column
			// 
			this.MAC_Column.Text = "MAC";
			this.MAC_Column.Width = 105;
			// 
			// Port_Column
			// 
			this.Port_Column.Text = "Port";
			// 
			// IP_Column
			// 
			this.IP_Column.Text = "IP";
			this.IP_Column.Width = 93;
			// 
			// Comment_Column
			// 
			this.Comment_Column.Text = "Comment";
			this.Comment_Column.Width = 133;
			// 
			// INetInfo_Page
			// 
			this.INetInfo_Page.Controls.Add(this.TraceAndPingButton);
			this.INetInfo_Page.Controls.Add(this.groupBox2);
			this.INetInfo_Page.Controls.Add(this.groupBox1);
			this.INetInfo_Page.Location = new System.Drawing.Point(4, 22);
			this.INetInfo_Page.Name = "INetInfo_Page";
			this.INetInfo_Page.Size = new System.Drawing.Size(392, 434);
			this.INetInfo_Page.TabIndex = 4;
			this.INetInfo_Page.Text = "INet Info";
			// 
			// TraceAndPingButton
			// 
			this.TraceAndPingButton.Location = new System.Drawing.Point(154, 379);
			this.TraceAndPingButton.Name = "TraceAndPingButton";
			this.TraceAndPingButton.Size = new System.Drawing.Size(75, 24);
			this.TraceAndPingButton.TabIndex = 3;
			this.TraceAndPingButton.Text = "Start";
			this.TraceAndPingButton.Click += new System.EventHandler(this.TraceAndPingButton_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.PingBox);
			this.groupBox2.Location = new System.Drawing.Point(8, 204);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(376, 172);
			this.groupBox2.TabIndex = 2;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Ping";
			// 
			// PingBox
			// 
			this.PingBox.Location = new System.Drawing.Point(8, 16);
			this.PingBox.Multiline = true;
			this.PingBox.Name = "PingBox";
			this.PingBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.PingBox.Size = new System.Drawing.Size(360, 152);
			this.PingBox.TabIndex = 0;
			this.PingBox.TabStop = false;
			this.PingBox.WordWrap = false;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.TraceRouteBox);
			this.groupBox1.Location = new System.Drawing.Point(8, 6);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(376, 200);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Trace Route";
			// 
			// TraceRouteBox
			// 
			this.TraceRouteBox.Location = new System.Drawing.Point(8, 18);
			this.TraceRouteBox.Multiline = true;
			this.TraceRouteBox.Name = "TraceRouteBox";
			this.TraceRouteBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.TraceRouteBox.Size = new System.Drawing.Size(360, 174);
			this.TraceRouteBox.TabIndex = 0;
			this.TraceRouteBox.TabStop = false;
			this.TraceRouteBox.WordWrap = false;
			// 
			// About_Page
			// 
			this.About_Page.Controls.Add(this.LogoBox);
			this.About_Page.Controls.Add(this.textBox1);
			this.About_Page.Location = new System.Drawing.Point(4, 22);
			this.About_Page.Name = "About_Page";
			this.About_Page.Size = new System.Drawing.Size(392, 434);
			this.About_Page.TabIndex = 5;
			this.About_Page.Text = "About";
			// 
			// LogoBox
			// 
			this.LogoBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.LogoBox.Cursor = System.Windows.Forms.Cursors.Hand;
			this.LogoBox.Image = ((System.Drawing.Image)(resources.GetObject("LogoBox.Image")));
			this.LogoBox.Location = new System.Drawing.Point(12, 166);
			this.LogoBox.Name = "LogoBox";
			this.LogoBox.Size = new System.Drawing.Size(376, 208);
			this.LogoBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.LogoBox.TabIndex = 1;
			this.LogoBox.TabStop = false;
			this.LogoBox.Click += new System.EventHandler(this.LogoBox_Click);
			// 
			// textBox1
			// 
			this.textBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textBox1.Location = new System.Drawing.Point(12, 16);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new System.Drawing.Size(376, 134);
			this.textBox1.TabIndex = 0;
			this.textBox1.TabStop = false;
			this.textBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// myOKButton
			// 
			this.myOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.myOKButton.Location = new System.Drawing.Point(63, 492);
			this.myOKButton.Name = "myOKButton";
			this.myOKButton.Size = new System.Drawing.Size(75, 23);
			this.myOKButton.TabIndex = 9;
			this.myOKButton.Text = "OK";
			this.myOKButton.Click += new System.EventHandler(this.myOKButton_Click);
			// 
			// myApplyButton
			// 
			this.myApplyButton.Enabled = false;
			this.myApplyButton.Location = new System.Drawing.Point(160, 492);
			this.myApplyButton.Name = "myApplyButton";
			this.myApplyButton.Size = new System.Drawing.Size(75, 23);
			this.myApplyButton.TabIndex = 10;
			this.myApplyButton.Text = "Apply";
			this.myApplyButton.Click += new System.EventHandler(this.myApplyButton_Click);
			// 
			// myCancelButton
			// 
			this.myCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.myCancelButton.Location = new System.Drawing.Point(260, 492);
			this.myCancelButton.Name = "myCancelButton";
			this.myCancelButton.Size = new System.Drawing.Size(75, 23);
			this.myCancelButton.TabIndex = 11;
			this.myCancelButton.Text = "Cancel";
			// 
			// groupBox6
			// 
			this.groupBox6.Location = new System.Drawing.Point(24, 384);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(336, 8);
			this.groupBox6.TabIndex = 12;
			this.groupBox6.TabStop = false;
			// 
			// Properties
			// 
			this.AcceptButton = this.myOKButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.myCancelButton;
			this.ClientSize = new System.Drawing.Size(399, 527);
			this.Controls.Add(this.myTabControl);
			this.Controls.Add(this.myCancelButton);
			this.Controls.Add(this.myOKButton);
			this.Controls.Add(this.myApplyButton);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(416, 565);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(414, 565);
			this.Name = "Properties";
			this.Text = "Siemens Serial Hub";
			this.Resize += new System.EventHandler(this.Properties_Resize);
			this.myTabControl.ResumeLayout(false);
			this.TCPIP_Page.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.TC57_Page.ResumeLayout(false);
			this.groupBox8.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.FTHeaderlenBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.FTHFramelenBox)).EndInit();
			this.RS232_Page.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.CharDistanceBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.TotalReadTimeoutBox)).EndInit();
			this.groupBox5.ResumeLayout(false);
			this.Port_Page.ResumeLayout(false);
			this.groupBoxConfig.ResumeLayout(false);
			this.groupBoxDeletePort.ResumeLayout(false);
			this.INetInfo_Page.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.About_Page.ResumeLayout(false);
			this.About_Page.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.LogoBox)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		private void Properties_Resize(object sender, System.EventArgs e)
		{
			// Keeps the tabs filling the client area minus a margin for the buttons; a 399 by 527
			// client area gives 389 by 460.
			myTabControl.Size = new Size(ClientSize.Width - 10, ClientSize.Height - 67);
		}

		private void LogoBox_Click(object sender, System.EventArgs e)
		{
			// Starts a browser process with a fixed web address.
			Process.Start("IExplore", " http://www.vendor.example");
			
		}

		private void myApplyButton_Click(object sender, System.EventArgs e)
		{
			DoApply();
		}

		/// <summary>
		/// Wired to every editable control, so values set in code, as in Settings2Controls and
		/// SetDefaultValues, also land here.
		/// </summary>
		private void Form_Modified(object sender, System.EventArgs e)
		{
			myApplyButton.Enabled = true;

			AllowChanges();
		}

		private void TimeoutHelpButton_Click(object sender, System.EventArgs e)
		{
			TimeoutHelpForm Form = new TimeoutHelpForm();
			Form.ShowDialog(this);
		}

		/// <summary>
		/// The format buttons are usable only while TC57 is on. FT1.1 locks both lengths at 2,
		/// FT1.2 frees the frame length and fixes the header at 2, FT2 and FT3 free both; with TC57
		/// off both are locked at 2.
		/// </summary>
		private void UpdateTC57CheckedState()
		{
			FT_3Button.Enabled = UseTC57Button.Checked;
			FT_2Button.Enabled = UseTC57Button.Checked;
			FT_1_2Button.Enabled = UseTC57Button.Checked;
			FT_1_1Button.Enabled = UseTC57Button.Checked;
			
			if (UseTC57Button.Checked)
			{
				FTHeaderlenBox.Enabled = false;
				FTHFramelenBox.Enabled = false;

				if (FT_1_1Button.Checked)
				{
					FTHeaderlenBox.Value = 2;
					FTHFramelenBox.Value = 2;
				}
				else if (FT_1_2Button.Checked)
				{
					FTHFramelenBox.Enabled = true;
					FTHeaderlenBox.Value = 2;
				}
				else if (FT_2Button.Checked || FT_3Button.Checked)
				{
					FTHeaderlenBox.Enabled = true;
					FTHFramelenBox.Enabled = true;
				}
				return;
			}
            FTHeaderlenBox.Enabled = false;
            FTHFramelenBox.Enabled = false;
            FTHeaderlenBox.Value = 2;
            FTHFramelenBox.Value = 2;
		}

		private void UseTC57Button_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateTC57CheckedState();
			Form_Modified(sender, e);
		}

		private void FT_57Button_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateTC57CheckedState();
			Form_Modified(sender, e);
		}

		private void TraceAndPingButton_Click(object sender, System.EventArgs e)
		{
			// Only a run that has finished is restarted, so a second click during a run starts no
			// duplicate process.
			if (myPingProcessCaller.IsDone)
			{
				myPingProcessCaller.Start();
			}

			if (myTraceRouteProcessCaller.IsDone)
			{
				myTraceRouteProcessCaller.Start();
			}
		}

		private void myOKButton_Click(object sender, System.EventArgs e)
		{
			// Saves only when an edit is pending; the button's DialogResult then closes a modal
			// form even if DoApply failed.
			if (myApplyButton.Enabled)
			{
				DoApply();
			}
		}

		private void FillPortAssignmentBox()
		{
			ListViewItem Item;

			PortAssignmentBox.Items.Clear();
			// The whole list is reread from storage each time; with no list or no items the view
			// stays empty.
			DeviceList Devices = myMimeRia232ConfigList.Read();
			if (Devices == null || Devices.Items == null)
			{
				return;
			}

			for (int i = 0; i < Devices.Items.Length; i++)
			{
				Item = new ListViewItem(
					Devices.Items[i].macID);

				// Adds one placeholder subitem per remaining column, then overwrites the first
				// three, so this needs exactly four columns in MAC, port, IP, comment order.
				for (int j = 1; j < PortAssignmentBox.Columns.Count; j++)
				{
					Item.SubItems.Add(PortAssignmentBox.Columns[j].Text);
				}

				// An entry without a port is shown as "none".
				Item.SubItems[1].Text = Devices.Items[i].COMPort == "" ? "none" : Devices.Items[i].COMPort;
				Item.SubItems[2].Text = Devices.Items[i].ipAddr;
				Item.SubItems[3].Text = Devices.Items[i].Comment;

				PortAssignmentBox.Items.Add(Item);
			}
		}

		private void myTabControl_TabPageChanged(object sender, System.EventArgs e)
		{
			string ActivePageName = myTabControl.TabPages[myTabControl.SelectedIndex].Name;
			// The list is refreshed only when the port-assignment page is opened, so it reflects
			// the stored list as of that moment.
			if (ActivePageName != "Port_Page")
			{
				return;
			}

			FillPortAssignmentBox();
		}

		private void DeletePortAssignment_Click(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				// Needs exactly one selected row; MultiSelect is off, so the loop below runs once.
				if (PortAssignmentBox.SelectedItems.Count != 1)
				{
					return;
				}

				for (int i = 0; i < PortAssignmentBox.SelectedItems.Count; i++)
				{
					string MacId = PortAssignmentBox.SelectedItems[i].SubItems[0].Text;
					myMimeRia232ConfigList.Delete(MacId);

					// If the deleted entry is this device's own, the controls revert to defaults,
					// which marks the form as changed.
					if (myConfig.macID.Equals(MacId))
					{
						SetDefaultValues();
					}
				}

				FillPortAssignmentBox();
				// The controller is restarted so it picks up the shortened list.
				mimeRia232Controller.Restart(false);
			}
			catch (Exception ex)
			{
				mimeRia232ConfigGUI.ShowDeletePortAssignmentFailed(this, ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void myHelpDeletePortButton_Click(object sender, System.EventArgs e)
		{
			mimeRia232ConfigGUI.ShowHelpPortAssignment(this);
		}

		private void myHelpConfigButton_Click(object sender, System.EventArgs e)
		{
			mimeRia232ConfigGUI.ShowHelpDeviceConfiguration(this, myMimeRia232ConfigList.FullPath);
		}

		private void myImportButton_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog Dlg = new OpenFileDialog();
			Dlg.InitialDirectory = myMimeRia232ConfigList.FullPath;
			Dlg.Filter = "xml files (*.xml)|*.xml";
			Dlg.FilterIndex = 1;
			Dlg.RestoreDirectory = true;

			if (Dlg.ShowDialog() != DialogResult.OK)
			{
				return;
			}

			try
			{
				Cursor.Current = Cursors.WaitCursor;
				string ErrorMessage = "";
				// The list refreshes and the controller restarts only when the import succeeds;
				// the result message is shown in both cases.
				bool succeeded = myMimeRia232ConfigList.Import(Dlg.FileName, ref ErrorMessage);
				if (succeeded)
				{
					FillPortAssignmentBox();
				}
				mimeRia232ConfigGUI.ShowImportResult(this, succeeded, ErrorMessage);
				if (succeeded)
				{
					mimeRia232Controller.Restart(false);
				}
			}
			catch (Exception ex)
			{
				mimeRia232ConfigGUI.ShowImportFailed(this, ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void myExportButton_Click(object sender, System.EventArgs e)
		{
			// Checks the view, not the stored file, so the port-assignment page must have been
			// filled first.
			if (PortAssignmentBox.Items.Count == 0)
			{
				MessageBox.Show(this, "No port assignments found, do nothing.\n", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}

			string Source = myMimeRia232ConfigList.FullPath;

			SaveFileDialog Dlg = new SaveFileDialog();
			Dlg.InitialDirectory = Source;
			Dlg.FileName = "";
			Dlg.Filter = "xml files (*.xml)|*.xml";

			if (Dlg.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			
			string Dest = Dlg.FileName;

			try
			{
				Cursor.Current = Cursors.WaitCursor;
				// Copies the stored configuration file as is, overwriting any existing file at the
				// destination.
				File.Copy(Source, Dest, true);
				mimeRia232ConfigGUI.ShowExportResult(this, Dest);
			}
			catch (Exception ex)
			{
				mimeRia232ConfigGUI.ShowExportFailed(this, ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void SetAboutTextAndTitle()
		{
			Version appVersion = Assembly.GetExecutingAssembly().GetName().Version;

			string DeviceVersion = myDevice.Version.ToString() + '.' + myDevice.Revision.ToString();
			string PluginVersion = appVersion.Major.ToString() + '.' + appVersion.Minor.ToString();
			string DriverVersion = mimeRia232DeviceDriver.GetVersion();
			// The assembly build number is counted as days after a fixed base date, so build 365
			// gives a date 365 days later.
			DateTime BuildDate = new DateTime(2000, 1, 1).AddDays(appVersion.Build);

			// The device version is appended, so the title is set once, from the constructor.
			this.Text = this.Text + " V" + DeviceVersion + " Properties";
			textBox1.Text = "Serial Ethernet Hub" + '\r' + '\n' +
							"Configuration Plugin" + '\r' + '\n' +
							String.Format("Version {0} ({1:dd.MM.yyyy})", PluginVersion, BuildDate) + '\r' + '\n' +
							"Siemens AG" + '\r' + '\n' +
							"Driver: V" + DriverVersion;
		}

		/// <summary>
		/// Static, so all instances and the static GetExtendedInfo share one list.
		/// </summary>
		private static mimeRia232Config myMimeRia232ConfigList = new mimeRia232Config();
	}
}
