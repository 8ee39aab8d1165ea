// Stand-in for the part of the Windows device installer that loads the mimeRia232 kernel driver when the
// device is enabled and unloads it when disabled: starts and stops the virtual COM driver stand-in
// (stubs/VirtualComDriver, copied beside this assembly) for the port pairs PortConfig wrote in the registry.
// Its process id is kept in the driver service's registry key (value VirtualComDriverPid).
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

static class VirtualComDriverProcess
{
	const string KEY_SERVICE = @"SYSTEM\CurrentControlSet\Services\mimeRia232COM";
	const string KEY_SERIALCOMM = @"HARDWARE\DEVICEMAP\SERIALCOMM";
	const string KEY_PAIRS = @"SYSTEM\CurrentControlSet\Enum\Root\MULTIPORTSERIAL";
	const string PID = "VirtualComDriverPid";
	const uint ERROR_PROCESS_ABORTED = 1067, ERROR_SERVICE_REQUEST_TIMEOUT = 1053;

	/// <summary>
	/// (Re)starts the driver and waits until its ports are registered or it ended; false (Win32 error left)
	/// when it could not be started or ended at once. Without port pairs it has nothing to serve: not started.
	/// </summary>
	public static bool Start()
	{
		Stop();
		int count = 0;
		// Mono's registry writes a changed key to its file only later: the pairs go out now for the driver's process
		using (RegistryKey root = Registry.LocalMachine.OpenSubKey(KEY_PAIRS))
			foreach (string node in root == null ? new string[0] : root.GetSubKeyNames())
				using (RegistryKey pairs = root.OpenSubKey(node + @"\Device Parameters"))
					if (pairs != null)
					{
						pairs.Flush();
						count += (int)pairs.GetValue("NumberOfPairs", 0);
					}
		if (count == 0)
			return true;
		string exe = Path.Combine(Path.GetDirectoryName(typeof(VirtualComDriverProcess).Assembly.Location), "VirtualComDriver.exe");
		ProcessStartInfo si = new ProcessStartInfo("mono", "\"" + exe + "\"");
		si.UseShellExecute = false;
		Process p;
		try
		{
			p = Process.Start(si);
		}
		catch (Win32Exception e)
		{
			DriverController.Native.SetLastError((uint)e.NativeErrorCode);
			return false;
		}
		using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KEY_SERVICE))
			key.SetValue(PID, p.Id, RegistryValueKind.DWord);
		for (int i = 0; i < 100 && !p.HasExited && !Registered(); i++)
			Thread.Sleep(100);
		if (!p.HasExited)
			return true;
		DriverController.Native.SetLastError(ERROR_PROCESS_ABORTED);
		return false;
	}

	/// <summary>Ends the driver started last (SIGTERM: it removes its ports) and waits for it; false when it did not end.</summary>
	public static bool Stop()
	{
		using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KEY_SERVICE))
		{
			object pid = key.GetValue(PID);
			key.DeleteValue(PID, false);
			if (pid == null || !Running(pid))
				return true;
			Process.Start("kill", pid.ToString()).WaitForExit();
			for (int i = 0; i < 100 && Running(pid); i++)
				Thread.Sleep(100);
			if (!Running(pid))
				return true;
		}
		DriverController.Native.SetLastError(ERROR_SERVICE_REQUEST_TIMEOUT);
		return false;
	}

	static bool Running(object pid)
	{
		try
		{
			return File.ReadAllText("/proc/" + pid + "/cmdline").Contains("VirtualComDriver.exe");
		}
		catch (IOException)
		{
			return false;
		}
	}

	static bool Registered()
	{
		using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KEY_SERIALCOMM))
			return key != null && Array.Exists(key.GetValueNames(), n => n.StartsWith(@"\Device\mimeRia232COM"));
	}
}
