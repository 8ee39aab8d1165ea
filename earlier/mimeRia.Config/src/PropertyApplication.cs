/*
 * Runs a command-line configuration tool and turns each outcome into the process exit code. The
 * "-status"/"-check" and "-restart" switches act on the controller directly; any other first
 * argument is parsed as an IP address and, with an optional password, opens a modal Properties
 * dialog. Only failures return -1; usage and address errors return 0.
 */
using System;
using System.Net;
using System.Windows.Forms;
using velnotec.mimeRia.mimeRia232;

namespace mimeRia
{
    public class PropertyApplication
    {
        [STAThread]
        private static int Main(string[] Args)
        {
            IPAddress address;
            string password = "";

            // The count is checked before any switch, so three arguments show usage even with a
            // switch first.
            if (Args.Length < 1 || Args.Length > 2)
            {
                MessageBox.Show("Usage:\nCONFIG.EXE IPAddress [Password]");
                return 0;
            }

            if (Args[0] == "-status" || Args[0] == "-check")
            {
                if (!mimeRia232Controller.Check())
                {
                    return -1;
                }
                return 0;
            }

            if (Args[0] == "-restart")
            {
                bool restarted = mimeRia232Controller.Restart(false);
                if (restarted)
                {
                    // For example, "-restart" becomes "Restart", giving "Controller successfully
                    // Restarted."
                    MessageBox.Show("Controller successfully " + GetCommand(Args[0].Replace("-", "")) + "ed.", "MimeRia232 Controller");
                }
                if (!restarted)
                {
                    return -1;
                }
                return 0;
            }

            try
            {
                address = IPAddress.Parse(Args[0]);
            }
            catch (Exception)
            {
                MessageBox.Show(string.Format("IPAddres {0} invalid format", Args[0]));
                return 0;
            }

            if (Args.Length > 1)
            {
                password = Args[1];
            }

            try
            {
                // ShowDialog blocks until the dialog closes; errors from building or showing it
                // return -1.
                new Properties(address, password).ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return -1;
            }
            return 0;
        }

        private static string GetCommand(string cmd)
        {
            // Strings of zero or one characters come back unchanged, so "x" stays lowercase.
            if (cmd.Length > 1)
            {
                return cmd.Substring(0, 1).ToUpper() + cmd.Substring(1);
            }
            return cmd;
        }

        public PropertyApplication()
        {
        }
    }
}
