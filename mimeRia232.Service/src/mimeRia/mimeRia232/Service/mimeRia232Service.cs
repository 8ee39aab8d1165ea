/*
 * Provides the program entry point and the Windows service wrapper around mimeRia232Server. Main
 * checks the arguments: any containing "exe" runs the server as a console application until
 * Ctrl+C, otherwise the class is handed to the service control manager. The service callbacks
 * OnStart, OnStop and OnCustomCommand forward to a server created in OnStart. A process-wide
 * handler reports terminating exceptions to trace and console, and to the server's event log in
 * console mode, then exits with -1.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Reflection;


namespace velnotec.mimeRia.mimeRia232.Service
{
	/// <summary>
	/// mimeRia232 server Windows Service
	/// </summary>
	public class mimeRia232Service : System.ServiceProcess.ServiceBase
	{
		/// <summary>
		/// Static so the static exception handler can reach it; it is set only in console mode and
		/// stays null under the service.
		/// </summary>
		private static EventLog myEventLog = null;
		private static log4net.ILog log = log4net.LogManager.GetLogger(
			System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;
		/// <summary>
		/// Created on each service start and cleared on stop.
		/// </summary>
		private mimeRia232Server myServer = null;
		private CtrlCHandler myCtrlCHandler = null;

		public mimeRia232Service()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Prints the command line options and exits.
		/// </summary>
		private static void Usage()
		{
			Assembly assembly = Assembly.GetExecutingAssembly();

			Console.WriteLine("");
			Console.WriteLine(assembly.GetName().Name);
			Console.WriteLine("");
			Console.WriteLine("Options: <none> start as Windows Service");
			Console.WriteLine("         [-exe] start as Console Application");
			Console.WriteLine("");
			Environment.Exit(0);
		}

		public static void Main(string[] args)
		{
			bool StartAsConsole = false;
			for (int i = 0; i < args.Length; i++)
			{
				// Any help argument prints usage and ends the process before startup.
				if (args[i] == "?" || args[i] == "/?" || args[i] == "-?")
				{
					Usage();
				}
				// Matches case-insensitively anywhere in the argument, so "-exe", "/exe" and "EXE"
				// all select console mode.
				if (args[i].ToLower().Contains("exe"))
				{
					StartAsConsole = true;
				}
			}
			AppDomain.CurrentDomain.UnhandledException += new
				UnhandledExceptionEventHandler(myUnhandledExceptionHandler);

			if (StartAsConsole) 
			{
				try
				{
					CtrlCHandler ctrlCHandler = new CtrlCHandler();
					mimeRia232Server aMimeRia232Server =
						new mimeRia232Server(new ServiceBase());
					Console.WriteLine("please press <Ctrl><C> to stop the console application ...");
					aMimeRia232Server.OnStart(args);
					myEventLog = aMimeRia232Server.ServerEventLog;

					// Device setup runs on the server's timer thread while this thread blocks
					// here; OnStop follows once Wait returns.
					ctrlCHandler.Wait();

					aMimeRia232Server.OnStop();

					Console.WriteLine("*** goodbye ***");
				}
				catch(Exception ex)
				{
					Console.WriteLine(ex);
				}
			}
			else 
			{
				ServiceBase[] ServicesToRun;
				ServicesToRun = new ServiceBase[] { new mimeRia232Service() };
				ServiceBase.Run(ServicesToRun);
			}
		}
		private static void myUnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
		{
			// Non-terminating exceptions are left alone.
			if (e.IsTerminating)
			{
				System.Exception ex = (System.Exception)e.ExceptionObject;
				bool hasEventLog    = myEventLog != null;
				Assembly assembly   = Assembly.GetExecutingAssembly();

				Trace.WriteLine(assembly.GetName().Name + ": " + ex.ToString());
				Console.WriteLine(string.Format("*** goodbye {0} ***",  hasEventLog ? 
					"[see also: EventLog]" : 
					"[EventLog is not available, cannot create entry]"));

				if (hasEventLog)
				{
					myEventLog.WriteEntry(ex.ToString(), EventLogEntryType.Error);
				}
				Environment.Exit(-1);
			}
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ServiceName = mimeRia232WindowsService.Name;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		protected override void OnStart(string[] args)
		{
			// A new server per start receives this service, so it runs in service mode under this
			// service's name.
			myServer = new mimeRia232Server(this);
			myServer.OnStart(args);
		}
		protected override void OnStop() 
		{
			try
			{
				if (myServer != null)
				{
					myServer.OnStop();
				}
				myServer = null;
				myCtrlCHandler = null;
			}
			catch (Exception ex)
			{
				EventLog.WriteEntry(ex.ToString(), EventLogEntryType.Error);
			}
		}
		protected override void OnCustomCommand(int command)
		{
			try
			{
				// Commands arriving before OnStart or after OnStop are ignored.
				if (myServer != null)
				{
					myServer.OnCustomCommand(command);
				}
			}
			catch (Exception ex)
			{
				EventLog.WriteEntry(ex.ToString(), EventLogEntryType.Error);
			}
		}
	}
}
