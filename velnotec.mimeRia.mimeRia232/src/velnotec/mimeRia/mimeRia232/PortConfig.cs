using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Win32;


namespace velnotec.mimeRia.mimeRia232
{
    /// <summary>Konfigurace COM portu v ovladaci *mimeRia232*</summary>
    public class PortConfig
    {
        /// <summary>
        /// Constant used for opening the registry key for various mimeRia installations: "SYSTEM\CurrentControlSet\Enum\Root\".
        /// E.g. in Windows XP the mimeRia param key is in HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\Root\ <br></br>
        /// </summary>
        private const string KEY_ENUM_ROOT = "SYSTEM\\CurrentControlSet\\Enum\\Root\\";
        private const string PORT_NUMBER = "PortNumber";
        private const string PORT_NUMBER_OF_PAIRS = "NumberOfPairs";
        private const string PORT_NAME_DEFAULT = "COM100";
        private const string PORT_SERVICE_PREFIX = "mimeRia";

        /// <summary>
        /// Returns default COM port name used in mimeRia offer
        /// </summary>
        public static string COMPortDefault { get { return PORT_NAME_DEFAULT; } }

        /// <summary>
        /// Returns prefix of the COM port name used in mimeRia offer
        /// </summary>
        public static string COMPortPrefix { get { return PORT_SERVICE_PREFIX; } }

        /// <summary>
        /// Vymaze port PORT_NAME_DEFAULT z konfigurace ovladace. 
        /// </summary>
        public static void DeletePortPairDefault()
        {
            DeletePortPair(PORT_NAME_DEFAULT);
        }

        /// <summary>
        /// Vymaze port "comPort" i "mimeRia"+"comPort" z konfigurace ovladace. 
        /// </summary>
        /// <param name="comPort">COMx, kde x je 1...n</param>
        internal static void DeletePortPair(String comPort)
        {
            // Names not starting with COM (any case) are ignored silently; the later value
            // comparison is case-sensitive.
            if (!comPort.ToUpper().StartsWith("COM")) return;

            RegistryKey[] keys = OpenDeviceParameters("delete port " + comPort + " -> ");
            if (keys == null) return;
            foreach (RegistryKey key in keys)
            {
                if (key != null)
                {
                    String[] names = key.GetValueNames();
                    for (Int32 i = 0; i < names.Length; i++)
                    {
                        // Values are matched by content, so both halves of a pair are removed
                        // whatever PortNumberN index they had; gaps left in the numbering are not
                        // compacted here.
                        String value = key.GetValue(names[i]).ToString();
                        if (value == comPort || value == PORT_SERVICE_PREFIX + comPort)
                        {
                            key.DeleteValue(names[i]);
                        }
                    }
                    // CountPortNumbers counts the remaining PortNumber* values; two per pair gives
                    // the halved count, e.g. 6 values give 3 pairs.
                    key.SetValue(PORT_NUMBER_OF_PAIRS, CountPortNumbers(key) / 2);
                    key.Close();
                }
            }
        }


        /// <summary>
        /// Prida par portu "comPort" a "mimeRia"+"comPort" do konfigurace ovladace. 
        /// </summary>
        /// <param name="comPort">COMx, kde x je 1...n</param>
        internal static void AddPortPair(String comPort)
        {
            if (!comPort.ToUpper().StartsWith("COM")) return;

            RegistryKey[] keys = OpenDeviceParameters("add port " + comPort + " -> ");
            if (keys == null) return;
            foreach (RegistryKey key in keys)
            {
                if (key != null)
                {
                    Int32 num;
                    // Only the plain COM name is checked, so a key already holding the pair is
                    // left unchanged.
                    if (Exists(key, comPort)) { key.Close(); continue; }

                    // New values go after the current count, e.g. 4 existing values give
                    // PortNumber5 = COMx and PortNumber6 = mimeRiaCOMx; gaps left by deletions are
                    // closed first, so the count is the highest index.
                    Enumerate(key);
                    num = CountPortNumbers(key) + 1;
                    key.SetValue(PORT_NUMBER + num, comPort);
                    key.SetValue(PORT_NUMBER + (num + 1), PORT_SERVICE_PREFIX + comPort);

                    // Renumbers the values and recomputes NumberOfPairs after every addition.
                    Enumerate(key);
                    key.Close();
                }
            }
        }

        internal static int AddPortPairList(DeviceListDevice[] list)
        {
            // The whole configuration is cleared first, so the driver ends up holding exactly the
            // pairs in the list.
            DeletePortPairList();
            if (list == null) return 0;

            for (int i = 0; i < list.Length; i++)
            {
                DeviceListDevice item = list[i];
                AddPortPair(item.COMPort);
            }

            return list.Length;
        }

        internal static bool IsRegistered(string comPort)
        {
            return SerialCOMM.IsRegistered(comPort, mimeRia232DeviceDriver.HardwareID.ToUpper());
        }
        internal static String[] ConfigurationCheck(DeviceListDevice[] list)
        {
            List<String> list_err = new List<string>();
            if (list != null)
            {
                // Every matching driver node is searched; a port counts as configured if any node
                // holds it.
                RegistryKey[] keys = OpenDeviceParameters();
                foreach (DeviceListDevice item in list)
                {
                    if (!FindPort(keys, item.COMPort))
                    {
                        list_err.Add(item.COMPort);
                        Trace.WriteLine("mimeRia232: " + item.COMPort + " not found in driver configuration");
                    }
                }
                foreach (RegistryKey key in keys)
                {
                    key.Close();
                }
            }
            return list_err.ToArray();
        }

        internal static RegistryKey[] OpenDeviceParameters()
        {
            return OpenDeviceParameters("");
        }

