/*
 * Checks one device configuration at a time and hands out free COM port names during an import.
 * The constructor reads the known serial ports once through SerialCOMM.Read. AdjustCOMPort checks
 * against that table and adds to it, so the order in which devices are adjusted decides which
 * device keeps a contested port. IsValid and AdjustCOMPort each rebuild the log prefix from the
 * device's port before Error or Warning writes a Trace line.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Net;

namespace velnotec.mimeRia.mimeRia232
{
    internal class mimeRia232ConfigCheck
    {
        /// <summary>
        /// Port names taken so far, keyed by name; it grows by one entry per adjusted device and is
        /// never cleared while the instance lives.
        /// </summary>
        private Hashtable myCOMList;
        private String myPref = "";

        public mimeRia232ConfigCheck()
        {
            myCOMList = SerialCOMM.Read();
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure, so at most one error is traced
        /// per device; a port that PortConfig.IsRegistered reports is rejected even when every
        /// format check passes.
        /// </summary>
        public bool IsValid(DeviceListDevice dld)
        {
            myPref = String.Format("mimeRia232: config check - {0,-6} ERROR: ", dld.COMPort);
            if (!IsValidComPort(dld.COMPort))
            {
                return Error("wrong format [COM1 ... COM255]");
            }

            if (!IsValidIP(dld.ipAddr))
            {
                return Error("wrong format in IP=" + dld.ipAddr);
            }

            if (!IsValidMac(dld.macID))
            {
                return Error("wrong format in MAC=" + dld.macID);
            }

            if (PortConfig.IsRegistered(dld.COMPort))
            {
                return Error("device is already registered");
            }

            return true;
        }

        public void AdjustCOMPort(ref DeviceListDevice dld)
        {
            if (dld == null)
            {
                return;
            }

            myPref = String.Format("mimeRia232: config check - {0,-6} ", dld.COMPort);
            // Example: with COM3 already in the table, a device asking for COM3 is moved to
            // whatever SerialCOMM.Next returns, and a warning names the new port.
            if (myCOMList.Contains(dld.COMPort))
            {
                dld.COMPort = SerialCOMM.Next(myCOMList);
                Warning("is already in use, try " + dld.COMPort);
            }

            // Records the final port so that a later device in the same run asking for it is moved
            // as well.
            myCOMList.Add(dld.COMPort, 1);
        }

        #region private
        private bool Error(String msg)
        {
            Trace.WriteLine(myPref + msg);
            return false;
        }

        private bool Warning(String msg)
        {
            Trace.WriteLine(myPref + msg);
            return false; 
        }

        private bool IsValidComPort(String com)
        {
            try
            {
                if (String.IsNullOrEmpty(com))
                {
                    return false;
                }

                if (com.Length < 4)
                {
                    return false;
                }

                if (! com.Substring(0, 3).ToUpper().Equals("COM"))
                {
                    return false;
                }

                // Parses everything after the prefix: COM7 gives 7 and passes, COM0 and COM256
                // fail the range, and a non-numeric tail such as COMx throws and ends as false;
                // the prefix test ignores case, so com7 passes too.
                int i = System.Convert.ToInt32(com.Substring(3, com.Length - 3));
                if (i < 1 || i > 255)
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool IsValidIP(String ip)
        {
            try
            {
                IPAddress.Parse(ip);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        private bool IsValidMac(String mac)
        {
            // Expects six two-digit hex groups separated by dots, e.g. "00.1A.2B.3C.4D.5E"; no MAC
            // (null) is not valid.
            bool formatOk = 
                mac != null &&
                mac.Trim().Length == 17 &&
                mac.Substring(2, 1).Equals(".") &&
                mac.Substring(5, 1).Equals(".") &&
                mac.Substring(8, 1).Equals(".") &&
                mac.Substring(11,1).Equals(".") &&
                mac.Substring(14,1).Equals(".");

            try
            {
                // Each pair must parse as base 16, so 00.1A.2B.3C.4D.5E passes and a G in any pair
                // throws; a null or too-short value also throws here and ends as false.
                System.Convert.ToUInt16(mac.Substring( 0, 2), 16);
                System.Convert.ToUInt16(mac.Substring(3,2),16);
                System.Convert.ToUInt16(mac.Substring(6,2),16);
                System.Convert.ToUInt16(mac.Substring(9,2),16);
                System.Convert.ToUInt16(mac.Substring(12,2),16);
                System.Convert.ToUInt16(mac.Substring(15,2),16);
                return formatOk;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
