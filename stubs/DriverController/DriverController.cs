// Stand-in for the Windows device installer that the controller calls as DriverController
// (SetupDi/newdev on Windows). Like Windows it keeps the device in the registry:
//   HKLM\SYSTEM\CurrentControlSet\Enum\Root\<CLASS>\<nnnn>   the device node (HardwareID, Service,
//       DeviceDesc, Class, ConfigFlags; Device Parameters from the INF's HW AddReg lines)
//   HKLM\SYSTEM\CurrentControlSet\Services\<driver>          the driver service (Type, Start, ...,
//       and Name: the key's name with its case, which Mono's registry does not keep)
//   HKLM\SYSTEM\CurrentControlSet\Services\<driver>\Enum     the device nodes the running driver
//       serves (Count, 0): Count > 0 is the driver's running state that WMI's Win32_SystemDriver
//       reports
// Install reads the INF through the setupapi stand-in. Errors are Win32 codes left for
// Marshal.GetLastWin32Error, as on Windows.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

public static class DriverController
{
	public enum ErrCode
	{
		NO_ERROR = 0,
		NEED_REBOOT,
		ERROR
	}

	const string KEY_ENUM_ROOT = @"SYSTEM\CurrentControlSet\Enum\Root";
	const string KEY_SERVICES = @"SYSTEM\CurrentControlSet\Services";
	const int CONFIGFLAG_DISABLED = 1;
	const uint ERROR_NO_SUCH_DEVINST = 0xE000020B;
	const uint ERROR_NO_COMPAT_DRIVERS = 0xE0000228;

	// Installs the driver from the INF for the device with hardware ID hwId: creates a root device
	// node and the driver service, then starts the driver like Windows does after an install.
	public static ErrCode Install(string inf, string hwId)
	{
		IntPtr h = Native.SetupOpenInfFileW(inf, null, Native.INF_STYLE_WIN4, out uint errorLine);
		if (h == Native.INVALID_HANDLE)
			return ErrCode.ERROR; // last error set by the INF reader

		uint error = 0;
		string desc = null, install = null;
		try
		{
			string cls = Value(h, "Version", "Class", 1);
			// [Manufacturer] names the models section; its lines are "desc = install section, hwId"
			foreach (string[] model in Lines(h, Value(h, "Manufacturer", null, 1)))
			{
				if (model.Length > 2 && string.Equals(model[2], hwId, StringComparison.OrdinalIgnoreCase))
				{
					desc = model[0];
					install = model[1];
					break;
				}
			}
			string service = install == null ? null : Value(h, install + ".NT.Services", "AddService", 1);
			if (cls == null || service == null)
			{
				error = ERROR_NO_COMPAT_DRIVERS;
				return ErrCode.ERROR;
			}

			using (RegistryKey root = Registry.LocalMachine.CreateSubKey(KEY_ENUM_ROOT + "\\" + cls.ToUpperInvariant()))
			{
				string instance = NextInstance(root);
				using (RegistryKey node = root.CreateSubKey(instance))
				{
					node.SetValue("HardwareID", new string[] { hwId }, RegistryValueKind.MultiString);
					node.SetValue("Service", service);
					node.SetValue("DeviceDesc", desc);
					node.SetValue("Class", cls);
					node.SetValue("ClassGUID", Value(h, "Version", "ClassGuid", 1) ?? "");
					node.SetValue("ConfigFlags", 0, RegistryValueKind.DWord);
					using (RegistryKey parameters = node.CreateSubKey("Device Parameters"))
						AddReg(h, install + ".NT.HW", parameters);
				}
			}

			using (RegistryKey svc = Registry.LocalMachine.CreateSubKey(KEY_SERVICES + "\\" + service))
			{
				string section = Value(h, install + ".NT.Services", "AddService", 3);
				svc.SetValue("Type", Int(Value(h, section, "ServiceType", 1), 1), RegistryValueKind.DWord);
				svc.SetValue("Start", Int(Value(h, section, "StartType", 1), 3), RegistryValueKind.DWord);
				svc.SetValue("ErrorControl", Int(Value(h, section, "ErrorControl", 1), 1), RegistryValueKind.DWord);
				svc.SetValue("DisplayName", Value(h, section, "DisplayName", 1) ?? desc);
				// Mono's registry gives key names in lower case: the name is kept with its case here
				svc.SetValue("Name", service);
			}
		}
		finally
		{
			Native.SetupCloseInfFile(h);
			if (error != 0)
				Native.SetLastError(error);
		}

		return Enable(desc) ? ErrCode.NO_ERROR : ErrCode.ERROR;
	}

