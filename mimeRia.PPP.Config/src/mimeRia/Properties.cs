/*
 * Shows a tabbed dialog for one device, reached at a given IP address, that edits the device's
 * serial, modem and PPP setup block. The constructor logs in and calls ReadSettings, which queries
 * the block on port 3497 into mySettings; Settings2Controls then copies it into the controls. On
 * Apply or OK, Controls2Settings validates the input and copies it back into the same block,
 * WriteSettings sends it, and the block is read again so the form shows what the device stored.
 * Every editable control reports changes to Form_Modified, which enables Apply; DoApply does
 * nothing while Apply is disabled. Two ProcessCaller instances run tracert and ping against the
 * device address and stream their output into text boxes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using velnotec.mimeRia;
using System.Threading;
using System.Net;
using System.Diagnostics;
using System.Reflection;

namespace mimeRia
{
	public class Properties : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ErrorProvider myErrorProvider;
		private System.Windows.Forms.TabControl myTabControl;
		private System.Windows.Forms.TabPage TCPIP_Page;
		private System.Windows.Forms.TabPage RS232_Page;
		private System.Windows.Forms.TabPage PPP_Page;
		private System.Windows.Forms.TabPage INetInfo_Page;
		private System.Windows.Forms.TabPage About_Page;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.GroupBox groupBox7;
		private System.Windows.Forms.Label Label1;
		private System.Windows.Forms.Label Label2;
		private System.Windows.Forms.Label Label3;
		private System.Windows.Forms.Label Label4;
		private System.Windows.Forms.Label Label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TextBox TraceRouteBox;
		private System.Windows.Forms.TextBox PingBox;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.TextBox MACBox;
		private MaskedTextBox.MaskedTextBox IPBox;
		private System.Windows.Forms.TextBox NameBox;
		private MaskedTextBox.MaskedTextBox GatewayBox;
		private MaskedTextBox.MaskedTextBox SubnetBox;
		private System.Windows.Forms.ComboBox BaudBox;
		private System.Windows.Forms.Button myOKButton;
		private System.Windows.Forms.Button myApplyButton;
		private System.Windows.Forms.Button myCancelButton;
		private System.Windows.Forms.PictureBox LogoBox;
		private System.Windows.Forms.Button TraceAndPingButton;
		private System.Windows.Forms.GroupBox groupBox9;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.CheckBox UseModemBox;
		private System.Windows.Forms.TextBox InitDialStringBox;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.ToolTip myToolTips;
		private System.Windows.Forms.NumericUpDown IdleTimeoutBox;
		private System.Windows.Forms.NumericUpDown TotalReadTimeoutBox;
		private System.Windows.Forms.ComboBox HandshakeBox;
		private System.Windows.Forms.GroupBox groupBox8;
		private System.Windows.Forms.CheckBox MRUBox;
		private System.Windows.Forms.CheckBox ACCMBox;
		private System.Windows.Forms.CheckBox PCOMPBox;
		private System.Windows.Forms.CheckBox ACOMPBox;
		private System.Windows.Forms.CheckBox MagicBox;
		private System.Windows.Forms.NumericUpDown MRUValueBox;
		private MaskedTextBox.MaskedTextBox ACCMValueBox;
		private ProcessCaller myPingProcessCaller;
		private ProcessCaller myTraceRouteProcessCaller;
		private mimeRiaDevice myDevice;
		private MaskedTextBox.MaskedTextBox ClientIPBox;
		private System.Windows.Forms.RadioButton GiveIPBox;
		private System.Windows.Forms.RadioButton GetIPBox;
		/// <summary>
		/// Last setup block read from the device. Controls2Settings edits it in place, so any field
		/// the form does not show goes back to the device with the value that was read.
		/// </summary>
		private velnotec.mimeRia.Eth232PPPSetupT mySettings;


		/// <summary>
		/// The order matters: controls must exist before tooltips are attached, and the login and
		/// the read must succeed before Settings2Controls uses myDevice and mySettings. On any
		/// failure the exception is logged, Close is called and the exception is rethrown to the
		/// caller.
		/// </summary>
		public Properties(IPAddress aAddress, string Password)
		{
			InitializeComponent();

			// A NumericUpDown is made of child controls, so the tip is set on each child as well
			// as where the user points.
			foreach (Control c in IdleTimeoutBox.Controls)
				myToolTips.SetToolTip(c, "The maximum time in minutes to stay online without traffic.\n" +
					"After this duration without any traffic the modem connection will be closed.");

			foreach (Control c in TotalReadTimeoutBox.Controls)
				myToolTips.SetToolTip(c, "The maximum time in minutes to stay online.\n" +
					"After this duration the connection will be closed.");

			Assembly a = Assembly.GetAssembly(this.GetType());
			this.Text += " " + a.GetName().Version.ToString();

			myErrorProvider = new ErrorProvider(this);

			try
			{
				myDevice = new mimeRiaDevice(aAddress);
				if (!myDevice.Login(Password))
				{
					// Each rejected password costs at least three seconds before the exception is
					// raised.
					Thread.Sleep(3000);
					throw new Exception("Invalid Password");					
				}

				ReadSettings();
			}
			catch (Exception exception)
			{
				mimeRiaMessages.Log(exception);
				Close();
				throw exception;
			}
				
			// This line is reached only after a successful login and read, so mySettings holds the
			// device's block here.
			Settings2Controls();

			// Both diagnostics start at once. The Start button later restarts only the ones whose
			// IsDone is set.
			myTraceRouteProcessCaller = new ProcessCaller(this);
			myTraceRouteProcessCaller.FileName="tracert.exe";
			myTraceRouteProcessCaller.Arguments= aAddress.ToString();
			myTraceRouteProcessCaller.StdErrReceived	+=new 
				velnotec.mimeRia.DataReceivedHandler(OnTraceRouteStreamInfo);
			myTraceRouteProcessCaller.StdOutReceived	+=new 
				velnotec.mimeRia.DataReceivedHandler(OnTraceRouteStreamInfo);
			myTraceRouteProcessCaller.Start();

			myPingProcessCaller = new ProcessCaller(this);
			myPingProcessCaller.FileName="ping.exe";
			myPingProcessCaller.Arguments= aAddress.ToString();
			myPingProcessCaller.StdErrReceived	+=new 
				velnotec.mimeRia.DataReceivedHandler(OnPingStreamInfo);
			myPingProcessCaller.StdOutReceived	+=new 
				velnotec.mimeRia.DataReceivedHandler(OnPingStreamInfo);
			myPingProcessCaller.Start();
		}

		public static string GetExtendedInfo(IPAddress aAddress, byte[] MAC)
		{
			return "";
		}

		public static void Delete(IPAddress aAddress, byte[] mac)
		{
		}


		/// <summary>
		/// Setting control values fires their change events, which run Form_Modified and enable
		/// Apply. For that reason Apply is disabled again as the last step.
		/// </summary>
		private void Settings2Controls()
		{
			IPBox.Text = myDevice.Address.ToString();
			MACBox.Text = myDevice.MAC.ToString();
			NameBox.Text = myDevice.Name;
			GatewayBox.Text = mySettings.Parameter.GatewayIP.ToString();
			SubnetBox.Text = mySettings.Parameter.SubnetMask.ToString();
			ClientIPBox.Text = mySettings.Parameter.StaticRemoteIP.ToString();
			MRUValueBox.Text = System.Convert.ToString(mySettings.Parameter.valMRU);
			// ACCM is shown as hex without a prefix, for example 0x000A0000 becomes "a0000";
			// Controls2Settings parses it back with AllowHexSpecifier.
			ACCMValueBox.Text = System.Convert.ToString((long)mySettings.Parameter.valACCM,16);
			MRUBox.Checked = mySettings.Parameter.negMRU==1;
			ACCMBox.Checked = mySettings.Parameter.negACCM==1;
			PCOMPBox.Checked = mySettings.Parameter.negPComp==1;
			ACOMPBox.Checked = mySettings.Parameter.negACComp==1;
			MagicBox.Checked = mySettings.Parameter.negMagic==1;
			// Baud rate and handshake are stored as list positions, not as rates. For example,
			// BaudRate 2 selects the third item, "9600", and HandShake 1 selects "RTS / CTS".
			BaudBox.SelectedIndex = mySettings.Parameter.UART.BaudRate;
			HandshakeBox.SelectedIndex = mySettings.Parameter.HandShake;

			UseModemBox.Checked = (mySettings.Parameter.UseModem==1);
			InitDialStringBox.Text = mySettings.Parameter.ModemInitDialString;
			TotalReadTimeoutBox.Value = mySettings.Parameter.ModemTotalTimeout;
			IdleTimeoutBox.Value = mySettings.Parameter.ModemIdleTimeout;

			SetDependencies();

			// A remote IP of zero means the client takes its address from the server. Any other
			// value selects handing the client that address.
			if (mySettings.Parameter.StaticRemoteIP.asInt == 0)
				GetIPBox.Checked = true;
			else
				GiveIPBox.Checked = true;
				
			myApplyButton.Enabled = false;
		}


		/// <summary>
		/// Returns false, leaving mySettings untouched, when any IP box is invalid or the ACCM text
		/// is not a 32-bit hex number. For example, "FFFFFFFF" parses to 4294967295, while an empty
		/// box fails; MaxLength 8 keeps the text within 32 bits. Every check runs before any field
		/// is written.
		/// </summary>
		private bool Controls2Settings()
		{
			UInt32 accm;
			if ((!GatewayBox.Valid) || (!SubnetBox.Valid) || (!ClientIPBox.Valid) ||
				(!UInt32.TryParse(ACCMValueBox.Text, System.Globalization.NumberStyles.AllowHexSpecifier, null, out accm)))
			{
				MessageBox.Show( this, "Some input fields are invalid", "Invalid Input", 
					MessageBoxButtons.OK, MessageBoxIcon.Warning );
				return false;
			}

			mySettings.Parameter.GatewayIP = new IPAddrT(IPAddress.Parse(GatewayBox.Text));
			mySettings.Parameter.SubnetMask = new IPAddrT(IPAddress.Parse(SubnetBox.Text));
			// ClientIPBox is read only when the client is given an address. Otherwise zero is
			// stored, which Settings2Controls maps back to the other radio button.
			if (GiveIPBox.Checked)
				mySettings.Parameter.StaticRemoteIP = new IPAddrT(IPAddress.Parse(ClientIPBox.Text));
			else
				mySettings.Parameter.StaticRemoteIP.asInt = 0;

			mySettings.Parameter.negMRU = (MRUBox.Checked? (byte)1 : (byte)0);
			mySettings.Parameter.negACCM = (ACCMBox.Checked? (byte)1 : (byte)0);
			mySettings.Parameter.negPComp = (PCOMPBox.Checked? (byte)1 : (byte)0);
			mySettings.Parameter.negACComp = (ACOMPBox.Checked? (byte)1 : (byte)0);
			mySettings.Parameter.negMagic = (MagicBox.Checked? (byte)1 : (byte)0);
			mySettings.Parameter.valACCM = accm;
			// The box allows 128 to 1500 in steps of 32, so the value always fits a UInt16.
			mySettings.Parameter.valMRU = (UInt16)MRUValueBox.Value;
			
			mySettings.Parameter.UART.BaudRate = (byte)BaudBox.SelectedIndex;
			mySettings.Parameter.HandShake = (byte)HandshakeBox.SelectedIndex;

			mySettings.Parameter.UseModem = (UseModemBox.Checked? (byte)1 : (byte)0);
			mySettings.Parameter.ModemInitDialString = InitDialStringBox.Text;
			mySettings.Parameter.ModemIdleTimeout = (byte)IdleTimeoutBox.Value;
			mySettings.Parameter.ModemTotalTimeout = (byte)TotalReadTimeoutBox.Value;

			return true;
		}

		/// <summary>
		/// Each value box is usable only while its option is checked. This runs after loading and
		/// after every change.
		/// </summary>
		private void SetDependencies()
		{
			MRUValueBox.Enabled		= MRUBox.Checked;
			ACCMValueBox.Enabled	= ACCMBox.Checked;

			InitDialStringBox.Enabled = UseModemBox.Checked;
			TotalReadTimeoutBox.Enabled = UseModemBox.Checked;
			IdleTimeoutBox.Enabled = UseModemBox.Checked;
		}


		/// <summary>
		/// Writes, waits 1.25 seconds, re-reads and refreshes, which leaves Apply disabled again.
		/// If validation fails it returns early with Apply still enabled. The cursor is reset on
		/// both the success and the exception path, and exceptions go on to the click handler.
		/// </summary>
		private void DoApply()
		{
			if (myApplyButton.Enabled)
			{
				try
				{
					if (!Controls2Settings())
						return;

					Cursor = Cursors.WaitCursor;

					WriteSettings();
					Thread.Sleep(1250);
					ReadSettings();
					Settings2Controls();
			
					Cursor = Cursors.Default;
				}
				catch (Exception exception)
				{
					Cursor = Cursors.Default;
					throw exception;
				}
			}
		}


		/// <summary>
		/// Sends up to five query requests, passing 1000 to SendMessage each time, and returns on
		/// the first reply that converts to a setup block. Each failure is only logged. After five
		/// failures mySettings still holds the fresh empty block and an exception is thrown.
		/// </summary>
		private void ReadSettings()
		{
			velnotec.mimeRia.Eth232PPPSetupT command = new velnotec.mimeRia.Eth232PPPSetupT();

			SyncSocket socket = new SyncSocket(new IPEndPoint(myDevice.Address,3497));

			mySettings = new velnotec.mimeRia.Eth232PPPSetupT();
			for (int x=0; x<5; x++)
			{
				try
				{
					command.Command = (byte)PPPCommand.Eth232SetupQueryRequest;
					byte[] buffer = socket.SendMessage(velnotec.mimeRia.Convert.ToArray(command), 1000);
					object o = velnotec.mimeRia.Convert.ToObject(buffer, typeof(velnotec.mimeRia.Eth232PPPSetupT));
					mySettings = (velnotec.mimeRia.Eth232PPPSetupT)o;
					return;
				}
				catch (Exception exception)
				{
					mimeRiaMessages.Log(exception);
				}
			}
			Exception noAnswer = new Exception( "No Answer from devcie");
			mimeRiaMessages.Log(noAnswer);
			throw noAnswer;
		}

		/// <summary>
		/// Sends the whole current block with its command set to a setup request. The reply is
		/// converted back to a setup block, and any exception from sending or converting is logged
		/// and rethrown. ReadSettings later replaces mySettings, so the changed command field does
		/// not persist.
		/// </summary>
		private void WriteSettings()
		{
			mySettings.Command = (byte)PPPCommand.Eth232SetupRequest;

			byte[] buffer = velnotec.mimeRia.Convert.ToArray(mySettings);

			SyncSocket socket = new SyncSocket(new IPEndPoint(myDevice.Address,3497));

			try
			{
				buffer = socket.SendMessage(buffer, 8000);
				object o = velnotec.mimeRia.Convert.ToObject(buffer, typeof(velnotec.mimeRia.Eth232PPPSetupT));
				velnotec.mimeRia.Eth232PPPSetupT answer = (velnotec.mimeRia.Eth232PPPSetupT)o;
			}
			catch (Exception exception)
			{
				mimeRiaMessages.Log(exception);
				throw exception;
			}
		}


		private void OnTraceRouteStreamInfo(object sender, velnotec.mimeRia.DataReceivedEventArgs e)
		{
			// Empty chunks are dropped. Every other chunk becomes its own line in the box.
			if (e.Text!="")
				TraceRouteBox.AppendText(e.Text + Environment.NewLine);
		}

		private void OnPingStreamInfo(object sender, velnotec.mimeRia.DataReceivedEventArgs e)
		{
			if (e.Text!="")
				PingBox.AppendText(e.Text + Environment.NewLine);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Properties));
			this.myTabControl = new System.Windows.Forms.TabControl();
			this.TCPIP_Page = new System.Windows.Forms.TabPage();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.Label5 = new System.Windows.Forms.Label();
			this.SubnetBox = new MaskedTextBox.MaskedTextBox();
			this.Label4 = new System.Windows.Forms.Label();
			this.GatewayBox = new MaskedTextBox.MaskedTextBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.Label3 = new System.Windows.Forms.Label();
			this.NameBox = new System.Windows.Forms.TextBox();
			this.Label2 = new System.Windows.Forms.Label();
			this.IPBox = new MaskedTextBox.MaskedTextBox();
			this.Label1 = new System.Windows.Forms.Label();
			this.MACBox = new System.Windows.Forms.TextBox();
			this.RS232_Page = new System.Windows.Forms.TabPage();
			this.groupBox9 = new System.Windows.Forms.GroupBox();
			this.label12 = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.IdleTimeoutBox = new System.Windows.Forms.NumericUpDown();
			this.TotalReadTimeoutBox = new System.Windows.Forms.NumericUpDown();
			this.label10 = new System.Windows.Forms.Label();
			this.InitDialStringBox = new System.Windows.Forms.TextBox();
			this.UseModemBox = new System.Windows.Forms.CheckBox();
			this.label8 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.HandshakeBox = new System.Windows.Forms.ComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.BaudBox = new System.Windows.Forms.ComboBox();
			this.PPP_Page = new System.Windows.Forms.TabPage();
			this.groupBox8 = new System.Windows.Forms.GroupBox();
			this.ACCMValueBox = new MaskedTextBox.MaskedTextBox();
			this.MRUValueBox = new System.Windows.Forms.NumericUpDown();
			this.MagicBox = new System.Windows.Forms.CheckBox();
			this.ACOMPBox = new System.Windows.Forms.CheckBox();
			this.PCOMPBox = new System.Windows.Forms.CheckBox();
			this.ACCMBox = new System.Windows.Forms.CheckBox();
			this.MRUBox = new System.Windows.Forms.CheckBox();
			this.groupBox7 = new System.Windows.Forms.GroupBox();
			this.ClientIPBox = new MaskedTextBox.MaskedTextBox();
			this.GiveIPBox = new System.Windows.Forms.RadioButton();
			this.GetIPBox = new System.Windows.Forms.RadioButton();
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
			this.myToolTips = new System.Windows.Forms.ToolTip(this.components);
			this.myTabControl.SuspendLayout();
			this.TCPIP_Page.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.RS232_Page.SuspendLayout();
			this.groupBox9.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.IdleTimeoutBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.TotalReadTimeoutBox)).BeginInit();
			this.groupBox5.SuspendLayout();
			this.PPP_Page.SuspendLayout();
			this.groupBox8.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.MRUValueBox)).BeginInit();
			this.groupBox7.SuspendLayout();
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
			this.myTabControl.Controls.Add(this.RS232_Page);
			this.myTabControl.Controls.Add(this.PPP_Page);
			this.myTabControl.Controls.Add(this.INetInfo_Page);
			this.myTabControl.Controls.Add(this.About_Page);
			this.myTabControl.Location = new System.Drawing.Point(4, 7);
			this.myTabControl.Name = "myTabControl";
			this.myTabControl.SelectedIndex = 0;
			this.myTabControl.ShowToolTips = true;
			this.myTabControl.Size = new System.Drawing.Size(400, 433);
			this.myTabControl.TabIndex = 0;
			// 
			// TCPIP_Page
			// 
			this.TCPIP_Page.Controls.Add(this.groupBox4);
			this.TCPIP_Page.Controls.Add(this.groupBox3);
			this.TCPIP_Page.Location = new System.Drawing.Point(4, 22);
			this.TCPIP_Page.Name = "TCPIP_Page";
			this.TCPIP_Page.Size = new System.Drawing.Size(392, 407);
			this.TCPIP_Page.TabIndex = 0;
			this.TCPIP_Page.Text = "TCP/IP";
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.Label5);
			this.groupBox4.Controls.Add(this.SubnetBox);
			this.groupBox4.Controls.Add(this.Label4);
			this.groupBox4.Controls.Add(this.GatewayBox);
			this.groupBox4.Location = new System.Drawing.Point(16, 128);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(328, 80);
			this.groupBox4.TabIndex = 8;
			this.groupBox4.TabStop = false;
			// 
			// Label5
			// 
			this.Label5.Location = new System.Drawing.Point(14, 49);
			this.Label5.Name = "Label5";
			this.Label5.Size = new System.Drawing.Size(100, 20);
			this.Label5.TabIndex = 9;
			this.Label5.Text = "Subnet Mask";
			// 
			// SubnetBox
			// 
			this.SubnetBox.Location = new System.Drawing.Point(126, 49);
			this.SubnetBox.Masked = MaskedTextBox.MaskedTextBox.Mask.IP;
			this.SubnetBox.Name = "SubnetBox";
			this.SubnetBox.Size = new System.Drawing.Size(184, 20);
			this.SubnetBox.TabIndex = 8;
			this.myToolTips.SetToolTip(this.SubnetBox, "Subnet mask for routing. \nE.g.  255.255.255.0");
			this.SubnetBox.TextChanged += new System.EventHandler(this.Form_Modified);
			// 
			// Label4
			// 
			this.Label4.Location = new System.Drawing.Point(14, 24);
			this.Label4.Name = "Label4";
			this.Label4.Size = new System.Drawing.Size(100, 20);
			this.Label4.TabIndex = 7;
			this.Label4.Text = "Default Gateway";
			// 
			// GatewayBox
			// 
			this.GatewayBox.Location = new System.Drawing.Point(126, 24);
			this.GatewayBox.Masked = MaskedTextBox.MaskedTextBox.Mask.IP;
			this.GatewayBox.Name = "GatewayBox";
			this.GatewayBox.Size = new System.Drawing.Size(184, 20);
			this.GatewayBox.TabIndex = 6;
			this.myToolTips.SetToolTip(this.GatewayBox, "IP address of your default gateway if needed, 0.0.0.0 otherwise.");
			this.GatewayBox.TextChanged += new System.EventHandler(this.Form_Modified);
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
			this.IPBox.Masked = MaskedTextBox.MaskedTextBox.Mask.IP;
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
			// RS232_Page
			//
			this.RS232_Page.Controls.Add(this.groupBox9);
			this.RS232_Page.Controls.Add(this.groupBox5);
			this.RS232_Page.Location = new System.Drawing.Point(4, 22);
			this.RS232_Page.Name = "RS232_Page";
			this.RS232_Page.Size = new System.Drawing.Size(392, 407);
			this.RS232_Page.TabIndex = 1;
			this.RS232_Page.Text = "RS232 & Modem";
			// 
			// groupBox9
			// 
			this.groupBox9.Controls.Add(this.label12);
			this.groupBox9.Controls.Add(this.label11);
			this.groupBox9.Controls.Add(this.IdleTimeoutBox);
			this.groupBox9.Controls.Add(this.TotalReadTimeoutBox);
			this.groupBox9.Controls.Add(this.label10);
			this.groupBox9.Controls.Add(this.InitDialStringBox);
			this.groupBox9.Controls.Add(this.UseModemBox);
			this.groupBox9.Controls.Add(this.label8);
			this.groupBox9.Controls.Add(this.label9);
			this.groupBox9.Location = new System.Drawing.Point(16, 120);
			this.groupBox9.Name = "groupBox9";
			this.groupBox9.Size = new System.Drawing.Size(360, 120);
			this.groupBox9.TabIndex = 1;
			this.groupBox9.TabStop = false;
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(185, 79);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(152, 20);
			this.label12.TabIndex = 13;
			this.label12.Text = "min.  0 = disabled";
			this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(184, 57);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(152, 20);
			this.label11.TabIndex = 12;
			this.label11.Text = "min.  0 = disabled";
			this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// IdleTimeoutBox
			// 
			this.IdleTimeoutBox.Location = new System.Drawing.Point(128, 80);
			this.IdleTimeoutBox.Name = "IdleTimeoutBox";
			this.IdleTimeoutBox.Size = new System.Drawing.Size(56, 20);
			this.IdleTimeoutBox.TabIndex = 11;
			this.IdleTimeoutBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.IdleTimeoutBox.ValueChanged += new System.EventHandler(this.Form_Modified);
			// 
			// TotalReadTimeoutBox
			// 
			this.TotalReadTimeoutBox.Location = new System.Drawing.Point(128, 56);
			this.TotalReadTimeoutBox.Name = "TotalReadTimeoutBox";
			this.TotalReadTimeoutBox.Size = new System.Drawing.Size(56, 20);
			this.TotalReadTimeoutBox.TabIndex = 10;
			this.TotalReadTimeoutBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.TotalReadTimeoutBox.ValueChanged += new System.EventHandler(this.Form_Modified);
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(16, 80);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(100, 20);
			this.label10.TabIndex = 9;
			this.label10.Text = "Idle Timeout";
			this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// InitDialStringBox
			// 
			this.InitDialStringBox.Location = new System.Drawing.Point(128, 27);
			this.InitDialStringBox.MaxLength = 60;
			this.InitDialStringBox.Name = "InitDialStringBox";
			this.InitDialStringBox.Size = new System.Drawing.Size(216, 20);
			this.InitDialStringBox.TabIndex = 8;
			this.myToolTips.SetToolTip(this.InitDialStringBox , "Init and Dialstring for setup an Connection via Modem.\n\r"+
				"Something like ATS3=1D5550100.\n\r "+
				"See your Modem manual for Details.");
			this.InitDialStringBox.TextChanged += new System.EventHandler(this.Form_Modified);
			// 
			// UseModemBox
			// 
			this.UseModemBox.Location = new System.Drawing.Point(24, -4);
			this.UseModemBox.Name = "UseModemBox";
			this.UseModemBox.Size = new System.Drawing.Size(88, 24);
			this.UseModemBox.TabIndex = 7;
			this.UseModemBox.Text = "use Modem";
			this.myToolTips.SetToolTip(this.UseModemBox, "Use a Modem insted of an direct RS232 Connection");
			this.UseModemBox.CheckedChanged += new System.EventHandler(this.Form_Modified);
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(14, 58);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(100, 20);
			this.label8.TabIndex = 3;
			this.label8.Text = "Total Timeout";
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(14, 28);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(90, 20);
			this.label9.TabIndex = 1;
			this.label9.Text = "Init / Dialstring";
			this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.HandshakeBox);
			this.groupBox5.Controls.Add(this.label7);
			this.groupBox5.Controls.Add(this.label6);
			this.groupBox5.Controls.Add(this.BaudBox);
			this.groupBox5.Location = new System.Drawing.Point(16, 16);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(360, 88);
			this.groupBox5.TabIndex = 0;
			this.groupBox5.TabStop = false;
			this.groupBox5.Enter += new System.EventHandler(this.groupBox5_Enter);
			// 
			// HandshakeBox
			// 
			this.HandshakeBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.HandshakeBox.Items.AddRange(new object[] {
										  "None",
										  "RTS / CTS"});
			this.HandshakeBox.Location = new System.Drawing.Point(128, 48);
			this.HandshakeBox.Name = "HandshakeBox";
			this.HandshakeBox.Size = new System.Drawing.Size(121, 21);
			this.HandshakeBox.TabIndex = 6;
			this.myToolTips.SetToolTip(this.HandshakeBox, "Handshake");
			this.HandshakeBox.SelectedIndexChanged += new System.EventHandler(this.Form_Modified);
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(14, 50);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(100, 20);
			this.label7.TabIndex = 3;
			this.label7.Text = "Handshake";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(14, 20);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(100, 20);
			this.label6.TabIndex = 1;
			this.label6.Text = "Baudrate";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// BaudBox
			// 
			this.BaudBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.BaudBox.Items.AddRange(new object[] {
									"2400",
									"4800",
									"9600",
									"19200",
									"38400",
									"57600",
									"115200"});
			this.BaudBox.Location = new System.Drawing.Point(127, 20);
			this.BaudBox.Name = "BaudBox";
			this.BaudBox.Size = new System.Drawing.Size(121, 21);
			this.BaudBox.TabIndex = 0;
			this.myToolTips.SetToolTip(this.BaudBox, "Baudrate for serial communication");
			this.BaudBox.SelectedIndexChanged += new System.EventHandler(this.Form_Modified);
			// 
			// PPP_Page
			// 
			this.PPP_Page.Controls.Add( this.groupBox8 );
			this.PPP_Page.Controls.Add( this.groupBox7 );
			this.PPP_Page.Location = new System.Drawing.Point(4, 22);
			this.PPP_Page.Name = "PPP_Page";
			this.PPP_Page.Size = new System.Drawing.Size(392, 407);
			this.PPP_Page.TabIndex = 3;
			this.PPP_Page.Text = "PPP";
			// 
			// groupBox8
			// 
			this.groupBox8.Controls.Add(this.ACCMValueBox);
			this.groupBox8.Controls.Add(this.MRUValueBox);
			this.groupBox8.Controls.Add(this.MagicBox);
			this.groupBox8.Controls.Add(this.ACOMPBox);
			this.groupBox8.Controls.Add(this.PCOMPBox);
			this.groupBox8.Controls.Add(this.ACCMBox);
			this.groupBox8.Controls.Add(this.MRUBox);
			this.groupBox8.Location = new System.Drawing.Point(16, 120);
			this.groupBox8.Name = "groupBox8";
			this.groupBox8.Size = new System.Drawing.Size(360, 152);
			this.groupBox8.TabIndex = 1;
			this.groupBox8.TabStop = false;
			this.groupBox8.Text = "PPP Parameter negotiation";
			this.myToolTips.SetToolTip(this.groupBox8 , "PPP Parameter (RFC 1661).  Change only if you familiar with PPP.");
			// 
			// ACCMValueBox
			// 
			this.ACCMValueBox.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.ACCMValueBox.Location = new System.Drawing.Point(136, 48);
			this.ACCMValueBox.Masked = MaskedTextBox.MaskedTextBox.Mask.None;
			this.ACCMValueBox.MaxLength = 8;
			this.ACCMValueBox.Name = "ACCMValueBox";
			this.ACCMValueBox.Size = new System.Drawing.Size(72, 20);
			this.ACCMValueBox.TabIndex = 12;
			this.myToolTips.SetToolTip(this.ACCMValueBox, "ACCM Value in HEX format");
			this.ACCMValueBox.TextChanged += new System.EventHandler(this.Form_Modified);
			// 
			// MRUValueBox
			// 
			this.MRUValueBox.Increment = new System.Decimal(new int[] {
																		32,
																		0,
																		0,
																		0});
			this.MRUValueBox.Location = new System.Drawing.Point(136, 24);
			this.MRUValueBox.Maximum = new System.Decimal(new int[] {
																		1500,
																		0,
																		0,
																		0});
			this.MRUValueBox.Minimum = new System.Decimal(new int[] {
																		128,
																		0,
																		0,
																		0});
			this.MRUValueBox.Name = "MRUValueBox";
			this.MRUValueBox.Size = new System.Drawing.Size(72, 20);
			this.MRUValueBox.TabIndex = 11;
			this.MRUValueBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.MRUValueBox.Value = new System.Decimal(new int[] {
																	   128,
																	   0,
																	   0,
																	   0});
			this.MRUValueBox.ValueChanged += new System.EventHandler(this.Form_Modified);
			// 
			// MagicBox
			// 
			this.MagicBox.Location = new System.Drawing.Point(8, 120);
			this.MagicBox.Name = "MagicBox";
			this.MagicBox.Size = new System.Drawing.Size(104, 24);
			this.MagicBox.TabIndex = 4;
			this.MagicBox.Text = "Magic ";
			this.MagicBox.CheckedChanged += new System.EventHandler(this.Form_Modified);
			// 
			// ACOMPBox
			// 
			this.ACOMPBox.Location = new System.Drawing.Point(8, 96);
			this.ACOMPBox.Name = "ACOMPBox";
			this.ACOMPBox.Size = new System.Drawing.Size(240, 24);
			this.ACOMPBox.TabIndex = 3;
			this.ACOMPBox.Text = "Address Control field Compress (ACFM)";
			this.ACOMPBox.CheckedChanged += new System.EventHandler(this.Form_Modified);
			// 
			// PCOMPBox
			// 
			this.PCOMPBox.Location = new System.Drawing.Point(8, 72);
			this.PCOMPBox.Name = "PCOMPBox";
			this.PCOMPBox.Size = new System.Drawing.Size(200, 24);
			this.PCOMPBox.TabIndex = 2;
			this.PCOMPBox.Text = "Protocol field Compress (PFC)";
			this.PCOMPBox.CheckedChanged += new System.EventHandler(this.Form_Modified);
			// 
			// ACCMBox
			// 
			this.ACCMBox.Location = new System.Drawing.Point(8, 48);
			this.ACCMBox.Name = "ACCMBox";
			this.ACCMBox.Size = new System.Drawing.Size(104, 24);
			this.ACCMBox.TabIndex = 1;
			this.ACCMBox.Text = "ACCM";
			this.ACCMBox.CheckedChanged += new System.EventHandler(this.Form_Modified);
			// 
			// MRUBox
			// 
			this.MRUBox.Location = new System.Drawing.Point(8, 24);
			this.MRUBox.Name = "MRUBox";
			this.MRUBox.Size = new System.Drawing.Size(104, 24);
			this.MRUBox.TabIndex = 0;
			this.MRUBox.Text = "MRU Size";
			this.MRUBox.CheckedChanged += new System.EventHandler(this.Form_Modified);
			// 
			// groupBox7
			// 
			this.groupBox7.Controls.Add(this.ClientIPBox);
			this.groupBox7.Controls.Add(this.GiveIPBox);
			this.groupBox7.Controls.Add(this.GetIPBox);
			this.groupBox7.Location = new System.Drawing.Point(16, 16);
			this.groupBox7.Name = "groupBox7";
			this.groupBox7.Size = new System.Drawing.Size(360, 88);
			this.groupBox7.TabIndex = 0;
			this.groupBox7.TabStop = false;
			this.groupBox7.Text = "IP Address (PPP)";
			// 
			// ClientIPBox
			// 
			this.ClientIPBox.Location = new System.Drawing.Point(157, 49);
			this.ClientIPBox.Masked = MaskedTextBox.MaskedTextBox.Mask.IP;
			this.ClientIPBox.MaxLength = 20;
			this.ClientIPBox.Name = "ClientIPBox";
			this.ClientIPBox.Size = new System.Drawing.Size(107, 20);
			this.ClientIPBox.TabIndex = 7;
			this.myToolTips.SetToolTip(this.ClientIPBox, "IP address of your default gateway if needed, 0.0.0.0 otherwise.");
			this.ClientIPBox.TextChanged += new System.EventHandler(this.Form_Modified);
			// 
			// GiveIPBox
			// 
			this.GiveIPBox.Location = new System.Drawing.Point(16, 48);
			this.GiveIPBox.Name = "GiveIPBox";
			this.GiveIPBox.Size = new System.Drawing.Size(120, 24);
			this.GiveIPBox.TabIndex = 1;
			this.GiveIPBox.Text = "Give Client this IP:";
			this.GiveIPBox.CheckedChanged += new System.EventHandler(this.Form_Modified);
			// 
			// GetIPBox
			// 
			this.GetIPBox.Location = new System.Drawing.Point(16, 24);
			this.GetIPBox.Name = "GetIPBox";
			this.GetIPBox.Size = new System.Drawing.Size(128, 24);
			this.GetIPBox.TabIndex = 0;
			this.GetIPBox.Text = "Take IP from Server";
			this.GetIPBox.CheckedChanged += new System.EventHandler(this.Form_Modified);
			// 
			// INetInfo_Page
			// 
			this.INetInfo_Page.Controls.Add(this.TraceAndPingButton);
			this.INetInfo_Page.Controls.Add(this.groupBox2);
			this.INetInfo_Page.Controls.Add(this.groupBox1);
			this.INetInfo_Page.Location = new System.Drawing.Point(4, 22);
			this.INetInfo_Page.Name = "INetInfo_Page";
			this.INetInfo_Page.Size = new System.Drawing.Size(392, 407);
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
			this.About_Page.Size = new System.Drawing.Size(392, 407);
			this.About_Page.TabIndex = 5;
			this.About_Page.Text = "About";
			// 
			// LogoBox
			// 
			this.LogoBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.LogoBox.Cursor = System.Windows.Forms.Cursors.Hand;
			this.LogoBox.Image = ((System.Drawing.Image)(resources.GetObject("LogoBox.Image")));
			this.LogoBox.Location = new System.Drawing.Point(8, 158);
			this.LogoBox.Name = "LogoBox";
			this.LogoBox.Size = new System.Drawing.Size(376, 137);
			this.LogoBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.LogoBox.TabIndex = 1;
			this.LogoBox.TabStop = false;
			this.LogoBox.Click += new System.EventHandler(this.LogoBox_Click);
			// 
			// textBox1
			// 
			this.textBox1.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.textBox1.Location = new System.Drawing.Point(31, 17);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.ReadOnly = true;
			this.textBox1.Size = new System.Drawing.Size(328, 119);
			this.textBox1.TabIndex = 0;
			this.textBox1.TabStop = false;
			this.textBox1.Tag = "";
			this.textBox1.Text = "mimeRia PPP\r\nConfiguration Plugin\r\nVersion 10\r\n20.07.2004\r\nNorthwind GmbH\r\nww" +
				"w.fabrikam.example";
			this.textBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// myOKButton
			// 
			this.myOKButton.DialogResult = System.Windows.Forms.DialogResult.None;
			this.myOKButton.Location = new System.Drawing.Point(56, 448);
			this.myOKButton.Name = "myOKButton";
			this.myOKButton.Size = new System.Drawing.Size(75, 23);
			this.myOKButton.TabIndex = 9;
			this.myOKButton.Text = "OK";
			this.myOKButton.Click += new System.EventHandler(this.myOKButton_Click);
			// 
			// myApplyButton
			// 
			this.myApplyButton.Enabled = false;
			this.myApplyButton.Location = new System.Drawing.Point(160, 448);
			this.myApplyButton.Name = "myApplyButton";
			this.myApplyButton.Size = new System.Drawing.Size(75, 23);
			this.myApplyButton.TabIndex = 10;
			this.myApplyButton.Text = "Apply";
			this.myApplyButton.Click += new System.EventHandler(this.myApplyButton_Click);
			// 
			// myCancelButton
			// 
			this.myCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.myCancelButton.Location = new System.Drawing.Point(256, 448);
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
			// myToolTips
			// 
			this.myToolTips.AutoPopDelay = 10000;
			this.myToolTips.InitialDelay = 500;
			this.myToolTips.ReshowDelay = 100;
			this.myToolTips.ShowAlways = true;
			// 
			// Properties
			// 
			this.AcceptButton = this.myOKButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.myCancelButton;
			this.ClientSize = new System.Drawing.Size(408, 477);
			this.Controls.Add(this.myTabControl);
			this.Controls.Add(this.myCancelButton);
			this.Controls.Add(this.myOKButton);
			this.Controls.Add(this.myApplyButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Properties";
			this.Text = "Fabrikam mimeRia.PPP Properties";
			this.Resize += new System.EventHandler(this.Properties_Resize);
			this.myTabControl.ResumeLayout(false);
			this.TCPIP_Page.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.RS232_Page.ResumeLayout(false);
			this.groupBox9.ResumeLayout(false);
			this.groupBox9.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.IdleTimeoutBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.TotalReadTimeoutBox)).EndInit();
			this.groupBox5.ResumeLayout(false);
			this.PPP_Page.ResumeLayout(false);
			this.groupBox8.ResumeLayout(false);
			this.groupBox8.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.MRUValueBox)).EndInit();
			this.groupBox7.ResumeLayout(false);
			this.groupBox7.PerformLayout();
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

		private void Properties_Resize(object sender, System.EventArgs e)
		{
			// Keeps the tab control 10 pixels narrower and 44 pixels shorter than the client area,
			// leaving room for the button row. For example, a 408 by 477 client area gives 398 by
			// 433.
			myTabControl.Size = new Size( ClientSize.Width - 10, ClientSize.Height - 44 );
		}

		private void LogoBox_Click(object sender, System.EventArgs e)
		{
			System.Diagnostics.Process.Start("IExplore", " http://www.fabrikam.example");
		}


		private void myApplyButton_Click(object sender, System.EventArgs e)
		{
			DoApply();
		}

		/// <summary>
		/// Shared by every editable control: refreshes the enabled state of dependent boxes and
		/// marks the form as changed.
		/// </summary>
		private void Form_Modified(object sender, System.EventArgs e)
		{
			SetDependencies();
			myApplyButton.Enabled = true;
		}

		private void TraceAndPingButton_Click(object sender, System.EventArgs e)
		{
			// Only finished processes are restarted, so pressing Start while one is running leaves
			// that one alone.
			if (myPingProcessCaller.IsDone)
				myPingProcessCaller.Start();

			if (myTraceRouteProcessCaller.IsDone)
				myTraceRouteProcessCaller.Start();
		}

		private void myOKButton_Click(object sender, System.EventArgs e)
		{
			// Pending edits are sent first. The dialog closes with OK only when none are left, so
			// invalid input keeps it open with the edits.
			DoApply();
			if (!myApplyButton.Enabled)
				DialogResult = DialogResult.OK;
		}

		private void groupBox5_Enter(object sender, System.EventArgs e)
		{
		}
	}
}
