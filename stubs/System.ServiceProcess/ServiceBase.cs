// Stand-in for Windows' ServiceBase (System.ServiceProcess stand-in). Run hosts a service started
// by ServiceController.Start: OnStart, then control commands from the loopback TCP port it
// publishes in the ServiceDatabase ("stop", "custom <n>"), until OnStop; the states it passes
// through are written for ServiceController.Status.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace System.ServiceProcess
{
	public class ServiceBase : Component
	{
		string myName = "";
		EventLog myEventLog;

		public string ServiceName
		{
			get { return myName; }
			set { myName = value; }
		}

		// the Application log with the service's name as source, as Windows gives it
		public virtual EventLog EventLog
		{
			get
			{
				if (myEventLog == null)
				{
					myEventLog = new EventLog("Application");
					myEventLog.Source = myName;
				}
				return myEventLog;
			}
		}

		protected virtual void OnStart(string[] args) { }

		protected virtual void OnStop() { }

		protected virtual void OnCustomCommand(int command) { }

		public static void Run(ServiceBase service)
		{
			Run(new ServiceBase[] { service });
		}

		// Hosts the service that the service manager started this process for.
		public static void Run(ServiceBase[] services)
		{
			string name = Environment.GetEnvironmentVariable(ServiceDatabase.StartedServiceVariable);
			ServiceBase service = name == null ? null : Array.Find(services, s => string.Equals(s.ServiceName, name, StringComparison.OrdinalIgnoreCase));
			if (service == null)
			{
				Console.Error.WriteLine("Cannot start service from the command line or a debugger. A Windows Service must first be installed (using installutil.exe) and then started with the ServerExplorer, Windows Services Administrative tool or the NET START command.");
				return;
			}
			service.Host(name);
		}

		void Host(string name)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			ServiceDatabase.Write(name, "port", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
			try
			{
				try
				{
					OnStart(new string[0]);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine(name + ": OnStart failed: " + ex);
					return;
				}
				ServiceDatabase.SetStatus(name, ServiceControllerStatus.Running);

				for (;;)
				{
					string command;
					using (TcpClient client = listener.AcceptTcpClient())
						command = new StreamReader(client.GetStream()).ReadLine() ?? "";

					if (command == "stop")
					{
						ServiceDatabase.SetStatus(name, ServiceControllerStatus.StopPending);
						try
						{
							OnStop();
						}
						catch (Exception ex)
						{
							Console.Error.WriteLine(name + ": OnStop failed: " + ex);
						}
						return;
					}
					if (command.StartsWith("custom "))
					{
						try
						{
							OnCustomCommand(int.Parse(command.Substring(7)));
						}
						catch (Exception ex)
						{
							Console.Error.WriteLine(name + ": OnCustomCommand failed: " + ex);
						}
					}
				}
			}
			finally
			{
				listener.Stop();
				ServiceDatabase.Remove(name, "port");
				ServiceDatabase.SetStatus(name, ServiceControllerStatus.Stopped);
			}
		}
	}
}
