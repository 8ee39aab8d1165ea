using Microsoft.Win32;
using System;
using System.Collections;

namespace velnotec.mimeRia.mimeRia232
{
    /// <summary>
    /// Obsah klice "HARDWARE\\DEVICEMAP\\SERIALCOMM"
    /// </summary>
    public class SerialCOMM
    {
        private const string KEY_SERIAL_COMM = "HARDWARE\\DEVICEMAP\\SERIALCOMM";

        internal static string Next(Hashtable ht)
        {
            String s;
            // Searches COM1 to COM255 in order; returns "" when all are taken or the table is
            // null.
            for (int i = 1; i <= 255; i++)
            {
                s = String.Format("COM{0}", i);
                // The table must be keyed by port name, as Read builds it.
                if (ht != null && !ht.Contains(s))
                {
                    return s;
                }
            }
            return "";
        }

        /// <summary>
        /// Nacita obsah HKEY_LOCAL_MACHINE\HARDWARE\DEVICEMAP\SERIALCOMM
        /// </summary>
        /// <returns>
        /// Hashtable, kde klicem je COMxx, COMyy atd.
        /// </returns>
        public static Hashtable Read()
        {
            // Port names are compared in any case, as Windows does: "com5" is in use when COM5 is.
            Hashtable htable = new Hashtable(StringComparer.OrdinalIgnoreCase);
            RegistryKey key = Registry.LocalMachine.OpenSubKey(
                KEY_SERIAL_COMM, RegistryKeyPermissionCheck.ReadSubTree);
            if (key != null)
            {
                String key_val;
                string[] names = key.GetValueNames();
                for (int i = 0; i < names.Length; i++)
                {
                    key_val = (string)key.GetValue(names[i]);
                    // Several devices can map to the same port name; duplicates are kept once, and
                    // the stored 1 is only a placeholder.
                    if (!htable.Contains(key_val))
                    {
                        htable.Add(key_val, 1);
                    }
                }
                key.Close();
            }
            return htable;
        }

        internal static Boolean IsRegistered(String comPort, String match)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(
                KEY_SERIAL_COMM, RegistryKeyPermissionCheck.ReadSubTree);
            if (key != null)
            {
                string[] names = key.GetValueNames();
                for (int i = 0; i < names.Length; i++)
                {
                    String value = (string)key.GetValue(names[i]);
                    // Value names containing the match text are skipped, so a port counts as
                    // registered only when some other device holds it; the match text is
                    // upper-case because names are upper-cased before comparing. Port names
                    // match in any case.
                    if (String.Equals(comPort, value, StringComparison.OrdinalIgnoreCase) && !names[i].ToUpper().Contains(match))
                    {
                        key.Close();
                        return true;
                    }
                }
                key.Close();
            }
            return false;
        }
    }
} 
