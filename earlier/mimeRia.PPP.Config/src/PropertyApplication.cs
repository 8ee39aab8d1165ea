/*
 * Reads an IP address and an optional password from the command line and opens a Properties form
 * built from them as a modal dialog. Any argument or startup error is shown in a message box and
 * ends the program.
 */
using System;
using System.Windows.Forms;
using System.Net;
using mimeRia;

namespace mimeRia
{
    public class PropertyApplication
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main(string[] Args)
        {
            IPAddress addr;
            string password = "";

            // Any argument count other than one or two shows the usage text and exits.
            if (Args.Length < 1 || Args.Length > 2)
            {
                MessageBox.Show("Usage:\nCONFIG.EXE IPAddress [Password]");
                return;
            }

            try
            {
                // Parse throws on text that is not an IP address, and the catch reports it.
                addr = IPAddress.Parse(Args[0]);
            }
            catch (Exception)
            {
                MessageBox.Show(String.Format("IPAddres {0} invalid format", Args[0]));
                return;
            }
            if (Args.Length > 1)
                password = Args[1];
            else
                password = "";
            try
            {
                Form Props = new Properties(addr, password);
                // ShowDialog blocks until the form closes, and then Main returns.
                Props.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return;
            }
        }
    }
}
