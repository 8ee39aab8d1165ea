/*
 * Manages the virtual port driver through DriverController, naming it by hardware ID for install
 * and uninstall and by device description for enable, disable and the installed check. Failure
 * codes become exceptions: a reboot request throws mimeRia232DriverRebootException and any other
 * non-success code a mimeRia232DriverException carrying the last Win32 error. The driver version
 * is read from the INF beside the executing assembly through InfFile, with a constant as fallback,
 * and the running state is queried from WMI.
 */
using System;
using System.IO;
using System.Reflection;
using System.Management;
using System.Diagnostics;
using System.Runtime.InteropServices;

using InfWrapper;

namespace velnotec.mimeRia.mimeRia232
{
  // provides basic interface for managing the mimeRia232 virtual driver
  public class mimeRia232DeviceDriver
  {
    private static string infDir =
      Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

    /// <summary>
    /// The INF lives in a Driver subfolder of the assembly's directory; Install hands this path to
    /// DriverController.
    /// </summary>
    private static string InfPath = infDir + "\\Driver\\ipEth232.inf";

    public static string Inf
    {
      get { return InfPath; }
    }

    // driver version (used when reading INF fails)
    private const string DEFAULT_DRIVER_VERSION = "15";

    public static string Name
    {
      get { return DEV_DESC; }
    }

    // driver definitions
    private const string DEV_DESC  = "velnotec mimeRia232 Port Driver";
    /// <summary>
    /// Matched against the Win32_SystemDriver name in IsRunning and used as the ID for install and
    /// uninstall.
    /// </summary>
    private const string HW_ID     = "mimeRia232COM";
    private const string HW_CLASS  = "MULTIPORTSERIAL";

    public static string HardwareID
    {
      get { return HW_ID; }
    }

    public static string HardwareClass
    {
      get { return HW_CLASS; }
    }

    // install the driver
    public static DriverController.ErrCode Install()
    {
      // Returns only NO_ERROR; every other outcome, a required reboot included, arrives as an
      // exception.
      Trace.WriteLine(String.Format(
        "mimeRia232: install {0} to {1} - {2}", HW_ID, HW_CLASS, InfPath));

      DriverController.ErrCode ec =
        DriverController.Install(InfPath, HW_ID);

      // Read straight after the DriverController call, before anything else can replace the
      // thread's last error.
      int win32Error = Marshal.GetLastWin32Error();

      // need a reboot?
      if (ec == DriverController.ErrCode.NEED_REBOOT)
        throw new mimeRia232DriverRebootException(DEV_DESC);

      if (ec != DriverController.ErrCode.NO_ERROR)
        throw new mimeRia232DriverException(DEV_DESC, "Install", win32Error);

      return ec;
    }

    // uninstall the driver
    public static DriverController.ErrCode Uninstall()
    {
      Trace.WriteLine(String.Format(
        "mimeRia232: uninstall {0} from {1} - {2}", HW_ID, HW_CLASS, InfPath));

      DriverController.ErrCode ec =
        DriverController.Uninstall(HW_ID, HW_CLASS);

      int win32Error = Marshal.GetLastWin32Error();

      // need a reboot?
      if (ec == DriverController.ErrCode.NEED_REBOOT)
        throw new mimeRia232DriverRebootException(DEV_DESC);

      if (ec != DriverController.ErrCode.NO_ERROR)
        throw new mimeRia232DriverException(DEV_DESC, "Uninstall", win32Error);

      return ec;
    }

    // disable the driver
    public static void Stop(bool init)
    {
      Trace.WriteLine("mimeRia232: disable driver '" + DEV_DESC + "'");
 
      // Throws before touching port pairs, so with init true the default pair survives a failed
      // disable.
      if (!DriverController.Disable(DEV_DESC))
        throw new mimeRia232DriverException(DEV_DESC, "Disable");

      if (init)
        PortConfig.DeletePortPairDefault();
    }

    // enable the driver
    public static void Start()
    {
      Trace.WriteLine("mimeRia232: enable driver '" + DEV_DESC + "'");

      if (!DriverController.Enable(DEV_DESC))
        throw new mimeRia232DriverException(DEV_DESC, "Enable");
    }

