/*
 * Writes a raw byte stream to a log file and manages the checkbox, path text box, browse button
 * and save dialog that the caller passes in. The interface methods keep the checkbox state, its
 * On/Off label, the path box and the colours in step. Enabled is true only when the box is checked
 * and the path is neither empty nor the help placeholder. Logging runs as DumpStart, then any
 * number of Dump calls, then DumpStop. They share one BinaryWriter, and while it is null, Dump
 * does nothing.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace velnotec.mimeRia.Sniffer
{
    public class RawData
    {
        private string defaultDir = @"c:\temp";
        private string defaultExt = @"log";
        private string defaultFilter = @"Log files (*.log)|*.log|All files (*.*)|*.*";
        private int defaultFilterIndex = 1;
        /// <summary>
        /// Shown in the path box as a prompt, so Configured treats this exact text like an empty
        /// path.
        /// </summary>
        private string helpFilename = @"Please browse for log file or insert a proper filename here.";
        private Color fgColorHelp = Color.OrangeRed;
        private Color bgColorRW = Color.White;
          

        //==============================================
        // configuration dialog
        //==============================================
        private SaveFileDialog sfd;

        //==============================================
        // GUI elements 
        //==============================================
        private CheckBox cb;
        private TextBox  tb;
        private TextBox  tbStatus;
        private Button   bBrowse;

        //==============================================
        // actual dumping part
        //==============================================
        private BinaryWriter bStream = null;

        //==============================================
        // other
        //==============================================
        private Color bgColor;

        //==============================================
        // accessors
        //==============================================
        public bool Enabled
        {
            get { return Configured && cb.Checked; }
            // Checking is refused while no usable path is set, so the box drops back to unchecked.
            set { cb.Checked = Configured ? value : false; }
        }

        public bool Configured
        {
            get { return (tb.Text != "") && (tb.Text != helpFilename); }
        }

        public string Logfile
        {
            get { return tb.Text; }
            set { tb.Text = value; }
        }

        //==============================================
        // constructor
        //==============================================
        public RawData(string name, Color color, CheckBox cb, TextBox tb, Button b, TextBox tbStatus)
        {
            // initialization
            defaultDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            this.cb = cb;
            this.tb = tb;
            this.bBrowse = b;
            this.tbStatus = tbStatus;
            this.tbStatus.Text = "";
            // Starts with a usable path, for example Desktop\name.log, so logging can be switched
            // on without opening the dialog.
            this.tb.Text = defaultDir + @"\" + name + "." + defaultExt;
            this.bgColor = color;

            sfd = new SaveFileDialog();
            sfd.FileName = name;
            sfd.InitialDirectory = defaultDir;
            sfd.DefaultExt = defaultExt;
            sfd.Filter = defaultFilter;
            sfd.FilterIndex = defaultFilterIndex;
            sfd.RestoreDirectory = true;
        }

 

        //==============================================
        // and all the methods for dumping
        //==============================================
        public void DumpStart()
        {
            if (!Enabled) return;
            // A second start while a file is open is ignored, so the open file is neither reopened
            // nor truncated.
            if (null != bStream) return;

            try
            {
                // FileMode.Create overwrites any existing file at this path. If the open fails,
                // bStream stays null and later Dump calls drop their data without error.
                bStream = new BinaryWriter(File.Open( tb.Text, FileMode.Create));
            }
            catch (Exception e)
            {
                tbStatus.Text = "ERROR: Cannot save the raw data.\r\n" + e.Message;
            }
        }


        public void DumpStop()
        {
            if (null == bStream) return;
            bStream.Flush();
            bStream.Close();
            // Clearing the writer lets a later DumpStart open a new file and makes Dump a no-op
            // until then.
            bStream = null;
        }


        public void Dump(byte[] buffer, int index, int count)
        {
            if (null == bStream) return;

            bStream.Write(buffer, index, count);
            // Flushing after each write puts the bytes in the file at once, without waiting for
            // DumpStop.
            bStream.Flush();
        }        

        //==============================================
        // userinterface part
        //==============================================

        // show the configuration dialog
        public void ShowDialog()
        {
            // Cancelling the dialog switches logging off and keeps the path that was there.
            if (sfd.ShowDialog() == DialogResult.OK)     UpdateGUI(true, true);
            else                                         UpdateGUI(false, false);
        }


        // toggle button has been pressed
        public void ToggleLogging()
        {
            // help me!
            if ( cb.Checked && tb.Text == "" )
            {
                // The placeholder turns Configured false, so Enabled stays false until a real path
                // is entered or browsed.
                tb.Text = helpFilename;
                tb.ForeColor = fgColorHelp;
                bBrowse.Focus();
            }

            // you are done with helping
            if ( ! cb.Checked  &&  tb.Text == helpFilename )
            {
                // Clears the placeholder only when it is still unchanged, so a path the user typed
                // is kept.
                tb.Text = @"";
                tb.ForeColor = Color.Black;
            }

            // update rest of the interface
            UpdateGUI( cb.Checked, false);
        }

        
        // update raw data interface
        public void UpdateGUI(bool isON, bool updatePath)
        {
            this.cb.Text = isON ? "On" : "Off";
            this.cb.Checked = isON;
            this.tb.Enabled = isON;
            // While off, the path box uses the colour given to the constructor, and while on it
            // uses white.
            this.tb.BackColor = isON ? this.bgColorRW : this.bgColor;

            if (updatePath)
            {
                // The path is only copied in after the dialog returns OK, so other callers pass
                // false to keep the current text.
                this.tb.Text = sfd.FileName;
                this.tb.ForeColor = Color.Black;
            }
        }
    }
}