        private static RegistryKey[] OpenDeviceParameters(String msgPrefix)
        {
            String device_parm_name = "Device Parameters";
            List<RegistryKey> regKeys = new List<RegistryKey>();
            // Opened read-only to list subkeys; only the Device Parameters subkeys are opened
            // writable, and callers own and must close them.
            RegistryKey root = Registry.LocalMachine.OpenSubKey(KEY_ENUM_ROOT + mimeRia232DeviceDriver.HardwareClass, RegistryKeyPermissionCheck.ReadSubTree);
            if (root == null) return regKeys.ToArray(); // no driver node of this class at all
            String[] sub_keys = root.GetSubKeyNames();
            for (int i = 0; i < sub_keys.Length; i++) // find mimeRia232 driver nodes
            {
                RegistryKey sub_key = root.OpenSubKey(sub_keys[i], false);
                if (isMimeRiaDriver(sub_key))
                {
                    Trace.WriteLine(String.Format("mimeRia232: {0}open registry key (WR): {1}\\{2}", msgPrefix, sub_key.Name, device_parm_name));
                    // One writable key per matching driver node; an empty array when no node
                    // matches.
                    regKeys.Add(sub_key.OpenSubKey(device_parm_name, true));
                }
                sub_key.Close();
            }
            root.Close();
            return regKeys.ToArray();
        }

        /// <summary>
        /// Nastavi PORT_NUMBER_OF_PAIRS=0. Smaze vsechny PORTn klice. 
        /// </summary>
        private static void DeletePortPairList()
        {
            RegistryKey[] keys = OpenDeviceParameters("delete port pair list -> ");
            if (keys == null) return;

            foreach (RegistryKey key in keys)
            {
                if (key != null)
                {
                    String[] names = key.GetValueNames();
                    foreach (string name in names)
                    {
                        // NumberOfPairs is kept and reset to 0 below; every other value in the key
                        // is deleted, not only PortNumber ones.
                        if (name != PORT_NUMBER_OF_PAIRS)
                        {
                            key.DeleteValue(name);
                        }
                    }
                    key.SetValue(PORT_NUMBER_OF_PAIRS, 0);
                    key.Close();
                }
            }
        }

        private static Int32 CountPortNumbers(RegistryKey key)
        {
            Int32 count = 0;
            if (key == null) return count;

            foreach (string name in key.GetValueNames())
            {
                // A substring test, so NumberOfPairs is not counted but any other name containing
                // PortNumber is.
                if (name.Contains(PORT_NUMBER))
                {
                    count++;
                }
            }
            return count;
        }


        private static Boolean FindPort(RegistryKey[] keys, String comPort)
        {
            foreach (RegistryKey key in keys)
            {
                if (Exists(key, comPort)) return true;
            }
            return false;
        }

        /// <summary>
        /// Oznami ze potr existuje v konfiguraci ovladace. 
        /// </summary>
        /// <param name="key"></param>
        /// <param name="comPort">COMx, kde x je 1...255</param>
        /// <returns></returns>
        private static Boolean Exists(RegistryKey key, String comPort)
        {
            String[] names = key.GetValueNames();
            foreach (string name in names)
            {
                // Exact, case-sensitive comparison of the stored port name.
                if (name.Contains(PORT_NUMBER) && (String)key.GetValue(name) == comPort)
                {
                    return true;
                }
            }
            return false;
        }

        private static void Enumerate(RegistryKey key)
        {
            if (key != null)
            {
                Int32 index;
                Int32 n = PORT_NUMBER.Length;
                // Only the PortNumber names, sorted by their number (the registry lists values in
                // any order): the i-th of them should be PortNumberi, and a value moved down never
                // lands on a name still to come.
                string[] names = Array.FindAll(key.GetValueNames(), s => s.StartsWith(PORT_NUMBER));
                Array.Sort(names, (a, b) => System.Convert.ToInt16(a.Remove(0, n)).CompareTo(System.Convert.ToInt16(b.Remove(0, n))));
                for (int i = 1; i <= names.Length; i++) // nizsi n, neresit NumberOfPairs
                {
                    // Strips the PortNumber prefix length from the name and parses the rest as the
                    // index, e.g. PortNumber7 gives 7.
                    index = System.Convert.ToInt16(names[i - 1].Remove(0, n));
                    if (index != i)
                    {
                        // Moves an out-of-place value to PortNumberi, closing gaps left by
                        // deletions.
                        key.SetValue(PORT_NUMBER + i.ToString(), key.GetValue(names[i - 1]));
                        key.DeleteValue(names[i - 1]);
                    }
                }


                string[] new_names = key.GetValueNames();
                // All value names are counted here, NumberOfPairs included; with two values per
                // pair plus that one, integer division still gives the pair count, e.g. 7 / 2 = 3.
                key.SetValue(PORT_NUMBER_OF_PAIRS, new_names.Length / 2);
            }
        }

        private static Boolean isMimeRiaDriver(RegistryKey key)
        {
            String[] hwId = (String[])key.GetValue("HardwareID");
            if (hwId == null) return false;
            // Only the first HardwareID entry is compared.
            if (hwId[0] != mimeRia232DeviceDriver.HardwareID) return false;
            Object phantom = key.GetValue("Phantom");
            // Nodes marked Phantom are skipped so values are not written to devices that are not
            // present.
            if (phantom != null) return false; // is phantom 
            String service_name = (String)key.GetValue("Service");
            if (service_name == null) return false;
            // The Service value must equal the hardware ID for the node to be taken as this
            // driver's.
            if (service_name != mimeRia232DeviceDriver.HardwareID) return false;
            return true;
        }
    }
}