    // get driver version (from INF file)
    public static string GetVersion()
    {
      // Any failure (opening the INF, finding DriverVer in Version, or reading its field 2)
      // returns DEFAULT_DRIVER_VERSION and traces the reason.
      const string INF_SECTION = "Version";
      const string INF_KEY_VERSION = "DriverVer";

      InfLine line = null;

      string szVersion = "";
      string szErr = "";

			// Both start non-zero, so a stage that was never reached counts as failed.
			uint wRes = 1, wErr = 1;

      Trace.WriteLine("mimeRia232: read driver version [" + InfPath + "]");

      InfFile inf = new InfFile(InfPath);

      wRes = inf.Open();

			if (wRes == 0)
			{
        line = inf.FindFirstKey(INF_SECTION, INF_KEY_VERSION);

				if (line != null)
          wErr = line.GetString(2, out szVersion);
      }

      // The first failing stage decides the message: open, then missing line, then field read.
      if (wRes != 0)
        szErr = ErrorInf(inf.LastMessage, inf.LastError);

      else if (line == null)
        szErr = "cannot find 'DriverVer' in section Version";

      else if (wErr != 0)
        szErr = ErrorInf(line.LastMessage, line.LastError);


      if (szErr != "")
      {
        Trace.WriteLine("mimeRia232: DEFAULT_VERSION=" + DEFAULT_DRIVER_VERSION + " - " + szErr);
        return DEFAULT_DRIVER_VERSION;
      }

      return szVersion;
    }

    // returns running state of driver
    public static bool IsRunning(bool throwException)
    {
      // Scans all system drivers and is true only for one whose Name equals HW_ID exactly and
      // whose State is "Running"; a missing property throws inside the loop and is handled like a
      // WMI failure.
      const string WMI_SCOPE = @"root\CIMV2";
      const string WMI_QUERY = "Win32_SystemDriver"; // NT driver service

      try
      {
        ManagementObjectSearcher s =
                 new ManagementObjectSearcher(WMI_SCOPE,
                 "SELECT * FROM " + WMI_QUERY);

        foreach (ManagementObject o in s.Get())
        {
          if (o["Name"].ToString() == HW_ID
            && o["State"].ToString() == "Running"
            )
            return true;
        }
      }
      catch (Exception e)
      {
        Trace.WriteLine("mimeRia232: cannot find 'velnotec mimeRia232 Port Driver' Win32_SystemDriver (root\\CIMV2)");
        Trace.WriteLine(e);

        if (throwException)
          throw new mimeRia232DriverNotFoundException(DEV_DESC);
        else
          return false;
      }

      return false;
    }

    // returns true if driver is installed
    public static bool IsInstalled()
    {
      return DriverController.IsInstalled(DEV_DESC);
    }

    /// <summary>
    /// Example: message "Bad line\r\n" with code 2 gives "Bad line (ErrCode=0x2)".
    /// </summary>
    private static string ErrorInf(string err, uint errcode)
    {
      return err.Replace("\r\n", "")
          + " (ErrCode=" + String.Format("0x{0:X}", errcode) + ")";
    }
  }

  // driver exception class
  public class mimeRia232DriverException : ApplicationException
  {
    /// <summary>
    /// The Win32 code and its formatted text travel as the inner exception, keeping the main
    /// message short.
    /// </summary>
    public mimeRia232DriverException(string name, string func, int errWin32)
    : base(func + " driver '" + name + "' failed.", new Exception("[Win32Err=" + errWin32.ToString() + ": "
      + DriverController.FormatMessage(errWin32) + "]"))
    {}

    public mimeRia232DriverException(string name, string func)
    : base (func + " driver '" + name + "' failed.")
    {}
  }

  // driver exception class
  public class mimeRia232DriverNotFoundException : ApplicationException
  {
    /// <summary>
    /// The controller's ExceptionHandler shows this message with a reinstall hint.
    /// </summary>
    public mimeRia232DriverNotFoundException(string name)
    : base ("The driver '" + name + "' is not properly installed.")
    {}
  }

  // driver exception class
  public class mimeRia232DriverRebootException : ApplicationException
  {
    public mimeRia232DriverRebootException(string name)
    : base ("The driver '" + name + "' needs a reboot.")
    {}
  }
}
