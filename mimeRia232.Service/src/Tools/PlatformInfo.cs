using System;
using System.Globalization;
using System.Management;
using System.Reflection;

namespace velnotec.Tools
{
	/// <summary>
	/// Provides an assorted bunch of informations about the platform on which
	/// the application is running.
	/// </summary>
	public class PlatformInfo
	{
		/// <summary>
		/// Returns the version of the runtime executing this application.
		/// </summary>
		public static string RunTimeVersion
		{
			get
			{
				// The executing assembly is this tools assembly, so the value reflects the runtime
				// it was built against, not necessarily every loaded assembly.
				Assembly assembly = Assembly.GetExecutingAssembly();
				return assembly.ImageRuntimeVersion;
			}
		}

		public static string OS
		{
			get
			{
				CultureInfo ci = CultureInfo.CurrentCulture;
				return string.Format("{0} ({1})", Environment.OSVersion, ci.TwoLetterISOLanguageName);
			}
		}

		/// <summary>
		/// Returns the bithness type of the running windows.
		/// </summary>
		public static string OSType
		{
			get
			{
				// Pointer size tells the bitness of this process; a 32-bit process on 64-bit
				// Windows also reports "32".
				if (IntPtr.Size == 4)
				{
					return "32";
				}
				else 
				{
					return "64";
				}
			}
		}

		/// <summary>
		/// Retrieves the CPU id with clock.
		/// ManagementObject class MUST be disposed explicitly!
		/// </summary>
		public static string CPUSpeed
		{
			get
			{
				try
				{
					// Only the first processor is queried; failures such as a missing WMI instance
					// fall through to the catch and return a placeholder text instead of throwing.
					using (ManagementObject mo = new ManagementObject("Win32_Processor.DeviceID='CPU0'"))
					{
						uint sp = (uint) mo["CurrentClockSpeed"];
						return string.Format("CPU0: {0} MHz", sp.ToString());
					}
				}
				catch (Exception ex)
				{
					return "CPU0: ??? MHz [" + ex.Message + "]";
				}
			}
		}
	}
}
