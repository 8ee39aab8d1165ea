/*
 * Command-line entry point for the configuration tool. The -status/-check and -restart switches go
 * through mimeRia232Controller, with success mapped to exit code 0 and failure to -1. Any other
 * first argument is parsed as an IP address, and the Properties dialog is shown modally with an
 * optional password. A wrong argument count shows the usage text and returns 0, while a bad
 * address or an exception from the dialog returns -1.
 */
using System;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using velnotec.mimeRia.mimeRia232;

namespace mimeRia
{
    /// <summary>
    /// PropertyApplication has a main entry point
    /// </summary>
    public class PropertyApplication
    {

        // main routine is the main program entry point
        [STAThread]
        private static int Main(string[] Args)
        {
            string Usage = "Usage:\nCONFIG.EXE IPAddress [Password]";

            if (Args.Length < 1 || Args.Length > 2)
            {
                MessageBox.Show(Usage);
                return 0;
            }

            if (Args[0] == "-status" || Args[0] == "-check")
            {
                if (!mimeRia232Controller.Check())
                    return -1;
                return 0;
            }

            if (Args[0] == "-restart")
            {
                bool bResult = mimeRia232Controller.Restart(false);

                // For -restart, GetCommand receives "restart" and returns "Restart", so the
                // message reads "Controller successfully Restarted.".
                if (bResult) MessageBox.Show("Controller successfully " + GetCommand(Args[0].Replace("-", "")) + "ed.", "MimeRia232 Controller");

                if (bResult)
                    return 0;
                return -1;
            }

            IPAddress IP;
            try
            {
                IP = IPAddress.Parse(Args[0]);
            }
            catch (Exception)
            {
                MessageBox.Show(string.Format("IPAddress {0} invalid format", Args[0]));
                return -1;
            }
            // The password stays empty when only the address is given.
            string sPW = "";
            if (Args.Length > 1)
                sPW = Args[1];
            try
            {
                // new up a Form (window) and have it run.
                new Properties(IP, sPW).ShowDialog();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
                return -1;
            }
            return 0;
        }

        private static string GetCommand(string cmd)
        {
            // Only the first letter is upper-cased; strings of length zero or one are returned
            // unchanged.
            if (cmd.Length > 1)
                return cmd.Substring(0, 1).ToUpper() + cmd.Substring(1);
            return cmd;
        }
    }
}
