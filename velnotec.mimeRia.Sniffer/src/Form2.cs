/*
 * Dialog for turning TX and RX capture on or off. It pairs each direction with a RawData object
 * bound to its own checkbox, path box, browse button and status box. Callers bracket a capture
 * with StartLogging and StopLogging, which reset the counters and start or stop both dumps.
 * WriteLog sends each buffer to the TX or RX channel by its flag and adds its byte count to that
 * direction's counter.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace velnotec.mimeRia.Sniffer
{
  public class Form2 : Form
	{
    private System.ComponentModel.IContainer components;
		private GroupBox gbTXData;
		private Button bOK;
    private RawData tx;
    private RawData rx;
		private TextBox tbTXData;
		private Button bTXData;
		private Button bRXData;
		private GroupBox gbRXData;
		private TextBox tbRXData;
		private CheckBox cbTXData;
		private CheckBox cbRXData;
		private TextBox tbTXStatus;
		private TextBox tbRXStatus;

    private ulong txCount;
		private ulong rxCount;

    /// <summary>
    /// False only when both channels are disabled; one enabled channel is enough.
    /// </summary>
    public bool isEnabled
		{
      get
			{
        if(!tx.Enabled && !rx.Enabled)
          return false;

				return true;
			}
		}

    /// <summary>
    /// Same either-or rule as isEnabled, applied to Configured.
    /// </summary>
    public bool Configured
    {
      get
      {
        if(!tx.Configured && !rx.Configured)
          return false;

        return true;
      }
    }

    public ulong CounterTX
		{ get{ return txCount; } }
    public ulong CounterRX
		{ get{ return rxCount; } }

		/// <summary>
		/// Switching on ticks a box only when its channel's Logfile is non-empty, while switching
		/// off clears both. A change to Checked raises CheckedChanged, which calls that channel's
		/// ToggleLogging.
		/// </summary>
		public void ToggleLogging(bool isOn)
		{
      if(isOn)
      {
		    if(tx.Logfile != "")
		      cbTXData.Checked = true;
		    if(rx.Logfile != "")
		      cbRXData.Checked = true;
      } else
      {
        cbTXData.Checked = false;
        cbRXData.Checked = false;
      }
		}

    public Form2()
    {
      InitializeComponent();
      // The RawData objects must be built after InitializeComponent, because the controls passed
      // to them are created there.
      tx = new RawData("mimeRiaCaptureDataTX", BackColor, cbTXData, tbTXData, bTXData, tbTXStatus);
      rx = new RawData("mimeRiaCaptureDataRX", BackColor, cbRXData, tbRXData, bRXData, tbRXStatus);
    }

    public void InitCounter()
    {
      txCount = 0;
      rxCount = 0;
    }

		public void StartLogging()
  	{
      InitCounter();
			tx.DumpStart();
			rx.DumpStart();
  	}

		public void StopLogging()
  	{
			tx.DumpStop();
			rx.DumpStop();
  	}

		/// <summary>
		/// For example, TX calls with counts 10 and 5 give CounterTX 15 and leave CounterRX
		/// unchanged.
		/// </summary>
		public void WriteLog(bool isTX, byte[] buffer, int offset, int count)
		{
      if(isTX)
      {
        txCount += (ulong)count;
				tx.Dump(buffer, offset, count);
      }
      else
      {
        rxCount += (ulong)count;
        rx.Dump(buffer, offset, count);
      }
    }

		#region Form-Handling
		/// <summary>
		/// In this form, checkbox states are copied into the channels' Enabled flags only here,
		/// before the form closes.
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			tx.Enabled = cbTXData.Checked;
			rx.Enabled = cbRXData.Checked;

			Close();
		}

		private void cbTXData_CheckedChanged(object sender, EventArgs e)
		{
			tx.ToggleLogging();
		}

		private void cbRXData_CheckedChanged(object sender, EventArgs e)
		{
			rx.ToggleLogging();
		}

		private void bBrowseTX_Click(object sender, EventArgs e)
		{
			tx.ShowDialog();
		}

		private void bBrowseRX_Click(object sender, EventArgs e)
		{
			rx.ShowDialog();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
					components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(Form2));
			gbTXData = new GroupBox();
			tbTXStatus = new TextBox();
			cbTXData = new CheckBox();
			bTXData = new Button();
			tbTXData = new TextBox();
			bRXData = new Button();
			bOK = new Button();
			gbRXData = new GroupBox();
			tbRXStatus = new TextBox();
			cbRXData = new CheckBox();
			tbRXData = new TextBox();
			gbTXData.SuspendLayout();
			gbRXData.SuspendLayout();
			SuspendLayout();
			// 
			// gbTXData
			// 
			gbTXData.Controls.Add(tbTXStatus);
			gbTXData.Controls.Add(cbTXData);
			gbTXData.Controls.Add(bTXData);
			gbTXData.Controls.Add(tbTXData);
			gbTXData.Location = new Point(12, 12);
			gbTXData.Name = "gbTXData";
			gbTXData.Size = new Size(512, 110);
			gbTXData.TabIndex = 8;
			gbTXData.TabStop = false;
			gbTXData.Text = "TX Data";
			// 
			// tbTXStatus
			// 
			tbTXStatus.BackColor = SystemColors.Control;
			tbTXStatus.BorderStyle = BorderStyle.None;
			tbTXStatus.Enabled = false;
			tbTXStatus.Location = new Point(68, 45);
			tbTXStatus.Multiline = true;
			tbTXStatus.Name = "tbTXStatus";
			tbTXStatus.Size = new Size(342, 50);
			tbTXStatus.TabIndex = 17;
			// 
			// cbTXData
			// 
			cbTXData.AutoSize = true;
			cbTXData.Location = new Point(18, 22);
			cbTXData.Name = "cbTXData";
			cbTXData.Size = new Size(40, 17);
			cbTXData.TabIndex = 16;
			cbTXData.Text = "Off";
			cbTXData.UseVisualStyleBackColor = true;
			cbTXData.CheckedChanged += new EventHandler(cbTXData_CheckedChanged);
			// 
			// bTXData
			// 
			bTXData.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			bTXData.Location = new Point(425, 19);
			bTXData.Name = "bTXData";
			bTXData.Size = new Size(64, 24);
			bTXData.TabIndex = 15;
			bTXData.Text = "&Browse";
			bTXData.Click += new EventHandler(bBrowseTX_Click);
			// 
			// tbTXData
			// 
			tbTXData.BackColor = SystemColors.Control;
			tbTXData.Enabled = false;
			tbTXData.Location = new Point(68, 19);
			tbTXData.Name = "tbTXData";
			tbTXData.Size = new Size(342, 20);
			tbTXData.TabIndex = 13;
			// 
			// bRXData
			// 
			bRXData.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			bRXData.Location = new Point(425, 21);
			bRXData.Name = "bRXData";
			bRXData.Size = new Size(64, 24);
			bRXData.TabIndex = 18;
			bRXData.Text = "&Browse";
			bRXData.Click += new EventHandler(bBrowseRX_Click);
			// 
			// bOK
			// 
			bOK.Location = new Point(224, 281);
			bOK.Name = "bOK";
			bOK.Size = new Size(71, 29);
			bOK.TabIndex = 9;
			bOK.Text = "OK";
			bOK.UseVisualStyleBackColor = true;
			bOK.Click += new EventHandler(buttonOK_Click);
			// 
			// gbRXData
			// 
			gbRXData.Controls.Add(tbRXStatus);
			gbRXData.Controls.Add(cbRXData);
			gbRXData.Controls.Add(bRXData);
			gbRXData.Controls.Add(tbRXData);
			gbRXData.Location = new Point(12, 150);
			gbRXData.Name = "gbRXData";
			gbRXData.Size = new Size(512, 110);
			gbRXData.TabIndex = 11;
			gbRXData.TabStop = false;
			gbRXData.Text = "RX Data";
			// 
			// tbRXStatus
			// 
			tbRXStatus.BackColor = SystemColors.Control;
			tbRXStatus.BorderStyle = BorderStyle.None;
			tbRXStatus.Enabled = false;
			tbRXStatus.Location = new Point(68, 47);
			tbRXStatus.Multiline = true;
			tbRXStatus.Name = "tbRXStatus";
			tbRXStatus.Size = new Size(342, 50);
			tbRXStatus.TabIndex = 20;
			// 
			// cbRXData
			// 
			cbRXData.AutoSize = true;
			cbRXData.Location = new Point(18, 26);
			cbRXData.Name = "cbRXData";
			cbRXData.Size = new Size(40, 17);
			cbRXData.TabIndex = 19;
			cbRXData.Text = "Off";
			cbRXData.UseVisualStyleBackColor = true;
			cbRXData.CheckedChanged += new EventHandler(cbRXData_CheckedChanged);
			// 
			// tbRXData
			// 
			tbRXData.Anchor = ((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right);
			tbRXData.BackColor = SystemColors.Control;
			tbRXData.Enabled = false;
			tbRXData.Location = new Point(68, 21);
			tbRXData.Name = "tbRXData";
			tbRXData.Size = new Size(342, 20);
			tbRXData.TabIndex = 17;
			// 
			// Form2
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(536, 322);
			Controls.Add(gbRXData);
			Controls.Add(bOK);
			Controls.Add(gbTXData);
			Icon = ((Icon)(resources.GetObject("$this.Icon")));
			Name = "Form2";
			Text = "mimeRia Capture";
			gbTXData.ResumeLayout(false);
			gbTXData.PerformLayout();
			gbRXData.ResumeLayout(false);
			gbRXData.PerformLayout();
			ResumeLayout(false);
		}
		#endregion
	}
}
