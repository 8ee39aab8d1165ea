// Stand-in for Windows' ServiceController (System.ServiceProcess stand-in): Mono's throws
// NotImplementedException on Linux. Services are those registered in the ServiceDatabase; Start
// runs the registered program (with mono for .exe files), Stop and ExecuteCommand send control
// commands to the hosting ServiceBase.Run over loopback TCP, Status follows the real process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace System.ServiceProcess
{
	public enum ServiceControllerStatus
	{
		Stopped = 1,
		StartPending = 2,
		StopPending = 3,
		Running = 4,
		ContinuePending = 5,
		PausePending = 6,
		Paused = 7
	}

	public class TimeoutException : SystemException
	{
		public TimeoutException(string message) : base(message) { }
	}

	public class ServiceController : IDisposable
	{
		readonly string myName;

		public ServiceController(string name)
		{
			myName = name;
		}

		public static ServiceController[] GetServices()
		{
			List<ServiceController> list = new List<ServiceController>();
			foreach (string name in ServiceDatabase.Names())
				list.Add(new ServiceController(name));
			return list.ToArray();
		}

		public string ServiceName
		{
			get { return myName; }
		}

		public string DisplayName
		{
			get
			{
				string name;
				return ServiceDatabase.Registration(myName).TryGetValue("DisplayName", out name) && name != "" ? name : myName;
			}
		}

		public ServiceControllerStatus Status
		{
			get { return ServiceDatabase.Status(myName); }
		}

		public void Start()
		{
			Dictionary<string, string> service = ServiceDatabase.Registration(myName);
			if (Status != ServiceControllerStatus.Stopped)
				throw new InvalidOperationException("Cannot start service " + myName + " on computer '.'.",
					new ComponentModel.Win32Exception(1056, "An instance of the service is already running."));

			// ImagePath: "program" arguments
			string image = service["ImagePath"].Trim(), args = "";
			if (image.StartsWith("\""))
			{
				int end = image.IndexOf('"', 1);
				args = image.Substring(end + 1).Trim();
				image = image.Substring(1, end - 1);
			}

			ServiceDatabase.Remove(myName, "pid");
			ServiceDatabase.Remove(myName, "port");
			ServiceDatabase.SetStatus(myName, ServiceControllerStatus.StartPending);

			// a service has no console: the shell sends its output to the log and then becomes it
			ProcessStartInfo psi = new ProcessStartInfo("/bin/sh");
			psi.Arguments = "-c 'exec \"$@\" </dev/null >>\"$0\" 2>&1' " + Quote(ServiceDatabase.FilePath(myName, "output.log"))
				+ (image.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? " mono " : " ") + Quote(image) + " " + args;
			psi.UseShellExecute = false;
			psi.WorkingDirectory = Path.GetDirectoryName(image);
			psi.EnvironmentVariables[ServiceDatabase.StartedServiceVariable] = myName;
			using (Process p = Process.Start(psi))
				ServiceDatabase.Write(myName, "pid", p.Id.ToString());
		}

		public void Stop()
		{
			if (Status == ServiceControllerStatus.Stopped)
				throw new InvalidOperationException("Cannot stop " + myName + " service on computer '.'.",
					new ComponentModel.Win32Exception(1062, "The service has not been started."));
			Send("stop");
		}

		public void ExecuteCommand(int command)
		{
			if (Status != ServiceControllerStatus.Running)
				throw new InvalidOperationException("Cannot control " + myName + " service on computer '.'.",
					new ComponentModel.Win32Exception(1062, "The service has not been started."));
			Send("custom " + command);
		}

		public void WaitForStatus(ServiceControllerStatus desiredStatus)
		{
			WaitForStatus(desiredStatus, TimeSpan.MaxValue);
		}

		public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
		{
			DateTime start = DateTime.UtcNow;
			while (Status != desiredStatus)
			{
				if (timeout != TimeSpan.MaxValue && DateTime.UtcNow - start > timeout)
					throw new TimeoutException("Time out has expired and the operation has not been completed.");
				Thread.Sleep(250);
			}
		}

		public void Close() { }

		public void Dispose()
		{
			Close();
		}

		// the command is queued with the hosting process, which handles one at a time; no answer
		// is awaited, as Windows returns once the command is delivered
		void Send(string command)
		{
			string port = ServiceDatabase.Read(myName, "port");
			if (port == null)
				throw new InvalidOperationException("Cannot control " + myName + " service on computer '.'.",
					new ComponentModel.Win32Exception(1061, "The service cannot accept control messages at this time."));
			using (TcpClient client = new TcpClient())
			{
				client.Connect(IPAddress.Loopback, int.Parse(port));
				byte[] line = Encoding.UTF8.GetBytes(command + "\n");
				client.GetStream().Write(line, 0, line.Length);
			}
		}

		static string Quote(string s)
		{
			return "'" + s.Replace("'", "'\\''") + "'";
		}
	}
}