	// Removes every device node of hwId in class hwClass and its driver service.
	public static ErrCode Uninstall(string hwId, string hwClass)
	{
		VirtualComDriverProcess.Stop();
		bool found = false;
		using (RegistryKey root = Registry.LocalMachine.OpenSubKey(KEY_ENUM_ROOT + "\\" + hwClass.ToUpperInvariant(), true))
		{
			foreach (string name in root == null ? new string[0] : root.GetSubKeyNames())
			{
				string service;
				using (RegistryKey node = root.OpenSubKey(name))
				{
					string[] ids = node.GetValue("HardwareID") as string[];
					if (ids == null || ids.Length == 0 || ids[0] != hwId)
						continue;
					service = node.GetValue("Service") as string;
				}
				root.DeleteSubKeyTree(name);
				if (service != null)
					Registry.LocalMachine.DeleteSubKeyTree(KEY_SERVICES + "\\" + service, false);
				found = true;
			}
		}
		if (!found)
		{
			Native.SetLastError(ERROR_NO_SUCH_DEVINST);
			return ErrCode.ERROR;
		}
		return ErrCode.NO_ERROR;
	}

	// Enables the devices with this description and starts their driver: the virtual COM driver
	// for the port pairs in the registry.
	public static bool Enable(string desc)
	{
		return SetEnabled(desc, true) && VirtualComDriverProcess.Start();
	}

	// Disables the devices with this description; the driver stops when it serves no device.
	public static bool Disable(string desc)
	{
		return SetEnabled(desc, false) && VirtualComDriverProcess.Stop();
	}

	public static bool IsInstalled(string desc)
	{
		return Devices(desc).Count > 0;
	}

	public static string FormatMessage(int error)
	{
		return new Win32Exception(error).Message;
	}

	static bool SetEnabled(string desc, bool enable)
	{
		List<string> devices = Devices(desc);
		if (devices.Count == 0)
		{
			Native.SetLastError(ERROR_NO_SUCH_DEVINST);
			return false;
		}
		foreach (string path in devices)
		{
			string service;
			using (RegistryKey node = Registry.LocalMachine.OpenSubKey(KEY_ENUM_ROOT + "\\" + path, true))
			{
				int flags = (int)node.GetValue("ConfigFlags", 0);
				node.SetValue("ConfigFlags", enable ? flags & ~CONFIGFLAG_DISABLED : flags | CONFIGFLAG_DISABLED, RegistryValueKind.DWord);
				service = (string)node.GetValue("Service");
			}
			using (RegistryKey served = Registry.LocalMachine.CreateSubKey(KEY_SERVICES + "\\" + service + "\\Enum"))
			{
				List<string> list = new List<string>();
				for (int i = 0; i < (int)served.GetValue("Count", 0); i++)
				{
					string p = (string)served.GetValue(i.ToString());
					if (p != null && p != "Root\\" + path)
						list.Add(p);
					served.DeleteValue(i.ToString(), false);
				}
				if (enable)
					list.Add("Root\\" + path);
				for (int i = 0; i < list.Count; i++)
					served.SetValue(i.ToString(), list[i]);
				served.SetValue("Count", list.Count, RegistryValueKind.DWord);
			}
		}
		return true;
	}

	// device nodes (CLASS\nnnn under Enum\Root) with this description
	static List<string> Devices(string desc)
	{
		List<string> result = new List<string>();
		using (RegistryKey root = Registry.LocalMachine.OpenSubKey(KEY_ENUM_ROOT))
		{
			foreach (string cls in root == null ? new string[0] : root.GetSubKeyNames())
				using (RegistryKey c = root.OpenSubKey(cls))
					foreach (string name in c.GetSubKeyNames())
						using (RegistryKey node = c.OpenSubKey(name))
							if ((node.GetValue("DeviceDesc") as string) == desc && node.GetValue("Phantom") == null)
								result.Add(cls + "\\" + name);
		}
		return result;
	}

	static string NextInstance(RegistryKey root)
	{
		for (int i = 0; ; i++)
		{
			string name = i.ToString("D4");
			if (Array.IndexOf(root.GetSubKeyNames(), name) < 0)
				return name;
		}
	}

