// Stand-in for the Windows service control manager's database (System.ServiceProcess stand-in):
// each service is a folder under the state directory (environment variable
// SERVICEPROCESS_STATE_DIR, default /var/lib/serviceprocess-standin):
//   <dir>/<service>/service   registration written by ServiceInstaller: Name=value lines
//   <dir>/<service>/status    state written by the service manager and the hosting process
//   <dir>/<service>/pid       process started by ServiceController.Start
//   <dir>/<service>/port      loopback TCP port on which ServiceBase.Run takes control commands
//   <dir>/<service>/output.log  standard output and error of the service process
using System;
using System.Collections.Generic;
using System.IO;

[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.ServiceProcess
{
	internal static class ServiceDatabase
	{
		internal const string StartedServiceVariable = "SERVICEPROCESS_SERVICE";

		internal static string Directory
		{
			get
			{
				return Environment.GetEnvironmentVariable("SERVICEPROCESS_STATE_DIR") ?? "/var/lib/serviceprocess-standin";
			}
		}

		internal static string FilePath(string service, string file)
		{
			return Path.Combine(Path.Combine(Directory, service), file);
		}

		internal static string[] Names()
		{
			List<string> names = new List<string>();
			if (IO.Directory.Exists(Directory))
				foreach (string dir in IO.Directory.GetDirectories(Directory))
					if (File.Exists(Path.Combine(dir, "service")))
						names.Add(Path.GetFileName(dir));
			return names.ToArray();
		}

		internal static Dictionary<string, string> Registration(string service)
		{
			string text = Read(service, "service");
			if (text == null)
				throw new InvalidOperationException("Service " + service + " was not found on computer '.'.");
			Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string line in text.Split('\n'))
			{
				int i = line.IndexOf('=');
				if (i > 0)
					values[line.Substring(0, i)] = line.Substring(i + 1);
			}
			return values;
		}

		internal static void Register(string service, Dictionary<string, string> values)
		{
			IO.Directory.CreateDirectory(Path.Combine(Directory, service));
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> v in values)
				lines.Add(v.Key + "=" + v.Value);
			Write(service, "service", string.Join("\n", lines.ToArray()) + "\n");
		}

		internal static void Delete(string service)
		{
			string dir = Path.Combine(Directory, service);
			if (IO.Directory.Exists(dir))
				IO.Directory.Delete(dir, true);
		}

		internal static string Read(string service, string file)
		{
			try
			{
				return File.ReadAllText(FilePath(service, file));
			}
			catch (IOException)
			{
				return null;
			}
		}

		// written whole (temporary file, then renamed) so readers never see half a file
		internal static void Write(string service, string file, string text)
		{
			string path = FilePath(service, file);
			string tmp = path + "." + Diagnostics.Process.GetCurrentProcess().Id + ".tmp";
			File.WriteAllText(tmp, text);
			if (File.Exists(path))
				File.Replace(tmp, path, null);
			else
				File.Move(tmp, path);
		}

		internal static void Remove(string service, string file)
		{
			File.Delete(FilePath(service, file));
		}

		internal static void SetStatus(string service, ServiceControllerStatus status)
		{
			Write(service, "status", status.ToString());
		}

		// the recorded state, Stopped once the service's process has ended
		internal static ServiceControllerStatus Status(string service)
		{
			Registration(service);
			string text = Read(service, "status");
			if (text == null)
				return ServiceControllerStatus.Stopped;
			ServiceControllerStatus status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), text.Trim());
			string pid = Read(service, "pid");
			if (status != ServiceControllerStatus.Stopped && pid != null && !IsAlive(int.Parse(pid)))
				return ServiceControllerStatus.Stopped;
			return status;
		}

		static bool IsAlive(int pid)
		{
			string stat;
			try
			{
				stat = File.ReadAllText("/proc/" + pid + "/stat");
			}
			catch (IOException)
			{
				return false;
			}
			// "pid (name) state ...": an ended process not yet reaped is a zombie (Z)
			string state = stat.Substring(stat.LastIndexOf(')') + 1).Trim();
			return !state.StartsWith("Z") && !state.StartsWith("X");
		}
	}
}
