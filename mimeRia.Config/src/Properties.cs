/*
 * Shows and edits the serial-port settings of one networked serial device in a tabbed dialog, and
 * keeps a shared per-device configuration list up to date. The constructor opens and logs in to
 * the device, reads its stored entry into myConfig, copies that entry into the controls, and
 * starts trace-route and ping runs against the device address. Control events only enable the
 * Apply button. Apply or OK stops the controller, writes the controls back into myConfig, saves or
 * deletes the entry, and restarts the controller. A Port Assignment tab lists, deletes, imports
 * and exports the entries of the shared list.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Threading;
using System.ComponentModel;
using System.IO;
using System.Resources;
using System.Reflection;

using Microsoft.Win32;

using velnotec.mimeRia;
using velnotec.mimeRia.mimeRia232;
using Convert = System.Convert;
using TC57Format = velnotec.mimeRia.mimeRia232.DeviceParams.TC57FormatT;

namespace mimeRia
{
	public class Properties : System.Windows.Forms.Form
	{
		private velnotec.mimeRia.mimeRiaDevice myDevice = null;
		private ErrorProvider myErrorProvider;
		private bool myIsAdmin;
		/// <summary>
		/// Static, so every open dialog and the static GetExtendedInfo use the same configuration
		/// list object.
		/// </summary>
		private static mimeRia232Config myMimeRia232ConfigList = new mimeRia232Config();

		private System.Windows.Forms.TabControl myTabControl;
		private System.Windows.Forms.TabPage TCPIP_Page;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.TabPage RS232_Page;
		private System.Windows.Forms.TabPage TC57_Page;
		private System.Windows.Forms.TabPage INetInfo_Page;
		private System.Windows.Forms.TabPage About_Page;
		private System.Windows.Forms.GroupBox groupBox8;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label Label1;
		private System.Windows.Forms.Label Label2;
		private System.Windows.Forms.Label Label3;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.Label label16;

		// RS232
		private System.Windows.Forms.TextBox TraceRouteBox;
		private System.Windows.Forms.TextBox PingBox;

		// IP Box
		private System.Windows.Forms.TextBox MACBox;
		private MaskedTextBox.MaskedTextBox IPBox;
		private System.Windows.Forms.TextBox NameBox;

		// Buttons
		private System.Windows.Forms.Button myOKButton;
		private System.Windows.Forms.Button myApplyButton;
		private System.Windows.Forms.Button myCancelButton;
		private System.Windows.Forms.PictureBox LogoBox;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.CheckBox UseTC57Button;
		private CheckedUpDown FTHeaderlenBox;
		private CheckedUpDown FTHFramelenBox;
		private System.Windows.Forms.RadioButton FT_3Button;
		private System.Windows.Forms.RadioButton FT_2Button;
		private System.Windows.Forms.RadioButton FT_1_2Button;
		private System.Windows.Forms.RadioButton FT_1_1Button;
		private System.Windows.Forms.Button TraceAndPingButton;
		private System.Windows.Forms.Button TimeoutHelpButton;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label12;
		private CheckedUpDown CharDistanceBox;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label10;
		private CheckedUpDown TotalReadTimeoutBox;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.ComboBox ComPortBox;
		private System.Windows.Forms.GroupBox RS232Params;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.CheckBox HalfDuplexBox;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.CheckBox NoModemSignalsBox;
		private System.Windows.Forms.TabPage Port_Page;
		private System.Windows.Forms.ColumnHeader MAC_Column;
		private System.Windows.Forms.ColumnHeader Port_Column;
		private System.Windows.Forms.ColumnHeader IP_Column;
		private System.Windows.Forms.ColumnHeader Comment_Column;
		private System.Windows.Forms.ListView PortAssignmentBox;
		private System.Windows.Forms.Button DeletePortAssignmentButton;
		private System.Windows.Forms.GroupBox ModeBox;
		private System.Windows.Forms.RadioButton CompatibilityBox;
		private System.Windows.Forms.RadioButton TransparentBox;
		private System.Windows.Forms.CheckBox MoreThanOneBox;
		private System.Windows.Forms.TextBox textBox2;
        private Label label8;
        private Label label9;
        private CheckBox CTSBox;
        private CheckBox DSRBox;
        private CheckBox RTSBox;
        private CheckBox DTRBox;
        private CheckBox XONBox;
        private GroupBox groupBoxConfig;
        private GroupBox groupBoxDeletePort;
        private Button myExportButton;
        private Button myImportButton;
        private Button myHelpConfigButton;
        private Button myHelpDeletePortButton;

		private TextBox textBox1;
        private CheckBox AppCharTOBox;

		/// <summary>
		/// This device's entry in the configuration list: filled by InitializeLogic, shown by
		/// Settings2Controls and written back by Controls2Settings.
		/// </summary>
		private DeviceListDevice myConfig;
		private ProcessCaller myPingProcessCaller;
		private ProcessCaller myTraceRouteProcessCaller;

		/// <summary>
		/// The steps must run in this order: the device must be open before its entry is read and
		/// shown, and InitializeApplication runs last. Change events fired while loading do
		/// nothing, because myIsAdmin is still false and AllowChanges checks it.
		/// InitializeApplication then also switches Apply off. Any failure is logged and rethrown,
		/// so the dialog is never built half-initialised.
		/// </summary>
		public Properties (IPAddress aAddress, string Password)
		{
			InitializeComponent();
			CharDistanceBox.ValueChanged += new EventHandler(CharDistanceBox_ValueChanged);
			TotalReadTimeoutBox.ValueChanged += new EventHandler(TotalReadTimeoutBox_ValueChanged);
			// Create instance of helper class
			myErrorProvider = new ErrorProvider(this);
			try
			{
				InitializeLogic  (aAddress, Password);
				Settings2Controls();
				StartProcesses(aAddress);

				// set some internal variables to match new allowed limits
				CharDistanceBox.Value = CharDistanceBox.Value;
				TotalReadTimeoutBox.Value = TotalReadTimeoutBox.Value;

				UpdateTC57CheckedState();

				InitializeApplication();
			}
			catch (Exception e)
			{
				mimeRiaMessages.Log(e.Message);
				throw;
			}
		}

		/// <summary>
		/// Receives both stdout and stderr of the trace-route process. Empty lines are dropped.
		/// </summary>
		private void OnTraceRouteStreamInfo(object sender, DataReceivedEventArgs e)
		{
			if (e.Text != "")
			{
				TraceRouteBox.AppendText(e.Text + Environment.NewLine);
			}
		}

		private void OnPingStreamInfo(object sender, DataReceivedEventArgs e)
		{
			if (e.Text != "")
			{
				PingBox.AppendText(e.Text + Environment.NewLine);
			}
		}


		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		#pragma warning disable 1591

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(Properties));
			myTabControl = new System.Windows.Forms.TabControl();
			TCPIP_Page = new System.Windows.Forms.TabPage();
			ModeBox = new System.Windows.Forms.GroupBox();
			textBox2 = new System.Windows.Forms.TextBox();
			CompatibilityBox = new System.Windows.Forms.RadioButton();
			TransparentBox = new System.Windows.Forms.RadioButton();
			MoreThanOneBox = new System.Windows.Forms.CheckBox();
			groupBox3 = new System.Windows.Forms.GroupBox();
			Label3 = new System.Windows.Forms.Label();
			NameBox = new System.Windows.Forms.TextBox();
			Label2 = new System.Windows.Forms.Label();
			IPBox = new MaskedTextBox.MaskedTextBox();
			Label1 = new System.Windows.Forms.Label();
			MACBox = new System.Windows.Forms.TextBox();
			TC57_Page = new System.Windows.Forms.TabPage();
			groupBox8 = new System.Windows.Forms.GroupBox();
			label16 = new System.Windows.Forms.Label();
			label18 = new System.Windows.Forms.Label();
			label15 = new System.Windows.Forms.Label();
			label14 = new System.Windows.Forms.Label();
			FT_3Button = new System.Windows.Forms.RadioButton();
			FT_2Button = new System.Windows.Forms.RadioButton();
			FT_1_2Button = new System.Windows.Forms.RadioButton();
			FT_1_1Button = new System.Windows.Forms.RadioButton();
			UseTC57Button = new System.Windows.Forms.CheckBox();
			RS232_Page = new System.Windows.Forms.TabPage();
			groupBox4 = new System.Windows.Forms.GroupBox();
			this.AppCharTOBox = new System.Windows.Forms.CheckBox();
			label12 = new System.Windows.Forms.Label();
			label11 = new System.Windows.Forms.Label();
			label10 = new System.Windows.Forms.Label();
			label13 = new System.Windows.Forms.Label();
			TimeoutHelpButton = new System.Windows.Forms.Button();
			RS232Params = new System.Windows.Forms.GroupBox();
            this.label20 = new System.Windows.Forms.Label();
            this.XONBox = new System.Windows.Forms.CheckBox();
            this.label19 = new System.Windows.Forms.Label();
            this.DTRBox = new System.Windows.Forms.CheckBox();
            this.label17 = new System.Windows.Forms.Label();
            this.RTSBox = new System.Windows.Forms.CheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.DSRBox = new System.Windows.Forms.CheckBox();
            this.label8 = new System.Windows.Forms.Label();
            this.CTSBox = new System.Windows.Forms.CheckBox();
            label5 = new System.Windows.Forms.Label();
			HalfDuplexBox = new System.Windows.Forms.CheckBox();
			label4 = new System.Windows.Forms.Label();
			NoModemSignalsBox = new System.Windows.Forms.CheckBox();
			label6 = new System.Windows.Forms.Label();
			ComPortBox = new System.Windows.Forms.ComboBox();
			Port_Page = new System.Windows.Forms.TabPage();
            this.groupBoxConfig = new System.Windows.Forms.GroupBox();
            this.myHelpConfigButton = new System.Windows.Forms.Button();
            this.myExportButton = new System.Windows.Forms.Button();
            this.myImportButton = new System.Windows.Forms.Button();
            this.groupBoxDeletePort = new System.Windows.Forms.GroupBox();
            this.myHelpDeletePortButton = new System.Windows.Forms.Button();
            this.DeletePortAssignmentButton = new System.Windows.Forms.Button();
            this.PortAssignmentBox = new System.Windows.Forms.ListView();
            this.MAC_Column = new System.Windows.Forms.ColumnHeader();
            this.Port_Column = new System.Windows.Forms.ColumnHeader();
            this.IP_Column = new System.Windows.Forms.ColumnHeader();
            this.Comment_Column = new System.Windows.Forms.ColumnHeader();
            INetInfo_Page = new System.Windows.Forms.TabPage();
            this.TraceAndPingButton = new System.Windows.Forms.Button();
            groupBox2 = new System.Windows.Forms.GroupBox();
            PingBox = new System.Windows.Forms.TextBox();
            groupBox1 = new System.Windows.Forms.GroupBox();
            TraceRouteBox = new System.Windows.Forms.TextBox();
            About_Page = new System.Windows.Forms.TabPage();
            this.textBox1 = new System.Windows.Forms.TextBox();
            LogoBox = new System.Windows.Forms.PictureBox();
            myOKButton = new System.Windows.Forms.Button();
            myApplyButton = new System.Windows.Forms.Button();
            myCancelButton = new System.Windows.Forms.Button();
            groupBox6 = new System.Windows.Forms.GroupBox();
            FTHeaderlenBox = new CheckedUpDown();
            FTHFramelenBox = new CheckedUpDown();
            CharDistanceBox = new CheckedUpDown();
            TotalReadTimeoutBox = new CheckedUpDown();
            myTabControl.SuspendLayout();
            TCPIP_Page.SuspendLayout();
            this.ModeBox.SuspendLayout();
            groupBox3.SuspendLayout();
            TC57_Page.SuspendLayout();
            groupBox8.SuspendLayout();
            RS232_Page.SuspendLayout();
            groupBox4.SuspendLayout();
            RS232Params.SuspendLayout();
            Port_Page.SuspendLayout();
            this.groupBoxConfig.SuspendLayout();
            this.groupBoxDeletePort.SuspendLayout();
            INetInfo_Page.SuspendLayout();
            groupBox2.SuspendLayout();
            groupBox1.SuspendLayout();
            About_Page.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(LogoBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(FTHeaderlenBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(FTHFramelenBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(CharDistanceBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(TotalReadTimeoutBox)).BeginInit();
            this.SuspendLayout();
            // 
            // myTabControl
            // 
            this.myTabControl.AccessibleName = "";
            this.myTabControl.Controls.Add(TCPIP_Page);
            this.myTabControl.Controls.Add(TC57_Page);
            this.myTabControl.Controls.Add(RS232_Page);
            this.myTabControl.Controls.Add(this.Port_Page);
            this.myTabControl.Controls.Add(INetInfo_Page);
            this.myTabControl.Controls.Add(About_Page);
            this.myTabControl.Location = new System.Drawing.Point(4, 7);
            this.myTabControl.Name = "myTabControl";
            this.myTabControl.SelectedIndex = 0;
            this.myTabControl.Size = new System.Drawing.Size(400, 460);
            this.myTabControl.TabIndex = 0;
            this.myTabControl.SelectedIndexChanged += new System.EventHandler(this.myTabControl_TabPageChanged);
            // 
            // TCPIP_Page
            // 
            TCPIP_Page.Controls.Add(this.ModeBox);
            TCPIP_Page.Controls.Add(groupBox3);
            TCPIP_Page.Location = new System.Drawing.Point(4, 22);
            TCPIP_Page.Name = "TCPIP_Page";
            TCPIP_Page.Size = new System.Drawing.Size(392, 434);
            TCPIP_Page.TabIndex = 0;
            TCPIP_Page.Text = "TCP/IP";
            // 
            // ModeBox
            // 
            this.ModeBox.Controls.Add(this.textBox2);
            this.ModeBox.Controls.Add(this.CompatibilityBox);
            this.ModeBox.Controls.Add(this.TransparentBox);
            this.ModeBox.Controls.Add(this.MoreThanOneBox);
            this.ModeBox.Location = new System.Drawing.Point(16, 136);
            this.ModeBox.Name = "ModeBox";
            this.ModeBox.Size = new System.Drawing.Size(360, 256);
            this.ModeBox.TabIndex = 1;
            this.ModeBox.TabStop = false;
            this.ModeBox.Text = "Mode";
            this.ModeBox.Visible = false;
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(16, 80);
            this.textBox2.Multiline = true;
            this.textBox2.Name = "textBox2";
            this.textBox2.ReadOnly = true;
            this.textBox2.Size = new System.Drawing.Size(336, 160);
            this.textBox2.TabIndex = 4;
            this.textBox2.TabStop = false;
            this.textBox2.Text = resources.GetString("textBox2.Text");
            // 
            // CompatibilityBox
            // 
            this.CompatibilityBox.Location = new System.Drawing.Point(12, 48);
            this.CompatibilityBox.Name = "CompatibilityBox";
            this.CompatibilityBox.Size = new System.Drawing.Size(156, 24);
            this.CompatibilityBox.TabIndex = 3;
            this.CompatibilityBox.Text = "Compatibility Mode";
            this.CompatibilityBox.CheckedChanged += new System.EventHandler(this.CompatibilityBox_CheckedChanged);
            // 
            // TransparentBox
            // 
            this.TransparentBox.Location = new System.Drawing.Point(12, 24);
            this.TransparentBox.Name = "TransparentBox";
            this.TransparentBox.Size = new System.Drawing.Size(156, 24);
            this.TransparentBox.TabIndex = 2;
            this.TransparentBox.Text = "Transparent UDP Mode";
            this.TransparentBox.CheckedChanged += new System.EventHandler(this.TransparentBox_CheckedChanged);
            // 
            // MoreThanOneBox
            // 
            this.MoreThanOneBox.Location = new System.Drawing.Point(168, 24);
            this.MoreThanOneBox.Name = "MoreThanOneBox";
            this.MoreThanOneBox.Size = new System.Drawing.Size(184, 24);
            this.MoreThanOneBox.TabIndex = 1;
            this.MoreThanOneBox.Text = "Enable more than one client";
            this.MoreThanOneBox.CheckedChanged += new System.EventHandler(this.MoreThanOneBox_CheckedChanged);
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(Label3);
            groupBox3.Controls.Add(NameBox);
            groupBox3.Controls.Add(Label2);
            groupBox3.Controls.Add(IPBox);
            groupBox3.Controls.Add(Label1);
            groupBox3.Controls.Add(MACBox);
            groupBox3.Location = new System.Drawing.Point(16, 16);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new System.Drawing.Size(360, 104);
            groupBox3.TabIndex = 0;
            groupBox3.TabStop = false;
            groupBox3.Text = "Info";
            // 
            // Label3
            // 
            Label3.Location = new System.Drawing.Point(14, 71);
            Label3.Name = "Label3";
            Label3.Size = new System.Drawing.Size(100, 20);
            Label3.TabIndex = 5;
            Label3.Text = "Name";
            // 
            // NameBox
            // 
            NameBox.Location = new System.Drawing.Point(127, 71);
            NameBox.Name = "NameBox";
            NameBox.ReadOnly = true;
            NameBox.Size = new System.Drawing.Size(184, 20);
            NameBox.TabIndex = 4;
            NameBox.TabStop = false;
            NameBox.Text = "";
            // 
            // Label2
            // 
            Label2.Location = new System.Drawing.Point(14, 45);
            Label2.Name = "Label2";
            Label2.Size = new System.Drawing.Size(100, 20);
            Label2.TabIndex = 3;
            Label2.Text = "IP";
            // 
            // IPBox
            // 
            this.IPBox.Enabled = true;
            this.IPBox.Location = new System.Drawing.Point(127, 45);
            this.IPBox.Masked = MaskedTextBox.MaskedTextBox.Mask.IPAddress;
            this.IPBox.Name = "IPBox";
            this.IPBox.ReadOnly = true;
            this.IPBox.Size = new System.Drawing.Size(184, 20);
            this.IPBox.TabIndex = 2;
            this.IPBox.TabStop = false;
            this.IPBox.Text = "";
            // 
            // Label1
            // 
            Label1.Location = new System.Drawing.Point(14, 20);
            Label1.Name = "Label1";
            Label1.Size = new System.Drawing.Size(100, 20);
            Label1.TabIndex = 1;
            Label1.Text = "MAC";
            // 
            // MACBox
            // 
            MACBox.Location = new System.Drawing.Point(127, 20);
            MACBox.Name = "MACBox";
            MACBox.ReadOnly = true;
            MACBox.Size = new System.Drawing.Size(184, 20);
            MACBox.TabIndex = 0;
            MACBox.TabStop = false;
            MACBox.Text = "";
            // 
            // TC57_Page
            // 
            TC57_Page.Controls.Add(groupBox8);
            TC57_Page.Location = new System.Drawing.Point(4, 22);
            TC57_Page.Name = "TC57_Page";
            TC57_Page.Size = new System.Drawing.Size(392, 434);
            TC57_Page.TabIndex = 2;
            TC57_Page.Text = "TC57";
            // 
            // groupBox8
            // 
            groupBox8.Controls.Add(label16);
            groupBox8.Controls.Add(label18);
            groupBox8.Controls.Add(label15);
            groupBox8.Controls.Add(label14);
            groupBox8.Controls.Add(FT_3Button);
            groupBox8.Controls.Add(FT_2Button);
            groupBox8.Controls.Add(FT_1_2Button);
            groupBox8.Controls.Add(FT_1_1Button);
            groupBox8.Controls.Add(UseTC57Button);
            groupBox8.Controls.Add(FTHeaderlenBox);
            groupBox8.Controls.Add(FTHFramelenBox);
            groupBox8.Location = new System.Drawing.Point(16, 16);
            groupBox8.Name = "groupBox8";
            groupBox8.Size = new System.Drawing.Size(360, 296);
            groupBox8.TabIndex = 0;
            groupBox8.TabStop = false;
            // 
            // label16
            // 
            label16.Location = new System.Drawing.Point(170, 192);
            label16.Name = "label16";
            label16.Size = new System.Drawing.Size(32, 23);
            label16.TabIndex = 19;
            label16.Text = "byte";
            // 
            // label18
            // 
            label18.Location = new System.Drawing.Point(16, 192);
            label18.Name = "label18";
            label18.Size = new System.Drawing.Size(104, 16);
            label18.TabIndex = 18;
            label18.Text = "Header Length";
            // 
            // label15
            // 
            label15.Location = new System.Drawing.Point(170, 227);
            label15.Name = "label15";
            label15.Size = new System.Drawing.Size(32, 23);
            label15.TabIndex = 13;
            label15.Text = "byte";
            // 
            // label14
            // 
            label14.Location = new System.Drawing.Point(16, 229);
            label14.Name = "label14";
            label14.Size = new System.Drawing.Size(105, 16);
            label14.TabIndex = 12;
            label14.Text = "Fixed Frame Length";
            // 
            // FT_3Button
            // 
            FT_3Button.Location = new System.Drawing.Point(16, 150);
            FT_3Button.Name = "FT_3Button";
            FT_3Button.Size = new System.Drawing.Size(96, 24);
            FT_3Button.TabIndex = 4;
            FT_3Button.Text = "Format FT 3";
            FT_3Button.CheckedChanged += new System.EventHandler(this.FT_57Button_CheckedChanged);
            // 
            // FT_2Button
            // 
            FT_2Button.Location = new System.Drawing.Point(16, 119);
            FT_2Button.Name = "FT_2Button";
            FT_2Button.Size = new System.Drawing.Size(104, 24);
            FT_2Button.TabIndex = 3;
            FT_2Button.Text = "Format FT 2";
            FT_2Button.CheckedChanged += new System.EventHandler(this.FT_57Button_CheckedChanged);
            // 
            // FT_1_2Button
            // 
            FT_1_2Button.Location = new System.Drawing.Point(16, 88);
            FT_1_2Button.Name = "FT_1_2Button";
            FT_1_2Button.Size = new System.Drawing.Size(104, 24);
            FT_1_2Button.TabIndex = 2;
            FT_1_2Button.Text = "Format FT 1.2";
            FT_1_2Button.CheckedChanged += new System.EventHandler(this.FT_57Button_CheckedChanged);
            // 
            // FT_1_1Button
            // 
            FT_1_1Button.Location = new System.Drawing.Point(16, 57);
            FT_1_1Button.Name = "FT_1_1Button";
            FT_1_1Button.Size = new System.Drawing.Size(104, 24);
            FT_1_1Button.TabIndex = 1;
            FT_1_1Button.Text = "Format FT 1.1";
            FT_1_1Button.CheckedChanged += new System.EventHandler(this.FT_57Button_CheckedChanged);
            // 
            // UseTC57Button
            // 
            UseTC57Button.Location = new System.Drawing.Point(16, -5);
            UseTC57Button.Name = "UseTC57Button";
            UseTC57Button.Size = new System.Drawing.Size(72, 24);
            UseTC57Button.TabIndex = 0;
            UseTC57Button.Text = "use TC57";
            UseTC57Button.CheckedChanged += new System.EventHandler(this.UseTC57Button_CheckedChanged);
            // 
            // RS232_Page
            // 
            RS232_Page.Controls.Add(groupBox4);
            RS232_Page.Controls.Add(RS232Params);
            RS232_Page.Location = new System.Drawing.Point(4, 22);
            RS232_Page.Name = "RS232_Page";
            RS232_Page.Size = new System.Drawing.Size(392, 434);
            RS232_Page.TabIndex = 1;
            RS232_Page.Text = "RS232";
            // 
            // groupBox4
            // 
            groupBox4.Controls.Add(this.AppCharTOBox);
            groupBox4.Controls.Add(label12);
            groupBox4.Controls.Add(label11);
            groupBox4.Controls.Add(label10);
            groupBox4.Controls.Add(label13);
            groupBox4.Controls.Add(CharDistanceBox);
            groupBox4.Controls.Add(TotalReadTimeoutBox);
            groupBox4.Controls.Add(TimeoutHelpButton);
            groupBox4.Location = new System.Drawing.Point(0, 367);
            groupBox4.Name = "groupBox4";
            groupBox4.Size = new System.Drawing.Size(392, 72);
            groupBox4.TabIndex = 1;
            groupBox4.TabStop = false;
            groupBox4.Text = "Timeouts";
            // 
            // AppCharTOBox
            // 
            this.AppCharTOBox.Location = new System.Drawing.Point(220, 42);
            this.AppCharTOBox.Name = "AppCharTOBox";
            this.AppCharTOBox.Size = new System.Drawing.Size(144, 20);
            this.AppCharTOBox.TabIndex = 15;
            this.AppCharTOBox.Text = "Use Application Setting";
            this.AppCharTOBox.CheckedChanged += new System.EventHandler(this.AppCharTOBox_CheckedChanged);
            // 
            // label12
            // 
            label12.Location = new System.Drawing.Point(7, 42);
            label12.Name = "label12";
            label12.Size = new System.Drawing.Size(107, 20);
            label12.TabIndex = 12;
            label12.Text = "Character Distance";
            // 
            // label11
            // 
            label11.Location = new System.Drawing.Point(184, 21);
            label11.Name = "label11";
            label11.Size = new System.Drawing.Size(24, 20);
            label11.TabIndex = 10;
            label11.Text = "ms";
            // 
            // label10
            // 
            label10.Location = new System.Drawing.Point(7, 17);
            label10.Name = "label10";
            label10.Size = new System.Drawing.Size(105, 20);
            label10.TabIndex = 9;
            label10.Text = "Total Read Timeout";
            // 
            // label13
            // 
            label13.Location = new System.Drawing.Point(184, 42);
            label13.Name = "label13";
            label13.Size = new System.Drawing.Size(24, 14);
            label13.TabIndex = 13;
            label13.Text = "ms";
            // 
            // TimeoutHelpButton
            // 
            TimeoutHelpButton.Location = new System.Drawing.Point(248, 10);
            TimeoutHelpButton.Name = "TimeoutHelpButton";
            TimeoutHelpButton.Size = new System.Drawing.Size(79, 23);
            TimeoutHelpButton.TabIndex = 14;
            TimeoutHelpButton.Text = "What is this?";
            TimeoutHelpButton.Click += new System.EventHandler(this.TimeoutHelpButton_Click);
            // 
            // RS232Params
            // 
            RS232Params.Controls.Add(this.label20);
            RS232Params.Controls.Add(this.XONBox);
            RS232Params.Controls.Add(this.label19);
            RS232Params.Controls.Add(this.DTRBox);
            RS232Params.Controls.Add(this.label17);
            RS232Params.Controls.Add(this.RTSBox);
            RS232Params.Controls.Add(this.label9);
            RS232Params.Controls.Add(this.DSRBox);
            RS232Params.Controls.Add(this.label8);
            RS232Params.Controls.Add(this.CTSBox);
            RS232Params.Controls.Add(label5);
            RS232Params.Controls.Add(HalfDuplexBox);
            RS232Params.Controls.Add(label4);
            RS232Params.Controls.Add(NoModemSignalsBox);
            RS232Params.Controls.Add(label6);
            RS232Params.Controls.Add(ComPortBox);
            RS232Params.Location = new System.Drawing.Point(0, 4);
            RS232Params.Name = "RS232Params";
            RS232Params.Size = new System.Drawing.Size(392, 360);
            RS232Params.TabIndex = 0;
            RS232Params.TabStop = false;
            // 
            // label20
            // 
            this.label20.Location = new System.Drawing.Point(7, 282);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(97, 16);
            this.label20.TabIndex = 15;
            this.label20.Text = "Flow  XON/XOFF";
            // 
            // XONBox
            // 
            this.XONBox.Location = new System.Drawing.Point(121, 274);
            this.XONBox.Name = "XONBox";
            this.XONBox.Size = new System.Drawing.Size(255, 32);
            this.XONBox.TabIndex = 7;
            this.XONBox.Text = "The device will use the XON/XOFF protocol. For ASCII data only.";
            this.XONBox.CheckedChanged += new System.EventHandler(this.Form_Modified);
            // 
            // label19
            // 
            this.label19.Location = new System.Drawing.Point(7, 244);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(97, 16);
            this.label19.TabIndex = 13;
            this.label19.Text = "Flow Control DTR";
            // 
            // DTRBox
            // 
            this.DTRBox.Location = new System.Drawing.Point(121, 236);
            this.DTRBox.Name = "DTRBox";
            this.DTRBox.Size = new System.Drawing.Size(255, 32);
            this.DTRBox.TabIndex = 6;
            this.DTRBox.Text = "The device will set DTR to \'on\' as soon as a client is connected.";
            this.DTRBox.CheckedChanged += new System.EventHandler(this.Form_Modified);
            // 
            // label17
            // 
            this.label17.Location = new System.Drawing.Point(7, 158);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(100, 18);
            this.label17.TabIndex = 11;
            this.label17.Text = "Flow Control RTS";
            // 
            // RTSBox
            // 
            this.RTSBox.Location = new System.Drawing.Point(121, 137);
            this.RTSBox.Name = "RTSBox";
            this.RTSBox.Size = new System.Drawing.Size(254, 56);
            this.RTSBox.TabIndex = 4;
            this.RTSBox.Text = "RTS is set to \'on\' if the device is able to receive data (internal buffer < 50% f" +
    "illed). RTS goes to \'off\' if the buffer is filled more than 90%.";
            this.RTSBox.CheckedChanged += new System.EventHandler(this.Form_Modified);
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(7, 206);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(97, 16);
            this.label9.TabIndex = 9;
            this.label9.Text = "Flow Control DSR";
            // 
            // DSRBox
            // 
            this.DSRBox.Location = new System.Drawing.Point(121, 198);
            this.DSRBox.Name = "DSRBox";
            this.DSRBox.Size = new System.Drawing.Size(255, 32);
            this.DSRBox.TabIndex = 5;
            this.DSRBox.Text = "The device will not transmit any data if the DSR line is \'off\'.";
            this.DSRBox.CheckedChanged += new System.EventHandler(this.Form_Modified);
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(7, 111);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(97, 18);
            this.label8.TabIndex = 99;
            this.label8.Text = "Flow Control CTS";
            // 
            // CTSBox
            // 
            this.CTSBox.Location = new System.Drawing.Point(121, 102);
            this.CTSBox.Name = "CTSBox";
            this.CTSBox.Size = new System.Drawing.Size(255, 31);
            this.CTSBox.TabIndex = 3;
            this.CTSBox.Text = "The device will not transmit any data as long as the CTS line is \'off\'.";
            this.CTSBox.CheckedChanged += new System.EventHandler(this.Form_Modified);
            // 
            // label5
            // 
            label5.Location = new System.Drawing.Point(7, 324);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(111, 18);
            label5.TabIndex = 5;
            label5.Text = "Half Duplex (RS485)";
            // 
            // HalfDuplexBox
            // 
            HalfDuplexBox.Location = new System.Drawing.Point(121, 311);
            HalfDuplexBox.Name = "HalfDuplexBox";
            HalfDuplexBox.Size = new System.Drawing.Size(255, 40);
            HalfDuplexBox.TabIndex = 8;
            HalfDuplexBox.Text = "Reception of data is disabled while transmitting data. RTS is used to switch on t" +
    "he transmitter.";
            HalfDuplexBox.CheckedChanged += new System.EventHandler(this.HalfDuplexBox_CheckedChanged);
            // 
            // label4
            // 
            label4.Location = new System.Drawing.Point(7, 62);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(103, 18);
            label4.TabIndex = 99;
            label4.Text = "No Modem Signals";
            // 
            // NoModemSignalsBox
            // 
            NoModemSignalsBox.Location = new System.Drawing.Point(121, 51);
            NoModemSignalsBox.Name = "NoModemSignalsBox";
            NoModemSignalsBox.Size = new System.Drawing.Size(255, 41);
            NoModemSignalsBox.TabIndex = 2;
            NoModemSignalsBox.Text = "Modem signals will not be transmitted by the device. This will supress Ethernet f" +
    "looding when modem signals change frequently.";
            NoModemSignalsBox.CheckedChanged += new System.EventHandler(this.Form_Modified);
            // 
            // label6
            // 
            label6.Location = new System.Drawing.Point(9, 23);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(100, 18);
            label6.TabIndex = 99;
            label6.Text = "COM Port";
            // 
            // ComPortBox
            // 
            ComPortBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            ComPortBox.ItemHeight = 13;
            ComPortBox.Location = new System.Drawing.Point(143, 20);
            ComPortBox.Name = "ComPortBox";
            ComPortBox.Size = new System.Drawing.Size(121, 21);
            ComPortBox.TabIndex = 1;
            ComPortBox.SelectedIndexChanged += new System.EventHandler(this.Form_Modified);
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
            this.Port_Page.Text = "Port Assignment";
            // 
            // groupBoxConfig
            // 
            this.groupBoxConfig.Controls.Add(this.myHelpConfigButton);
            this.groupBoxConfig.Controls.Add(this.myExportButton);
            this.groupBoxConfig.Controls.Add(this.myImportButton);
            this.groupBoxConfig.Location = new System.Drawing.Point(5, 376);
            this.groupBoxConfig.Name = "groupBoxConfig";
            this.groupBoxConfig.Size = new System.Drawing.Size(383, 54);
            this.groupBoxConfig.TabIndex = 4;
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
            this.groupBoxDeletePort.Controls.Add(this.DeletePortAssignmentButton);
            this.groupBoxDeletePort.Location = new System.Drawing.Point(5, 318);
            this.groupBoxDeletePort.Name = "groupBoxDeletePort";
            this.groupBoxDeletePort.Size = new System.Drawing.Size(383, 54);
            this.groupBoxDeletePort.TabIndex = 3;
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
            // DeletePortAssignmentButton
            // 
            this.DeletePortAssignmentButton.Location = new System.Drawing.Point(45, 19);
            this.DeletePortAssignmentButton.Name = "DeletePortAssignmentButton";
            this.DeletePortAssignmentButton.Size = new System.Drawing.Size(73, 23);
            this.DeletePortAssignmentButton.TabIndex = 1;
            this.DeletePortAssignmentButton.Text = "Delete";
            this.DeletePortAssignmentButton.Click += new System.EventHandler(this.DeletePortAssignmentButton_Click);
            // 
            // PortAssignmentBox
            // 
            this.PortAssignmentBox.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.MAC_Column,
            this.Port_Column,
            this.IP_Column,
            this.Comment_Column});
            this.PortAssignmentBox.FullRowSelect = true;
            this.PortAssignmentBox.Location = new System.Drawing.Point(4, 7);
            this.PortAssignmentBox.MultiSelect = false;
            this.PortAssignmentBox.Name = "PortAssignmentBox";
            this.PortAssignmentBox.Size = new System.Drawing.Size(384, 304);
            this.PortAssignmentBox.TabIndex = 0;
            this.PortAssignmentBox.TabStop = false;
            this.PortAssignmentBox.UseCompatibleStateImageBehavior = false;
            this.PortAssignmentBox.View = System.Windows.Forms.View.Details;
            // 
            // MAC_Column
            // 
            this.MAC_Column.Text = "MAC";
            this.MAC_Column.Width = 101;
            // 
            // Port_Column
            // 
            this.Port_Column.Text = "Port";
            this.Port_Column.Width = 57;
            // 
            // IP_Column
            // 
            this.IP_Column.Text = "IP";
            this.IP_Column.Width = 95;
            // 
            // Comment_Column
            // 
            this.Comment_Column.Text = "Comment";
            this.Comment_Column.Width = 172;
            // 
            // INetInfo_Page
            // 
            INetInfo_Page.Controls.Add(this.TraceAndPingButton);
            INetInfo_Page.Controls.Add(groupBox2);
            INetInfo_Page.Controls.Add(groupBox1);
            INetInfo_Page.Location = new System.Drawing.Point(4, 22);
            INetInfo_Page.Name = "INetInfo_Page";
            INetInfo_Page.Size = new System.Drawing.Size(392, 434);
            INetInfo_Page.TabIndex = 4;
            INetInfo_Page.Text = "INet Info";
            // 
            // TraceAndPingButton
            // 
            this.TraceAndPingButton.Location = new System.Drawing.Point(152, 392);
            this.TraceAndPingButton.Name = "TraceAndPingButton";
            this.TraceAndPingButton.Size = new System.Drawing.Size(75, 24);
            this.TraceAndPingButton.TabIndex = 3;
            this.TraceAndPingButton.Text = "Start";
            this.TraceAndPingButton.Click += new System.EventHandler(this.TraceAndPingButton_Click);
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(PingBox);
            groupBox2.Location = new System.Drawing.Point(8, 208);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new System.Drawing.Size(376, 172);
            groupBox2.TabIndex = 2;
            groupBox2.TabStop = false;
            groupBox2.Text = "Ping";
            // 
            // PingBox
            // 
            PingBox.Location = new System.Drawing.Point(8, 16);
            PingBox.Multiline = true;
            PingBox.Name = "PingBox";
            PingBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            PingBox.Size = new System.Drawing.Size(360, 152);
            PingBox.TabIndex = 0;
            PingBox.TabStop = false;
            PingBox.WordWrap = false;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(TraceRouteBox);
            groupBox1.Location = new System.Drawing.Point(8, 6);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(376, 200);
            groupBox1.TabIndex = 1;
            groupBox1.TabStop = false;
            groupBox1.Text = "Trace Route";
            // 
            // TraceRouteBox
            // 
            TraceRouteBox.Location = new System.Drawing.Point(8, 18);
            TraceRouteBox.Multiline = true;
            TraceRouteBox.Name = "TraceRouteBox";
            TraceRouteBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            TraceRouteBox.Size = new System.Drawing.Size(360, 174);
            TraceRouteBox.TabIndex = 0;
            TraceRouteBox.TabStop = false;
            TraceRouteBox.WordWrap = false;
            // 
            // About_Page
            // 
            About_Page.Controls.Add(this.textBox1);
            About_Page.Controls.Add(LogoBox);
            About_Page.Location = new System.Drawing.Point(4, 22);
            About_Page.Name = "About_Page";
            About_Page.Size = new System.Drawing.Size(392, 434);
            About_Page.TabIndex = 5;
            About_Page.Text = "About";
            // 
            // textBox1
            // 
            this.textBox1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14F);
            this.textBox1.Location = new System.Drawing.Point(8, 15);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(376, 134);
            this.textBox1.TabIndex = 3;
            this.textBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // LogoBox
            // 
            LogoBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            LogoBox.Cursor = System.Windows.Forms.Cursors.Hand;
            LogoBox.Image = ((System.Drawing.Image)(resources.GetObject("LogoBox.Image")));
            LogoBox.Location = new System.Drawing.Point(8, 169);
            LogoBox.Name = "LogoBox";
            LogoBox.Size = new System.Drawing.Size(376, 120);
            LogoBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            LogoBox.TabIndex = 1;
            LogoBox.TabStop = false;
            LogoBox.Click += new System.EventHandler(this.LogoBox_Click);
            // 
            // myOKButton
            // 
            myOKButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            myOKButton.Location = new System.Drawing.Point(57, 505);
            myOKButton.Name = "myOKButton";
            myOKButton.Size = new System.Drawing.Size(75, 23);
            myOKButton.TabIndex = 9;
            myOKButton.Text = "OK";
            myOKButton.Click += new System.EventHandler(this.myOKButton_Click);
            // 
            // myApplyButton
            // 
            myApplyButton.Enabled = false;
            myApplyButton.Location = new System.Drawing.Point(161, 505);
            myApplyButton.Name = "myApplyButton";
            myApplyButton.Size = new System.Drawing.Size(75, 23);
            myApplyButton.TabIndex = 10;
            myApplyButton.Text = "Apply";
            myApplyButton.Click += new System.EventHandler(this.myApplyButton_Click);
            // 
            // myCancelButton
            // 
            myCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            myCancelButton.Location = new System.Drawing.Point(257, 505);
            myCancelButton.Name = "myCancelButton";
            myCancelButton.Size = new System.Drawing.Size(75, 23);
            myCancelButton.TabIndex = 11;
            myCancelButton.Text = "Cancel";
            // 
            // groupBox6
            // 
            groupBox6.Location = new System.Drawing.Point(24, 384);
            groupBox6.Name = "groupBox6";
            groupBox6.Size = new System.Drawing.Size(336, 8);
            groupBox6.TabIndex = 12;
            groupBox6.TabStop = false;
            // 
            // FTHeaderlenBox
            // 
            FTHeaderlenBox.Location = new System.Drawing.Point(121, 189);
            FTHeaderlenBox.Name = "FTHeaderlenBox";
            FTHeaderlenBox.Size = new System.Drawing.Size(48, 20);
            FTHeaderlenBox.TabIndex = 10;
            FTHeaderlenBox.ValueChanged += new System.EventHandler(this.Form_Modified);
            // 
            // FTHFramelenBox
            // 
            FTHFramelenBox.Location = new System.Drawing.Point(121, 224);
            FTHFramelenBox.Name = "FTHFramelenBox";
            FTHFramelenBox.Size = new System.Drawing.Size(49, 20);
            FTHFramelenBox.TabIndex = 11;
            FTHFramelenBox.ValueChanged += new System.EventHandler(this.Form_Modified);
            // 
            // CharDistanceBox
            // 
            CharDistanceBox.Location = new System.Drawing.Point(120, 39);
            CharDistanceBox.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            CharDistanceBox.Name = "CharDistanceBox";
            CharDistanceBox.Size = new System.Drawing.Size(61, 20);
            CharDistanceBox.TabIndex = 11;
            CharDistanceBox.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // TotalReadTimeoutBox
            // 
            TotalReadTimeoutBox.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            TotalReadTimeoutBox.Location = new System.Drawing.Point(120, 17);
            TotalReadTimeoutBox.Maximum = new decimal(new int[] {
            30000,
            0,
            0,
            0});
            TotalReadTimeoutBox.Name = "TotalReadTimeoutBox";
            TotalReadTimeoutBox.Size = new System.Drawing.Size(60, 20);
            TotalReadTimeoutBox.TabIndex = 10;
            TotalReadTimeoutBox.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            // 
            // Properties
            // 
            this.AcceptButton = myOKButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = myCancelButton;
            this.ClientSize = new System.Drawing.Size(408, 540);
            this.Controls.Add(this.myTabControl);
            this.Controls.Add(myCancelButton);
            this.Controls.Add(myOKButton);
            this.Controls.Add(myApplyButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Properties";
            this.Text = "mimeRia.232";
            this.Resize += new System.EventHandler(this.Properties_Resize);
            this.myTabControl.ResumeLayout(false);
            TCPIP_Page.ResumeLayout(false);
            this.ModeBox.ResumeLayout(false);
            this.ModeBox.PerformLayout();
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            TC57_Page.ResumeLayout(false);
            groupBox8.ResumeLayout(false);
            RS232_Page.ResumeLayout(false);
            groupBox4.ResumeLayout(false);
            RS232Params.ResumeLayout(false);
            this.Port_Page.ResumeLayout(false);
            this.groupBoxConfig.ResumeLayout(false);
            this.groupBoxDeletePort.ResumeLayout(false);
            INetInfo_Page.ResumeLayout(false);
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            About_Page.ResumeLayout(false);
            About_Page.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(LogoBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(FTHeaderlenBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(FTHFramelenBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(CharDistanceBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(TotalReadTimeoutBox)).EndInit();
            this.ResumeLayout(false);

		}
		#pragma warning restore 1591
		#endregion

		#region Events
		/// <summary>
		/// Keeps the tab control 10 pixels narrower and 80 pixels shorter than the client area,
		/// which leaves room for the OK/Apply/Cancel row.
		/// </summary>
		private void Properties_Resize(object sender, System.EventArgs e)
		{
			myTabControl.Size = new Size(this.ClientSize.Width - 10, this.ClientSize.Height - 80);
		}

		/// <summary>
		/// Opens a fixed web address in an external browser process when the logo is clicked.
		/// </summary>
		private void LogoBox_Click(object sender, System.EventArgs e)
		{
			System.Diagnostics.Process.Start("IExplore", " http://www.devicevendor.example");
		}

		// click events
		private void TimeoutHelpButton_Click(object sender, System.EventArgs e)
		{
			TimeoutHelpForm f = new TimeoutHelpForm();
			f.ShowDialog(this);
		}

		/// <summary>
		/// Only transparent mode allows more than one client. Re-assigning the clamped values keeps
		/// both timeout boxes inside their current Minimum..Maximum range.
		/// </summary>
		private void TransparentBox_CheckedChanged(object sender, System.EventArgs e)
		{
			MoreThanOneBox.Enabled = TransparentBox.Checked;
			AllowChanges();

			CharDistanceBox.Value    = Math.Max(Math.Min(CharDistanceBox.Value   , CharDistanceBox.Maximum), CharDistanceBox.Minimum);
			TotalReadTimeoutBox.Value = Math.Max(Math.Min(TotalReadTimeoutBox.Value, TotalReadTimeoutBox.Maximum), TotalReadTimeoutBox.Minimum);
		}


		/// <summary>
		/// Compatibility mode allows exactly one client, so the box is cleared as well as disabled.
		/// </summary>
		private void CompatibilityBox_CheckedChanged(object sender, System.EventArgs e)
		{
			MoreThanOneBox.Checked = false;
			MoreThanOneBox.Enabled = false;
			AllowChanges();
		}

		// check change events
		private void MoreThanOneBox_CheckedChanged(object sender, System.EventArgs e)
		{
			AllowChanges();
		}

		// check change events
		private void AppCharTOBox_CheckedChanged(object sender, System.EventArgs e)
		{
            // With the application setting in use, the character distance is fixed at 10 ms and
            // cannot be edited.
            if (this.AppCharTOBox.Checked == true)
            {
				CharDistanceBox.Enabled  = false;
				CharDistanceBox.Value    = new decimal(10);
            }
			else
			{
				CharDistanceBox.Enabled = true;
			}
			AllowChanges();
		}

		// check change events
		private void CharDistanceBox_ValueChanged(object sender, System.EventArgs e)
		{
			AllowChanges();
		}

		private void TotalReadTimeoutBox_ValueChanged(object sender, System.EventArgs e)
		{
			AllowChanges();
		}

        void HalfDuplexBox_CheckedChanged(object sender, EventArgs e)
        {
			// Half duplex forces "no modem signals" on and every flow-control option off. It then
			// locks those boxes until half duplex is cleared again.
			if (HalfDuplexBox.Checked)
            {
				NoModemSignalsBox.Checked  = true;
                CTSBox.Checked = false;
                RTSBox.Checked = false;
                DSRBox.Checked = false;
                DTRBox.Checked = false;
                XONBox.Checked = false;
            }

			NoModemSignalsBox.Enabled  = !HalfDuplexBox.Checked;
            CTSBox.Enabled             = !HalfDuplexBox.Checked;
            RTSBox.Enabled             = !HalfDuplexBox.Checked;
            DSRBox.Enabled             = !HalfDuplexBox.Checked;
            DTRBox.Enabled             = !HalfDuplexBox.Checked;
            XONBox.Enabled             = !HalfDuplexBox.Checked;
			this.Form_Modified(sender, e);
		}


		#region TC57 Code
		/// <summary>
		/// Enables the frame-length boxes that fit the chosen format. FT 1.1 fixes both at 2. FT
		/// 1.2 fixes the header at 2 and leaves the frame length editable. FT 2 and FT 3 leave both
		/// editable. With TC57 off, both are reset to 2 and locked. Setting a Value raises
		/// ValueChanged, which counts as a modification.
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
			}
			else
			{
				FTHeaderlenBox.Enabled = false;
				FTHFramelenBox.Enabled = false;
				FTHeaderlenBox.Value = 2;
				FTHFramelenBox.Value = 2;
			}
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
		#endregion
		
		
		private void TraceAndPingButton_Click(object sender, System.EventArgs e)
		{
			// Only a run that has finished is started again, so a click never starts a second
			// trace-route or ping run alongside one still going.
			if (myPingProcessCaller.IsDone) { myPingProcessCaller.Start(); }
			if (myTraceRouteProcessCaller.IsDone) { myTraceRouteProcessCaller.Start(); }
		}
		
		
		private void Form_Modified(object sender, EventArgs e)
		{
			AllowChanges();
		}
		
		#region PortAssignment
		private void myTabControl_TabPageChanged(object sender, System.EventArgs e)
		{
			// The assignment list is reloaded from the configuration list each time its tab is
			// opened, so changes made elsewhere show up.
			String PageName = myTabControl.TabPages[myTabControl.SelectedIndex].Name;
						
			if (PageName == Port_Page.Name)
			{
				FillPortAssignmentBox();
			}
		}
		#endregion
		private void myApplyButton_Click(object sender, System.EventArgs e)
		{
			DoApply();
		}

		private void myOKButton_Click(object sender, System.EventArgs e)
		{
			// Saves only when there are pending edits. The button's DialogResult.OK closes the
			// dialog in either case.
			if (myApplyButton.Enabled)
			{
				DoApply();
			}
			Close();
		}
		
		
		/// <summary>
		/// Rebuilds the list view from a fresh read of the configuration list. A null list, or a
		/// list with no items, leaves the view empty.
		/// </summary>
		private void FillPortAssignmentBox()

		{
			int i;
			int j;

			PortAssignmentBox.Items.Clear();

			DeviceList myConfigList = myMimeRia232ConfigList.Read();

			if (myConfigList != null)
			{
				if (myConfigList.Items != null)
				{
					for (i = 0 ; i < myConfigList.Items.Length ; i++)
					{
						ListViewItem newItem = new ListViewItem(myConfigList.Items[i].macID);

						// Adds one placeholder sub-item per remaining column, so indexes 1 to 3
						// exist before they are overwritten below.
						for (j = 1 ; j < this.PortAssignmentBox.Columns.Count ; j++)
						{
							newItem.SubItems.Add(this.PortAssignmentBox.Columns[j].Text);
						}
						// fill SubItems
						newItem.SubItems[1].Text = (myConfigList.Items[i].COMPort == "")? "none": myConfigList.Items[i].COMPort;
						newItem.SubItems[2].Text = myConfigList.Items[i].ipAddr;
						newItem.SubItems[3].Text = myConfigList.Items[i].Comment;

						// add to listview
						PortAssignmentBox.Items.Add(newItem);
					}
				}
			}
		}

		private void DeletePortAssignmentButton_Click(object sender, System.EventArgs e)
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				
				try
				{
					// Acts only when exactly one row is selected. The MAC in column 0 is the key
					// used to delete.
					if (PortAssignmentBox.SelectedItems.Count == 1)
					{
						for (int i = 0 ; i < PortAssignmentBox.SelectedItems.Count ; i++)
						{
							string MACAddress = PortAssignmentBox.SelectedItems[i].SubItems[0].Text;

							myMimeRia232ConfigList.Delete(MACAddress);

							// If the deleted entry belongs to the device shown in this dialog, the
							// controls go back to their defaults. Those changes also enable Apply.
							if (myConfig.macID.Equals(MACAddress))
							{
								SetDefaultValues();
							}
						}

						FillPortAssignmentBox();

						// restart sockets
						mimeRia232Controller.Restart(false);
					}
				}					
				catch(Exception ee)
				{
					mimeRia232ConfigGUI.ShowDeletePortAssignmentFailed(this, ee);
					
				}
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}
		
		private void myImportButton_Click(object sender, System.EventArgs e)
		{
			//Create a new instance of OpenFileDialog class
			OpenFileDialog dlgOpenFile = new OpenFileDialog();

			dlgOpenFile.InitialDirectory = myMimeRia232ConfigList.FullPath;
			dlgOpenFile.Filter           = "xml files (*.xml)|*.xml";
			dlgOpenFile.FilterIndex      = 1 ;
			dlgOpenFile.RestoreDirectory = true ;

			// show FileDialog and get result
			if (dlgOpenFile.ShowDialog() == DialogResult.OK)
			{
				try
				{
					Cursor.Current = Cursors.WaitCursor;
					
					string MessageText    = "";
					// Import reports through MessageText by reference. The list is refreshed and
					// the sockets restarted only when it succeeds, but the result message is shown
					// either way.
					bool   OperationState = myMimeRia232ConfigList.Import(dlgOpenFile.FileName, ref MessageText);

					if (OperationState)
					{
						FillPortAssignmentBox();
					}
					
					mimeRia232ConfigGUI.ShowImportResult(this, OperationState, MessageText);

					if (OperationState !=  false)
					{
						// restart sockets
						mimeRia232Controller.Restart(false);
					}
				}
				catch(Exception ee)
				{
					mimeRia232ConfigGUI.ShowImportFailed(this, ee);
				}			
				finally
				{
					Cursor.Current = Cursors.Default;
				}
			}
		}

		private void myExportButton_Click(object sender, System.EventArgs e)
		{
			// Do some general checks befor selecting a place for saving the port assignments
			if (PortAssignmentBox.Items.Count == 0)
			{
				MessageBox.Show(this, "No port assignments found, do nothing." + "\n" , "Info", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}

			string InitialDirectory = myMimeRia232ConfigList.FullPath;
			//Create a new instance of SaveFileDialog class
			SaveFileDialog dlgSavefile = new SaveFileDialog();

			dlgSavefile.InitialDirectory = InitialDirectory;
			dlgSavefile.FileName = "";
			dlgSavefile.Filter   = "xml files (*.xml)|*.xml";
			
			// Show SaveFileDialog and get result
			if (dlgSavefile.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			string ChosenFileName = dlgSavefile.FileName;
			
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				// Copies the file at the configuration list's FullPath to the chosen name,
				// replacing any existing file there.
				File.Copy(InitialDirectory, ChosenFileName, true);
				mimeRia232ConfigGUI.ShowExportResult(this, ChosenFileName);
			}
			catch(Exception ee)
			{
				mimeRia232ConfigGUI.ShowExportFailed(this, ee);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void myHelpConfigButton_Click(object sender, System.EventArgs e)
		{
			mimeRia232ConfigGUI.ShowHelpDeviceConfiguration(this, myMimeRia232ConfigList.FullPath);
		}
		
		private void myHelpDeletePortButton_Click(object sender, System.EventArgs e)
		{
			mimeRia232ConfigGUI.ShowHelpPortAssignment(this);
		}

		#region utilities
		/// <summary>
		/// The controller must stop before the settings are written. If stopping fails, nothing is
		/// saved. If saving fails or throws, the controller is started again on its old
		/// configuration. Apply is disabled only after a successful restart, so after any failure
		/// it stays enabled for another try.
		/// </summary>
		private void DoApply()
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				if (mimeRia232Controller.Stop() == false) { return; }

				// The controller is stopped now: when the settings are not saved, it is started
				// again on the configuration it had.
				bool bSaved = false;
				try { bSaved = Controls2Settings(); }
				finally { if (!bSaved) { mimeRia232Controller.Start(); } }
				if (!bSaved) { return; }

				// Index 0 is the "none" entry that AvailableComPorts always puts first. Saving
				// with it deletes the entry, so the controls are reset to defaults.
				if (ComPortBox.SelectedIndex == 0) // none
				{
					SetDefaultValues();
				}

				if (mimeRia232Controller.Restart(false) == false)
				{
					return;
				}

				DisallowChanges();
			}
			catch(Exception ee)
			{
				MessageBox.Show("Change configuration failed." + "\n" + ee.Message, "Error" , MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		#region Apply button state
		private void DisallowChanges()
		{
			myApplyButton.Enabled = false;
		}

		private void AllowChanges()
		{
			// Non-administrators can never enable Apply, so their edits are never saved.
			if (myIsAdmin) { myApplyButton.Enabled = true; }
		}
		#endregion

		private void InitializeApplication()
		{						  	
			// Set description text
			SetAboutText();

			// Set button state
			DisallowChanges();

			// Get User Information
			myIsAdmin = mimeRiaSecurity.IsAdmin();

			// Administrators keep every page and control enabled.
			if (myIsAdmin) { return; }

			// Disable page items for non-administrators except "RS232", "Port Assignment", "About" und "INetInfo_Page".
			foreach (TabPage myPage in this.myTabControl.TabPages)
			{
				if (myPage.Name != RS232_Page.Name &&
					myPage.Name != Port_Page.Name &&
					myPage.Name != About_Page.Name &&
					myPage.Name != INetInfo_Page.Name
					)
				{
					myPage.Enabled = false;
				}	
			}

			// Disable port assignment tab
			PortAssignmentBox.Enabled = false;
			DeletePortAssignmentButton.Enabled = false;
			this.myImportButton.Enabled = false;
			this.RS232Params.Enabled = false;
			this.TotalReadTimeoutBox.Enabled = false;
			this.CharDistanceBox.Enabled = false;
			this.AppCharTOBox.Enabled = false;
		}

		/// <summary>
		/// Sets the controls to the values of a fresh entry: transparent mode, one client, TC57 off
		/// with FT 1.1, no COM port, RTS and DTR on, 100 ms read timeout and 10 ms character
		/// distance.
		/// </summary>
		private void SetDefaultValues()
		{
			this.TransparentBox.Checked = true;
			this.MoreThanOneBox.Checked = false;

			// not displayed in case of TC57
			this.UseTC57Button.Checked = false;
			this.FT_1_1Button.Checked = true;

			// End of TC57

			this.ComPortBox.SelectedIndex = 0;

			this.NoModemSignalsBox.Checked = false;
			this.CTSBox.Checked = false;
			this.RTSBox.Checked = true;
			this.DSRBox.Checked = false;
			this.DTRBox.Checked = true;
			this.XONBox.Checked = false;
			this.HalfDuplexBox.Checked = false;

			this.TotalReadTimeoutBox.Value = new decimal(100);
			this.CharDistanceBox.Value = new decimal(10);
			this.AppCharTOBox.Checked = false;
		}

		/// <summary>
		/// Needs myDevice to be open already. The device version goes in the window title and the
		/// plugin and driver versions go on the About page.
		/// </summary>
		private void SetAboutText()
		{
			Version appVersion = Assembly.GetExecutingAssembly().GetName().Version;
			// device firmware version as read from device
			string     deviceVersion = myDevice.Version.ToString() + "." + myDevice.Revision.ToString();

			/// dll version as read from application
			string     pluginVersion = appVersion.Major.ToString() + "." + appVersion.Minor.ToString();
			/// driver version read from driver
			string     driverVersion = mimeRia232DeviceDriver.GetVersion(); 

			// set title text
			this.Text = this.Text + " V" + deviceVersion + " Properties";

			textBox1.Text = 
				string.Format("mimeRia.232\r\nConfiguration Plugin V{0}\r\nDriver V{1}\r\nExample Systems GmbH",
				              pluginVersion,
				              driverVersion);
		}

		private void InitializeLogic(IPAddress aAddress, string Password)
		{
			OpenDevice(aAddress, Password);

			myConfig = myMimeRia232ConfigList.Read(myDevice);
		}
		
		/// <summary>
		/// Both diagnostics target the device address and start right away. Each process sends its
		/// stdout and stderr to the same text box.
		/// </summary>
		private void StartProcesses(IPAddress aAddress)
		{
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
		}
		
		/// <summary>
		/// Looks up the shared list by the MAC's string form. It returns the assigned COM port, or
		/// an empty string when the device has no entry.
		/// </summary>
		public static string GetExtendedInfo(IPAddress aAddress, byte[] MAC)
		{
			MACAddrT mac = new MACAddrT(MAC);
			DeviceListDevice myExtendedInfo = myMimeRia232ConfigList.Find(mac.ToString());

			if (myExtendedInfo == null)
			{
				return "";
			}
			return myExtendedInfo.COMPort;
		}

		private void OpenDevice(IPAddress aAddress, string Password)
		{
			try
			{
				// After a failed login the method waits 3 seconds and then throws, which goes
				// through the catch below.
				myDevice = new mimeRiaDevice(aAddress);
				// Login with the password provided.
				if (!myDevice.Login(Password))
				{
					// Puffer wegen paralleler Verbindung für 3 sec 
					Thread.Sleep(3000);
					throw new Exception("Invalid Password");
				}

			}
			catch(Exception ee)
			{
				mimeRiaMessages.Log(ee);
				this.Close();
				// The exception is rethrown so that the constructor's catch logs it, skips the
				// remaining setup steps and hands it on to the caller.
				throw ee;
			}
		}

		private void Settings2Controls()
		{
			this.IPBox.Text = myDevice.Address.ToString();
			this.MACBox.Text = myDevice.MAC.ToString();
			this.NameBox.Text = myDevice.Name;

			// Devices older than version 11 get no mode choice. Their entry is forced to
			// compatibility mode with exclusive access.
			if (myDevice.Version >= 11)// update only affected from version 11
			{
				this.ModeBox.Visible = true;
			}
			else
			{
				this.ModeBox.Visible = false;
				myConfig.TransparentMode = 0;
				myConfig.ExclusiveDeviceAccess = 1;
			}

			this.NoModemSignalsBox.Checked   = myConfig.NoModemSignals   == 1;
			this.HalfDuplexBox.Checked       = myConfig.HalfDuplex       == 1;

			this.UseTC57Button.Checked       = myConfig.UseTC57 == 1;

			this.CTSBox.Checked              = myConfig.FlowControlCTS  == 1;
			this.RTSBox.Checked              = myConfig.FlowControlRTS  == 1;
			this.DSRBox.Checked              = myConfig.FlowControlDSR  == 1;
			this.DTRBox.Checked              = myConfig.FlowControlDTR  == 1;
			this.XONBox.Checked              = myConfig.FlowControlXon  == 1;
			this.AppCharTOBox.Checked		 = myConfig.UseAppCharTO    == 1;
			

			if(myConfig.TransparentMode == 1)
			{
				TransparentBox.Checked = true;
				MoreThanOneBox.Enabled = true;
			}
			else // compatibility mode
			{
				CompatibilityBox.Checked = true;
				MoreThanOneBox.Enabled = false;
				MoreThanOneBox.Checked = false;
			}

			// Runs after the mode branch, so the stored exclusive-access flag decides the final
			// checked state of the box.
			if (myConfig.ExclusiveDeviceAccess == 1) // one client allowed
			{
				MoreThanOneBox.Checked = false;
			}
			else
			{
				MoreThanOneBox.Checked = true;
			}


			// TC57
			if (myConfig.TC57Format == "" || Convert.ToUInt32(myConfig.TC57Format) < (uint)(TC57Format.FormatFT2))
			{
				this.FTHeaderlenBox.Value        = 2;
			}
			else
			{
				this.FTHeaderlenBox.Value        = Convert.ToUInt32(myConfig.TC57Header);
			}
			if (myConfig.TC57Format == "" || Convert.ToUInt32(myConfig.TC57Format) < (uint)(TC57Format.FormatFT1_2))
			{
				this.FTHFramelenBox.Value        = 2;
			}
			else
			{
				this.FTHFramelenBox.Value        = Convert.ToUInt32(myConfig.TC57Len);
			}
			uint convertedTC57Format = 0;
			if (myConfig.TC57Format != "") { convertedTC57Format = UInt32.Parse(myConfig.TC57Format); }
			switch (convertedTC57Format)
			{
				case (uint)(TC57Format.FormatFT1_1): { this.FT_1_1Button.Checked = true; } break;
				case (uint)(TC57Format.FormatFT1_2): { this.FT_1_2Button.Checked = true; } break;
				case (uint)(TC57Format.FormatFT2)  : { this.FT_2Button.Checked   = true; } break;
				case (uint)(TC57Format.FormatFT3)  : { this.FT_3Button.Checked   = true; } break;
				// An empty or unknown format value falls back to FT 1.1.
				default                            : { this.FT_1_1Button.Checked = true; } break;
			}

			UpdateTC57CheckedState();

			// Stored timeouts are clamped into the box ranges: a stored character distance of 300
			// shows as 255.
			this.CharDistanceBox.Value    = Math.Max(Math.Min((decimal)myConfig.CharacterDistance, CharDistanceBox.Maximum), CharDistanceBox.Minimum);
			this.TotalReadTimeoutBox.Value = Math.Max(Math.Min((decimal)myConfig.TotalReadTimeout, TotalReadTimeoutBox.Maximum), TotalReadTimeoutBox.Minimum);
			// The device's own port is passed as the exception, so it stays selectable even though
			// it is assigned.
			this.ComPortBox.Items.AddRange(AvailableComPorts(myConfig.COMPort, "none"));

			// The list holds "none" rather than an empty string, so an empty port is mapped to
			// "none" before selection.
			if (myConfig.COMPort == "") { myConfig.COMPort = "none"; } // noneISSUE
			this.ComPortBox.SelectedItem = myConfig.COMPort;
		}

		/// <summary>
		/// Copies every control back into myConfig, including the device's MAC, address, name and
		/// encoded password. With "none" selected the entry is deleted, otherwise it is updated.
		/// The returned bool tells whether that store operation succeeded.
		/// </summary>
		private bool Controls2Settings()
		{
			// special handling is required due to special cases like none etc.
			string strCOMPort = (string)ComPortBox.SelectedItem;
			myConfig.COMPort = strCOMPort;

			TC57Format format = TC57Format.FormatFT1_1;
			if      (this.FT_1_1Button.Checked) { format = TC57Format.FormatFT1_1; }
			else if (this.FT_1_2Button.Checked) { format = TC57Format.FormatFT1_2; }
			else if (this.FT_2Button.Checked  ) { format = TC57Format.FormatFT2; }
			else if (this.FT_3Button.Checked  ) { format = TC57Format.FormatFT3; }
			
			myConfig.macID         = myDevice.MAC.ToString();
			myConfig.ipAddr        = myDevice.Address.ToString();
			myConfig.Comment       = myDevice.Name;
			myConfig.Password      = mimeRiaPassword.Encode(myDevice.Password);
			myConfig.UseAppCharTO  = (uint)(this.AppCharTOBox.Checked    ?1:0);
			myConfig.CharacterDistance = (uint)CharDistanceBox.Value;			//0..255
			myConfig.TotalReadTimeout  = (uint)TotalReadTimeoutBox.Value;
			myConfig.NoModemSignals    = (uint)(this.NoModemSignalsBox.Checked?1:0);
			myConfig.HalfDuplex        = (uint)(this.HalfDuplexBox.Checked    ?1:0);
			myConfig.FlowControlCTS    = (uint)(this.CTSBox.Checked           ?1:0);
			myConfig.FlowControlRTS    = (uint)(this.RTSBox.Checked           ?1:0);
			myConfig.FlowControlDTR    = (uint)(this.DTRBox.Checked           ?1:0);
			myConfig.FlowControlDSR    = (uint)(this.DSRBox.Checked           ?1:0);
			myConfig.FlowControlXon    = (uint)(this.XONBox.Checked           ?1:0);
			myConfig.UseTC57           = (uint)(this.UseTC57Button.Checked    ?1:0);
			myConfig.TC57Format        = format.GetHashCode().ToString(); //format is 0 based
			myConfig.TC57Len           = FTHFramelenBox.Value.ToString();
			myConfig.TC57Header        = FTHeaderlenBox.Value.ToString();
			myConfig.TransparentMode   = (uint)(TransparentBox.Checked    ?1:0);
			myConfig.ExclusiveDeviceAccess=(uint)(MoreThanOneBox.Checked    ?0:1);
            return (myConfig.COMPort == "none") ? myMimeRia232ConfigList.Delete(myConfig) : myMimeRia232ConfigList.Update(myConfig);
		}

		/* Gibt eine String-Array mit all jenen seriellen Ports zurück, die nicht
		 * momentan diesem Rechner zugeordnet sind.
		 */
		private static string[] AvailableComPorts(string exceptValue, string defaultValue)
		{
			// Example: if COM3 and COM5 are assigned and exceptValue is "COM3", the result is
			// none, COM1, COM2, COM3, COM4, COM6 through COM255.
			ArrayList al = new ArrayList();

			// Diverse Pseuudocomports
			if (defaultValue != "")
			{
				al.Add(defaultValue);
			}

			string PortName;

			// Allle zurzeit für Sockets blockierte Serielle Ports identifizieren
			Hashtable assignedComPorts = SerialCOMM.Read();

			for (int i = 1 ; i <= 255 ; i++)
			{
				PortName = "COM" + i;                 
				if ((!assignedComPorts.Contains(PortName)) || (PortName == exceptValue))
				{
					al.Add(PortName);
				}
			}

			return (string []) al.ToArray(typeof(string));
		}
		#endregion

		#endregion


    }
}
