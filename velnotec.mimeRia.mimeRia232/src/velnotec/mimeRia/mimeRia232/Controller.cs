/*
 * Coordinates the virtual serial port driver, its Windows service and the device configuration
 * kept as XML. mimeRia232Controller starts by disabling the driver, loading the configuration,
 * registering its port pairs with PortConfig, and then enabling the driver and starting the
 * service. Stopping goes through StopController, and ExceptionHandler turns its exceptions into
 * dialogs with an optional retry. mimeRia232Config keeps device entries keyed by their macID
 * string. Each changing method re-reads the whole file, edits the Items array in memory and writes
 * it back through Serialize while holding lock(this), and a missing file or directory reads as
 * null instead of failing.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Principal;
using System.Management;
using System.Collections;

namespace velnotec.mimeRia.mimeRia232
{
  // provides common mimeRia232 controller functions
  public class mimeRia232Controller
  {
    public mimeRia232Controller()
    {}

    /// <summary>
    /// Shows one status dialog and returns true only when both driver and service are installed;
    /// whether they are running changes the text but never the result.
    /// </summary>
    public static bool Check()
    {
      bool isDriver = mimeRia232DeviceDriver.IsInstalled();
      bool isService = mimeRia232WindowsService.IsInstalled();

      bool isDriverRun = mimeRia232DeviceDriver.IsRunning(false);
      bool isServiceRun = mimeRia232WindowsService.IsRunning(false);
      string driverVersion = mimeRia232DeviceDriver.GetVersion();

      int items = 0;
      mimeRia232Config cfg = new mimeRia232Config();

      // Read returns null when the file or its directory is missing, so the count stays 0 in that
      // case.
      DeviceList config = cfg.Read();
      if ((config != null) && (config.Items != null))
      {
        items = config.Items.Length;
      }

      string msg =
      @"Installation status:
Windows device driver '{0}' is {1}installed [V{2}].
Windows service '{3}' is {4}installed.

Controller status:
Windows device driver '{5}' is {6}running.
Windows service '{7}' is {8}running.

Port Assignments:
{9} device configurations found.
[{10}]

Current user:
{11} ({12}Administrator)

";

      // The thirteen arguments fill placeholders {0} to {12} in order; "NOT " and "no " are
      // inserted only for negative states, and {10} shows the configuration path.
      MessageBox.Show(
        string.Format(msg
        , mimeRia232DeviceDriver.Name, (isDriver?"":"NOT "), driverVersion
        , mimeRia232WindowsService.Name, (isService?"":"NOT ")

        , mimeRia232DeviceDriver.Name, (isDriverRun?"":"NOT ")
        , mimeRia232WindowsService.Name, (isServiceRun?"":"NOT ")

        , items.ToString(), cfg.FullPath
        , WindowsIdentity.GetCurrent().Name, mimeRiaSecurity.IsAdmin()?"":"no "
        ),
        "MimeRia232 Controller", MessageBoxButtons.OK);

      if (isDriver)
        return isService;

      return false;
    }

    /// <summary>
    /// The service is stopped first; if that fails, the driver is left as it is and false is
    /// returned. The driver is disabled only when WMI reports it running, and Stop(false) keeps the
    /// default port pair; a failed disable throws mimeRia232DriverException to the caller.
    /// </summary>
    public static bool Stop()
    {
      if (!StopController(false))
        return false;

      if (mimeRia232DeviceDriver.IsRunning(false))
        mimeRia232DeviceDriver.Stop(false);

      return true;
    }

    /// <summary>
    /// isAuto true suppresses all dialogs while stopping, so a busy or missing service simply
    /// yields false.
    /// </summary>
    public static bool Restart(bool isAuto)
    {
      if (!StopController(isAuto))
        return false;

      return Start();
    }

    /// <summary>
    /// Exceptions from disabling or enabling the driver or from starting the service are not caught
    /// here and reach the caller.
    /// </summary>
    public static bool Start()
    {
      // stop driver  (false = don't delete default)
      mimeRia232DeviceDriver.Stop(false);

      mimeRia232Config cfg = new mimeRia232Config();
      DeviceList config = cfg.Read();

      // With no configuration file the method still reports success, but the driver stays disabled
      // and the service is not started.
      if (config == null) // we found no configuration anywhere...hm
        return true;

      // Port pairs are registered while the driver is disabled, before it is enabled and the
      // service started.
      PortConfig.AddPortPairList(config.Items);

      // enable driver
      mimeRia232DeviceDriver.Start();

      // start device controller 
      mimeRia232WindowsService.Start();

      return true;
    }

    /// <summary>
    /// Returns the service's stop result. On an exception, automatic mode gives false without a
    /// dialog, while interactive mode hands over to ExceptionHandler with this method as the retry
    /// callback, so each Retry click re-enters here and can raise a new dialog.
    /// </summary>
    private static bool StopController(bool isAuto)
    {
      try
      {
        // stop device controller 
        if (!mimeRia232WindowsService.Stop())
          return false;
        else
          return true;
      }
      catch (Exception ex)
      {
        if (isAuto)
          return false;

        return ExceptionHandler(ex, new RetryFunc(StopController), isAuto);
      }
    }

    // retry callback for the exception handler
    private delegate bool RetryFunc(bool isAuto);

    /// <summary>
    /// Returns false for every exception except a service-in-use dialog answered with Retry, where
    /// func's result is returned instead; any exception type not matched below gets the
    /// administrator hint.
    /// </summary>
    private static bool ExceptionHandler(Exception ex, RetryFunc func, bool isAuto)
    {
      // driver service in use
      if (ex is mimeRia232ServiceInUseException)
      {
        DialogResult dr = DialogResult.OK;
        bool ret;

        do
        {
          ret = false;

          dr = MessageBox.Show(
            ex.Message + "\n\nPlease close all virtual serial ports and retry.",
            "Warning", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);

          // The retried call shows its own box when it fails again, so its result (false after a
          // Cancel there) ends this loop.
          if ((dr == DialogResult.Retry) && (func != null))
            return func(isAuto);

        } while ((dr == DialogResult.Retry) && (!ret));

        return ret;
      }

      // driver service not found: not installed
      string msg = "Please run as Administrator.";

      if ((ex is mimeRia232ServiceNotFoundException)
      || (ex is mimeRia232DriverNotFoundException))
      {
        // Both not-found exceptions replace the administrator hint with their own message plus a
        // reinstall hint.
        msg = ex.Message + "\n\nPlease reinstall.";
      }

      MessageBox.Show(
        msg, "mimeRia232 Controller",
        MessageBoxButtons.OK, MessageBoxIcon.Error);

      return false;
    }
  }

  // mimeRia232 controller configuration
  public class mimeRia232Config : DeviceList
  {
    #region basic properties
    public static string ConfigurationFile
    {
      get { return CONFIG_FILE; }
    }

    /// <summary>
    /// Static counterpart of Directory; both join the common application data folder with the
    /// vendor subdirectory.
    /// </summary>
    public static string ConfigurationDirectory
    {
      get { return configBasePath + CONFIG_SUBDIR; }
    }

    public string Directory
    {
      get { return configBasePath + CONFIG_SUBDIR; }
    }

    public string FullPath
    {
      get
      {
        return myConfPath;
      }
    }
    #endregion

    #region local
    private const string CONFIG_FILE = "DeviceConfig.xml";
    private const string CONFIG_SUBDIR = "\\velnotec GmbH\\mimeRia\\mimeRia232";

    /// <summary>
    /// Only device types named exactly (case-sensitive) in this table are managed; for any other
    /// type, including a null name, Read(mimeRiaDevice) returns null and Update(mimeRiaDevice)
    /// returns false.
    /// </summary>
    private class SupportedDeviceTypes
    {
      private static string[] myDeviceTypes =
      {
        "mimeRia_232",
        "Siemens_Serial_Hub"
      };

      public static bool Contains(string name)
      {
        for (int i = 0; i < myDeviceTypes.Length; i++)
          if (name == myDeviceTypes[i])
            return true;

        return false;
      }
    }

    /// <summary>
    /// The fields are static, so saved values are shared by all mimeRia232Config instances;
    /// AddOrUpdate calls Save and then Restore within one locked block to carry the stored address,
    /// comment and password over to the replacing entry.
    /// </summary>
    private class mimeRia232Identity
    {
      private static string ip = null;
      private static string comment = "";
      private static string pwd = "";

      public static void Restore(ref DeviceListDevice dld)
      {
        // Nothing was saved for this entry, so the new entry keeps its own values.
        if (ip == null)
          return;

        dld.ipAddr = ip;
        dld.Comment = comment;
        dld.Password = pwd;
      }

      public static void Save(DeviceListDevice dld)
      {
        // An entry without an address (a new one) is not saved, and what was saved before is
        // dropped, so Restore leaves the new entry its own values.
        if (dld.ipAddr == null)
        {
          ip = null;
          return;
        }

        ip = dld.ipAddr;
        comment = dld.Comment;
        pwd = dld.Password;
      }

      /// <summary>
      /// Writes the device's address, name and encoded password into dld when any of them differs;
      /// a null dld (device not in the file) returns false and adds nothing. The stored password is
      /// decoded before comparing it with the device's plain one. Example: same address and name,
      /// stored password decoding to "a", device password "b" gives true and the encoded "b" is
      /// stored.
      /// </summary>
      public static bool Update(mimeRiaDevice dev, ref DeviceListDevice dld)
      {
        if (dld == null)
          return false;

        string pwdEnc = mimeRiaPassword.Encode(dev.Password);
        string pwdDec = mimeRiaPassword.Decode(dld.Password);

        bool isChanged = dld.ipAddr != dev.Address.ToString()
                      || dld.Comment != dev.Name
                      || pwdDec != dev.Password;

        if (isChanged)
        {
          // Passwords are written as *** in the trace.
          Trace.WriteLine(
            string.Format("mimeRia232: {0}, {1} Password=<{2}> changed [old: {3}, {4} Password=<{5}>]",
            dev.Address.ToString(), dev.Name, "***",
            dld.ipAddr, dld.Comment, "***"
            ));

          dld.ipAddr = dev.Address.ToString();
          dld.Comment = dev.Name;
          dld.Password = pwdEnc;
        }

        return isChanged;
      }
    }

    /// <summary>
    /// Evaluated once when the type is initialized; every path in this class derives from it.
    /// </summary>
    static string configBasePath =
      Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

    private string myConfPath =
      configBasePath + CONFIG_SUBDIR + "\\" + CONFIG_FILE;
    #endregion

    #region basic methods
    // reads a device assignment from XML file
    public DeviceList Read(string name)
    {
      // A missing file or directory, thrown directly or wrapped as the inner exception
      // (XmlSerializer wraps reader errors in InvalidOperationException), gives null. Other
      // failures rethrow the inner exception when there is one, otherwise the original.
      try
      {
        return Deserialize(name);
      }
      catch (Exception exc)
      {
        Exception ee = exc;

        if (exc.InnerException != null)
          ee = exc.InnerException;

        if ((ee is FileNotFoundException)
        ||  (ee is DirectoryNotFoundException))
          return null;

        throw ee;
      }
    }

    // reads a device assignment from standard XML file
    public DeviceList Read()
    {
      return Read(myConfPath);
    }

    // reads the device config for a specific device
    public DeviceListDevice Read(mimeRiaDevice dev)
    {
      // Returns the entry stored for the device's MAC or, when none exists, a new entry built from
      // the device; that new entry is not written to the file.
      if (!SupportedDeviceTypes.Contains(dev.DeviceTypeName))
        return null;

      lock(this)
      {
        DeviceListDevice di = Search(dev.MAC.ToString());

        if (di == null)
        {
          string pwdEnc = mimeRiaPassword.Encode(dev.Password);

          di = new DeviceListDevice();
          di.ipAddr   = dev.Address.ToString();
          di.Comment  = dev.Name;
          di.Password = pwdEnc;
        }

        return di;
      }
    }
    #endregion

    #region advanced methods
    // finds a device config by its MAC address
    public DeviceListDevice Find(string mac)
    {
      lock(this)
      {
        return Search(mac);
      }
    }

    // add an _unlisted_ device
    public int Add(ref DeviceList dl, DeviceListDevice dld)
    {
      // Appends dld in memory only, without checking for an existing MAC, and returns its index,
      // or -1 for null input. Example: a list of three items grows to four and 3 is returned.
      if ((dl == null) || (dld == null))
        return -1;

      // new index
      if (dl.Items == null)
      {
        DeviceListDevice[] items = { dld };
        dl.Items = items;
        return 0;
      }

      // append
      ArrayList devs = new ArrayList(dl.Items);
      devs.Add(dld);
      dl.Items = (DeviceListDevice[])
        devs.ToArray(typeof(DeviceListDevice));

      // return new index
      return dl.Items.Length - 1;
    }

    // update a device config
    // (either update existing or add new if not listed)
    public bool Update(mimeRiaDevice dev)
    {
      // Only existing entries change: when the file is missing or the MAC is not listed, di stays
      // null, mimeRia232Identity.Update returns false and nothing is written. The file is
      // rewritten only on a change.
      if (!SupportedDeviceTypes.Contains(dev.DeviceTypeName))
        return false;

      lock(this)
      {
        DeviceListDevice di = null;

        // read current device config file
        DeviceList devs = Read();

        // find entry for this device
        Search(devs, dev.MAC.ToString(), out di);

        // update entry
        bool changed = mimeRia232Identity.Update(dev, ref di);

        // persistent?
        if (changed)
          Serialize(devs, myConfPath);

        return changed;
      }
    }

    // update a device entry in the config file
    public bool Update(DeviceListDevice dld)
    {
      return AddOrUpdate(dld);
    }

    // delete an entry from device config
    public bool Delete(string mac)
    {
      // Removes the first entry whose macID matches and saves at once; the loop returns right
      // after that single removal, so index i is still valid in devs. Returns false when the file,
      // its items or the MAC is missing.
      lock(this)
      {
        DeviceList dl = Read();

        if (dl == null)
          return false;
        if (dl.Items == null)
          return false;

        // delete item
        ArrayList devs = new ArrayList(dl.Items);

        for (int i = 0; i < dl.Items.Length; i++)
        {
          if (dl.Items[i].macID == mac)
          {
            devs.RemoveAt(i);
            dl.Items = (DeviceListDevice[])
              devs.ToArray(typeof(DeviceListDevice));

            Serialize(dl, myConfPath);
            return true;
          }
        }

        return false;
      }
    }

    // overload for delete
    public bool Delete(DeviceListDevice dld)
    {
      if (dld == null)
        return false;

      return Delete(dld.macID);
    }

    // delete all invalid entries
    public void Purge()
    {
      // Removes every entry that mimeRia232ConfigCheck rejects and rewrites the file even when
      // nothing was removed; does nothing when there is no file or no items.
      lock(this)
      {
        DeviceList dl = Read();

        if ((dl == null) || (dl.Items == null))
          return;

        ArrayList keep_list = new ArrayList(dl.Items);

        IEnumerator en = dl.Items.GetEnumerator();
        int cnt = 0;

        mimeRia232ConfigCheck chk = new mimeRia232ConfigCheck();

        while (en.MoveNext())
        {
          DeviceListDevice item = (DeviceListDevice) en.Current;

          if (!chk.IsValid(item))
          {
            keep_list.Remove(item);
            cnt++;
          }
        }

        dl.Items = (DeviceListDevice[]) keep_list.ToArray(typeof(DeviceListDevice));
        Serialize(dl, myConfPath);

        Trace.WriteLine("mimeRia232Config: purge removed " + cnt.ToString() + " device(s)");
        Trace.WriteLine("mimeRia232Config: purge finished, see " + myConfPath);
      }
    }

    // import config from xml file
    public bool Import(string name, ref string msg)
    {
      // Each entry of the given file is checked; valid ones are added through ImportItem unless
      // their MAC is already configured, in which case the stored entry is kept unchanged. Every
      // entry, invalid ones included, is recorded in cimp with its status, and msg is set even
      // when the file is missing.
      mimeRia232ConfigCheck check = new mimeRia232ConfigCheck();
      mimeRia232ConfigImport  cimp  = new mimeRia232ConfigImport();

      lock(this)
      {
        DeviceList dl = Read(name);

        if ((dl != null) && (dl.Items != null))
        {
          for (int i = 0; i < dl.Items.Length; i++)
          {
            // check type
            DeviceListDevice di = dl.Items[i];

            if (!check.IsValid(di))
              cimp.State = mimeRia232ConfigImport.Status.Invalid;
            else
            {
              // add device
              bool added = ImportItem(di, ref check);

              // result
              if (added)
                cimp.State = mimeRia232ConfigImport.Status.Added;
              else
                cimp.State = mimeRia232ConfigImport.Status.Unchanged;
            }

            cimp.Add(di);
          }
        }

        msg = cimp.ToString();

        // log details
        Trace.WriteLine(cimp.ToStringDetail());
        Trace.WriteLine("mimeRia232Config: import results:");
        Trace.WriteLine(msg);
        Trace.WriteLine("mimeRia232Config: import finished, see " + name);

        // 'changed' state
        return cimp.HasChanged;
      }
    }

    /// <summary>
    /// Re-reads the current file for each item and writes it after each addition, so later items
    /// see earlier ones. It appends a blank entry, lets the check adjust the imported entry's COM
    /// port and puts that entry in the blank slot. This lock nests inside Import's, which Monitor
    /// allows on the same thread.
    /// </summary>
    private bool ImportItem(DeviceListDevice dld,
      ref mimeRia232ConfigCheck check)
    {
      lock(this)
      {
        DeviceListDevice dldCur; // dummy

        DeviceList dlc = Read();
        int index = Search(dlc, dld.macID, out dldCur);

        // A MAC already present is never overwritten; false makes Import mark the item Unchanged.
        if (index >= 0)
          return false;

        // add new entry
        index = Add(ref dlc);

        // adjust port
        check.AdjustCOMPort(ref dld);

        // overwrite new item
        dlc.Items[index] = dld;

        // save
        Serialize(dlc, myConfPath);

        return true;
      }
    }

    /// <summary>
    /// Reads the whole file on every call.
    /// </summary>
    private DeviceListDevice Search(string mac)
    {
      DeviceList dl = Read();

      DeviceListDevice dld = null;
      Search(dl, mac, out dld);

      return dld;
    }

    /// <summary>
    /// Linear search for the first exact macID match; returns its index and entry, or -1 and null
    /// when the list, its items or the MAC is missing.
    /// </summary>
    private int Search(DeviceList dl, string mac, out DeviceListDevice dld)
    {
      dld = null;

      if (dl == null)
        return -1;
      if (dl.Items == null)
        return -1;

      for (int i = 0; i < dl.Items.Length; i++)
      {
        if (dl.Items[i].macID == mac)
        {
          dld = dl.Items[i];
          return i;
        }
      }

      return -1;
    }

    // add a device entry with default values
    private int Add(ref DeviceList dl)
    {
      // create new device list
      if (dl == null)
        dl = new DeviceList();

      // new index
      if (dl.Items == null)
      {
        // dl was created above when null, so a missing file starts a new list here with one
        // default entry at index 0.
        DeviceListDevice[] items = { new DeviceListDevice() };
        dl.Items = items;
        return 0;
      }

      // append
      ArrayList devs = new ArrayList(dl.Items);
      devs.Add(new DeviceListDevice());
      dl.Items = (DeviceListDevice[])
        devs.ToArray(typeof(DeviceListDevice));

      // return new index
      return dl.Items.Length - 1;
    }

    /// <summary>
    /// Stores dld in the file, appending a blank slot for an unlisted MAC; returns false without
    /// writing when IsEqual finds the stored entry unchanged.
    /// </summary>
    private bool AddOrUpdate(DeviceListDevice dld)
    {
      lock(this)
      {
        // not existing...
        if (dld.macID == "00.00.00.00.00.00")
          return false;

        // current device settings (XML file)
        DeviceListDevice dldCur = null;
        DeviceList dlc = Read();

        // add device configuration
        int i = Search (dlc, dld.macID, out dldCur);
        if (i < 0)
          i = Add (ref dlc);

        // update config

        // same value? return false
        if (dld.IsEqual(dlc.Items[i]))
          return false;

        // save old userdata, restore after update
        mimeRia232Identity.Save(dlc.Items[i]);

        // dld itself goes into the list, so Restore also writes the previously stored address,
        // comment and password into the caller's object; for an entry whose stored address is set,
        // these fields keep their file values and only the other fields of dld take effect.
        dlc.Items[i] = dld;

        mimeRia232Identity.Restore(ref dlc.Items[i]);

        // persistent
        Serialize(dlc, myConfPath);
        return true;
      }
    }
    #endregion

    #region Serialization
    // serializes DeviceList to XML file
    public void Serialize(DeviceList dl, string name)
    {
      // StreamWriter replaces any existing file but does not create a missing directory.
      XmlSerializer ser = new XmlSerializer(typeof(DeviceList));
      TextWriter writer = new StreamWriter(name);

      ser.Serialize(writer, dl);
      writer.Close();
    }

    // reads an object (type: DeviceList) from XML file
    private DeviceList Deserialize(string name)
    {
      XmlSerializer ser = new XmlSerializer(typeof(DeviceList));
      XmlTextReader rdr = new XmlTextReader(name);
      // A null resolver keeps the reader from fetching external DTDs or entities.
      rdr.XmlResolver = null;

      DeviceList dl;
      try
      {
        dl = (DeviceList)ser.Deserialize(rdr);
      }
      finally
      {
        // closed on a malformed file too
        rdr.Close();
      }

      return dl;
    }
    #endregion
  }
}