	// "HKR,subkey,name,flags,value" lines of the AddReg sections that the section names
	static void AddReg(IntPtr h, string section, RegistryKey hkr)
	{
		foreach (string[] addReg in Lines(h, section))
		{
			if (!string.Equals(addReg[0], "AddReg", StringComparison.OrdinalIgnoreCase))
				continue;
			for (int i = 1; i < addReg.Length; i++)
				foreach (string[] f in Lines(h, addReg[i]))
				{
					if (f.Length < 4 || !string.Equals(f[1], "HKR", StringComparison.OrdinalIgnoreCase))
						continue;
					RegistryKey key = f[2] == "" ? hkr : hkr.CreateSubKey(f[2]);
					int flags = Int(f.Length > 4 ? f[4] : "", 0);
					string value = f.Length > 5 ? f[5] : "";
					if ((flags & 0x00010001) == 0x00010001)
						key.SetValue(f[3], Int(value, 0), RegistryValueKind.DWord);
					else if ((flags & 0x00010000) != 0)
						key.SetValue(f[3], f.Length > 5 ? new List<string>(f).GetRange(5, f.Length - 5).ToArray() : new string[0], RegistryValueKind.MultiString);
					else
						key.SetValue(f[3], value);
					if (key != hkr)
						key.Close();
				}
		}
	}

	static int Int(string s, int otherwise)
	{
		if (string.IsNullOrEmpty(s))
			return otherwise;
		return s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? System.Convert.ToInt32(s.Substring(2), 16) : int.Parse(s);
	}

	// field of the first line with this key (or the first line) in a section, null if none
	static string Value(IntPtr h, string section, string key, int field)
	{
		Native.INFCONTEXT c = new Native.INFCONTEXT();
		if (section == null || Native.SetupFindFirstLine(h, section, key, ref c) == 0)
			return null;
		return Field(ref c, field);
	}

	// every line of a section as its fields (key first)
	static List<string[]> Lines(IntPtr h, string section)
	{
		List<string[]> lines = new List<string[]>();
		Native.INFCONTEXT c = new Native.INFCONTEXT();
		if (section == null || Native.SetupFindFirstLine(h, section, null, ref c) == 0)
			return lines;
		do
		{
			List<string> fields = new List<string>();
			for (string f; (f = Field(ref c, fields.Count)) != null; )
				fields.Add(f);
			lines.Add(fields.ToArray());
		} while (Native.SetupFindNextLine(ref c, ref c) != 0);
		return lines;
	}

	static string Field(ref Native.INFCONTEXT c, int index)
	{
		if (Native.SetupGetStringField(ref c, index, null, 0, out uint size) == 0)
			return null;
		StringBuilder sb = new StringBuilder((int)size);
		return Native.SetupGetStringField(ref c, index, sb, sb.Capacity, out size) == 0 ? null : sb.ToString();
	}

	internal static class Native
	{
		public const int INF_STYLE_WIN4 = 2;
		public static readonly IntPtr INVALID_HANDLE = new IntPtr(-1);

		[StructLayout(LayoutKind.Sequential)]
		public struct INFCONTEXT
		{
			IntPtr Inf;
			IntPtr CurrentInf;
			uint Section;
			uint Line;
		}

		[DllImport("setupapi.dll", SetLastError = true)]
		public static extern IntPtr SetupOpenInfFileW(string fileName, string infClass, int infStyle, out uint errorLine);

		[DllImport("setupapi.dll", SetLastError = true)]
		public static extern void SetupCloseInfFile(IntPtr inf);

		[DllImport("setupapi.dll", SetLastError = true)]
		public static extern int SetupFindFirstLine(IntPtr inf, string section, string key, ref INFCONTEXT context);

		[DllImport("setupapi.dll", SetLastError = true)]
		public static extern int SetupFindNextLine(ref INFCONTEXT contextIn, ref INFCONTEXT contextOut);

		[DllImport("setupapi.dll", SetLastError = true)]
		public static extern int SetupGetStringField(ref INFCONTEXT context, int fieldIndex, StringBuilder buffer, int size, out uint required);

		// kernel32's, provided by the setupapi stand-in
		[DllImport("setupapi.dll", SetLastError = true)]
		public static extern void SetLastError(uint code);
	}
}
