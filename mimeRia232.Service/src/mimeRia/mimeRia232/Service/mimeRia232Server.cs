/*
 * Runs the device server for either a Windows service or a console process. The constructor reads
 * the configuration, sets up log4net and chooses where event log entries go. OnStart arms a timer
 * that fires once; its handler creates one StatusInformation and one Connection per configured
 * device and opens them. OnStop closes the connections that opened, and OnCustomCommand stops the
 * service only while no connection is online. The online counter is shared between status
 * callbacks and the stop command under myLock, and every message goes through the EventLog
 * overloads to both log4net and the Windows event log.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Diagnostics;
using System.Timers;
using System.Runtime.InteropServices;
using System.Reflection;
using velnotec.Tools;

namespace velnotec.mimeRia.mimeRia232.Service
{
	public class mimeRia232Server
	{
		/// <summary>
		/// Its ServiceName decides service or console mode and names the controller used to stop
		/// the service.
		/// </summary>
		private ServiceBase				myService;
		/// <summary>
		/// Fires once, two seconds after OnStart, so device setup runs on a timer thread rather
		/// than inside the start call.
		/// </summary>
		private System.Timers.Timer		myStartupTimer = null;
		private ServerConfig			myServerConf = null;
		/// <summary>
		/// Indexed by device number in step with myInfo and the device list; stays null until the
		/// startup timer has run.
		/// </summary>
		private Connection[]			  myConnection = null;
		private StatusInformation[]		  myInfo = null;
		private EventLog				  myEventLog = null;
		private object						myLock = null;
		/// <summary>
		/// Number of connections reporting online; changed and read only under myLock.
		/// </summary>
		private uint					  myOnlineCounter = 0;
		private bool						myRunAsService = false;
		private TestConfig				  myTestConf = null;

		/// <summary>
		/// The level flags below are read once in the constructor, so later level changes in the
		/// log4net configuration are not seen by them.
		/// </summary>
		private static log4net.ILog log = null;
		private static bool logOnDbg;
		private static bool logOnInfo;
		private static bool logOnWarn;
		private static bool logOnErr;

		#region public members ..............................................
		// constructor ..........................................................
		public mimeRia232Server(ServiceBase aServiceBase)
		{
			myService = aServiceBase;
			// An empty ServiceName means console mode (Main passes a bare ServiceBase), which
			// selects a private event log source and Environment.Exit on fatal errors.
			myRunAsService = (aServiceBase.ServiceName != "");

			// AutoReset stays at its default of true, so the handler disables the timer itself.
			myStartupTimer = new System.Timers.Timer(2000);
			myStartupTimer.Elapsed += new
				System.Timers.ElapsedEventHandler(myStartupTimer_Elapsed);

			// Created before logging is configured because the log4net configuration file path
			// comes from it.
			myServerConf = new ServerConfig(myRunAsService);
			myTestConf = new TestConfig();
			myLock = new object();

			// initialize log4net logging system with external xml file
			log4net.Config.XmlConfigurator.Configure(
				new System.IO.FileInfo(myServerConf.AppConfigFile));

			// initialize logger (log4net) named after this class
			log = log4net.LogManager.GetLogger(
				System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

			// initialize log flags
			logOnDbg  = log.IsDebugEnabled;
			logOnInfo = log.IsInfoEnabled;
			logOnWarn = log.IsWarnEnabled;
			logOnErr  = log.IsErrorEnabled;

			InitEventLogSource();
		}
		public EventLog ServerEventLog { get { return myEventLog; } }
		public ServerConfig Conf { get { return myServerConf; } }
		public TestConfig TestConf { get { return myTestConf; } }
		public bool IsRunningAsService { get { return myRunAsService; } }
		
		// Start/Stop ...........................................................
		public void OnStop()
		{
			DeviceList deviceList = null;
			try
			{
				if (logOnDbg)
				{
					log.Debug("stop server ...");
				}

				deviceList = myServerConf.DeviceList();
				if (deviceList != null)
				{
					// myConnection is still null if OnStop runs before the startup timer fired,
					// which gives a count of zero.
					int count = myConnection == null ? 0 : myConnection.Length;

					for (int i = 0; i < count; i++)
					{
						if (myConnection[i] != null)
						{
							try
							{
								// Only connections that opened are closed; the others are just
								// logged as ignored.
								if (myInfo[i].IsActive)
								{
									myConnection[i].Close();
								}
								this.EventLog(String.Format("[{0}/{1}] {2} - {3} ({4}) {5}", i + 1, deviceList.Items.Length, 
									deviceList.Items[i].COMPort != "" ? deviceList.Items[i].COMPort : "???", 
									deviceList.Items[i].ipAddr, deviceList.Items[i].macID, 
									myInfo[i].IsActive ? "closed" : "-> not assigned, ignore"),
									EventLogEntryType.Information);
							}
							catch (Exception ex)
							{
								this.ProcessException(ex, false);
							}
							// Cleared even when Close throws, so a second OnStop skips this slot.
							myConnection[i] = null;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A failure while reading the device list itself is swallowed without a report.
				if (deviceList != null)
				{
					this.ProcessException(ex, false);
				}
			}

			if (logOnDbg)
			{
				log.Debug("server stopped");
			}
		}
		public void OnStart(string[] args)
		{
			// At System startup this timer fires the method
			// myStartupTimer_Elapsed(...) for the first time.
			myStartupTimer.Enabled = true;

			try
			{
				// check for given start arguments
				for (int i = 0; i < args.Length; i++)
				{
					// Only "-testls" is recognised, in any letter case, and the loop stops at the
					// first match; other arguments such as "-exe" are ignored here.
					if (args[i].ToLower() == "-testls")
					{
						myTestConf.LineStatus = true;
						if (logOnWarn)
						{
							log.Warn("*** [TEST] LS: test line status in driver");
						}
						break;
					}
				}
			}
			catch (Exception ex)
			{
				ProcessException(ex, true);
			}
		}

		private void myStartupTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// Disabling first keeps a slow startup from being run again two seconds later.
			myStartupTimer.Enabled = false;		// run once only
			// Declared outside the try so the catch can name the device that was being set up.
			int devNr = 0;
			DeviceList deviceList = null;

			try
			{
				this.EventLog(string.Format("{0} V{1} started with device configuration\n{2}",
					Assembly.GetExecutingAssembly().GetName(),
					AssemblyInfo.FileVersion,
					myServerConf.DeviceConfigFile), EventLogEntryType.Information);

				LogStartInformation();

				int countActive = 0;
				deviceList = myServerConf.DeviceList();
				// A device list without items throws here, which the catch reports as a missing or
				// corrupted configuration.
				myInfo = new StatusInformation[deviceList.Items.Length];
				myConnection = new Connection[deviceList.Items.Length];

				for (devNr = 0; devNr < deviceList.Items.Length; devNr++)
				{
					myInfo[devNr] = new StatusInformation();
					// Subscribed before the connection exists, so status changes from then on feed
					// myOnlineCounter.
					myInfo[devNr].OnOnlineStatusChanged += 
						new StatusInformation.OnOnlineStatusChangedDelegate(myInfo_OnOnlineStatusChanged);

					myConnection[devNr] = new Connection(
						deviceList.Items[devNr], ref myInfo[devNr], this);

					// Open's result marks the device as active; a device that fails to open stays
					// in the arrays but OnStop does not close it.
					myInfo[devNr].IsActive = myConnection[devNr].Open();
					if (myInfo[devNr].IsActive)
					{
						countActive++;
					}
					this.EventLog(String.Format("[{0}/{1}] {2} - {3} ({4}) {5} {6} {7}", devNr + 1, deviceList.Items.Length, 
						deviceList.Items[devNr].COMPort != "" ? deviceList.Items[devNr].COMPort : "???", 
						deviceList.Items[devNr].ipAddr, deviceList.Items[devNr].macID, 
						deviceList.Items[devNr].TransparentMode == 1 ? "TM" : "CM",
						deviceList.Items[devNr].NoModemSignals  == 1 ? " (NoModemSignals)" : "",
						myInfo[devNr].IsActive ? "ok" : "-> not assigned, ignore"),
						EventLogEntryType.Information);
				}
				// Fatal also when devices are configured but none opened, e.g. 3 entries with 0
				// opened stops the server with the "empty" message.
				if (deviceList.Items.Length <= 0 || countActive == 0)
				{
					this.ProcessException(new Exception(string.Format("Device configuration file is empty\n[{0}].", 
						myServerConf.DeviceConfigFile)), true);
				}
				if (logOnDbg)
				{
					log.Debug("server is running");
				}
			}
			catch (Exception ex)
			{
				string message;
				// Without a device list the message names the configuration file; otherwise devNr
				// names the failing device, e.g. an error on the third of five gives "[3/5]
				// COMPort=...".
				if (deviceList == null || deviceList.Items == null)
				{
					message = string.Format("Device configuration not found, empty or corrupted\n[{0}].\n",
						myServerConf.DeviceConfigFile);
				}
				else
				{
					if (logOnErr)
					{
						log.Error(ex);
					}

					message = string.Format("[{0}/{1}] COMPort=\"{2}\", ipAddr=\"{3}\".\n[{4}]", 
						devNr + 1, deviceList.Items.Length,
						deviceList.Items[devNr].COMPort != null ? deviceList.Items[devNr].COMPort : "<null>",
						deviceList.Items[devNr].ipAddr != null ? deviceList.Items[devNr].ipAddr : "<null>",
						ex.Message);
				}
				this.ProcessException(new Exception(message), true);
			}
		}

		//
		//  user defined commands 128-255
		//
		public void OnCustomCommand(int command)
		{
			switch (command)
			{
				// there are no active conection - try to stop the server
				case (int)mimeRia232WindowsService.CustomCommand.TryStop:
					lock (myLock)
					{
						// The check and the stop happen under one lock, so the counter cannot
						// change in between.
						if (myOnlineCounter > 0) // server is online
						{
							this.EventLog(String.Format(
								"Server does not stop because there are {0} active connections.", 
								myOnlineCounter, EventLogEntryType.Information));
						}
						else
						{
							ServiceController controller = 
								new ServiceController(myService.ServiceName);

							if (logOnDbg)
							{
								log.DebugFormat(
									"custom command 'TryStop' [status: {0}, online counter: {1}]",
									controller.Status.ToString(), myOnlineCounter);
							}

							// Stop is requested only from Running, so a repeated TryStop during
							// shutdown does nothing.
							if (controller.Status == ServiceControllerStatus.Running)
							{
								controller.Stop();
							}
						}
					}
					break;

				default:
					if (logOnDbg)
					{
						log.DebugFormat("custom command {0} unknown", command);
					}
					break;
			}
		}
		#endregion

		#region private members .............................................
		private void myInfo_OnOnlineStatusChanged(bool isOnline)
		{
			lock (myLock)
			{
				// A true event counts a connection going online and a false event counts one going
				// offline.
				if (isOnline) myOnlineCounter++;
				else myOnlineCounter--;

				if (logOnDbg)
				{
					log.DebugFormat("online status changed [online counter: {0}]", myOnlineCounter);
				}
			}
		}

		/// <summary>
		/// The formatting and boolean overloads all end in the EventLogEntryType overload, with
		/// isError choosing Error over Information.
		/// </summary>
		internal void EventLog(string Format, bool isError, params object[] args)
		{
			string Message = string.Format(Format, args);
			this.EventLog(Message, isError ? EventLogEntryType.Error : EventLogEntryType.Information);
		}
		internal void EventLog(string Format, params object[] args)
		{
			string Message = string.Format(Format, args);
			this.EventLog(Message, EventLogEntryType.Information);
		}
		internal void EventLog(string Message, bool isError)
		{
			this.EventLog(Message, isError ? EventLogEntryType.Error : EventLogEntryType.Information);
		}
		internal void EventLog(string Message, EventLogEntryType type)
		{
			// Only the log4net copy gets the prefix, e.g. Error with "x" logs EventLog {Error}:
			// "x"; the event log receives the bare message.
			string message = "EventLog {" + type.ToString() + "}: \"" + Message + "\"";

			// Information and any other entry type are logged at Info level.
			switch (type)
			{
				case EventLogEntryType.Warning:
					if (logOnWarn) log.Warn(message);
					break;

				case EventLogEntryType.Error:
					if (logOnErr) log.Error(message);
					break;

				default:
					if (logOnInfo) log.Info(message);
					break;
			}

			// Write failures are dropped so that logging never throws into callers such as
			// ProcessException.
			try
			{
				if (myRunAsService)
				{
					myService.EventLog.WriteEntry(Message, type);
				}
				else
				{
					// myEventLog is created only in console mode by InitEventLogSource, which the
					// constructor calls.
					myEventLog.WriteEntry(Message, type);
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion

		private void InitEventLogSource()
		{
			if (!myRunAsService)
			{
				// The namespace of this class serves as the source name; an empty log name in
				// CreateEventSource registers the source under the Application log.
				string sourceName = this.GetType().Namespace;
				if (!System.Diagnostics.EventLog.SourceExists(sourceName))
				{
					System.Diagnostics.EventLog.CreateEventSource(sourceName, "");
				}
				myEventLog = new EventLog();
				myEventLog.Source = sourceName;
			}
		}
		/// <summary>
		/// Logs the error and, if StopTheService is set, stops the service through the service
		/// controller or, in console mode, runs OnStop and ends the process.
		/// </summary>
		internal void ProcessException(Exception ex, bool StopTheService)
		{
			// E.g. a fatal "X" is logged as error "X\nStop server."; a non-fatal one as just "X".
			this.EventLog("{0}{1}", true, ex.Message, 
				StopTheService ? "\nStop server." : "");
			if (logOnErr)
			{
				log.Error(ex);
			}

			if (!StopTheService)
			{
				return;
			}

			try
			{
				if (myRunAsService)
				{
					// note: if we call OnStop() direct here we produce a time out!
					// better to send a custom command asynchronously

					if (log.IsDebugEnabled)
					{
						log.DebugFormat("try to stop \"{0}\" ...", myService.ServiceName);
					}

					ServiceController controller =
						new ServiceController(myService.ServiceName);
					// Waits without a timeout until the service reports Running, so a fatal error
					// during startup stops it only after the start has completed.
					controller.WaitForStatus(ServiceControllerStatus.Running);
					controller.Stop();
				}
				else
				{
					OnStop();

					// The console process exits with code 0 even after a fatal error.
					Environment.Exit(0);
				}
			}
			catch (Exception ex2)
			{
				myService.EventLog.WriteEntry(ex2.ToString(), EventLogEntryType.Error);
			}
		}
		/// <summary>
		/// Wrapped in one try, so a failure in any platform or assembly query only logs a warning
		/// and leaves the rest out.
		/// </summary>
		private void LogStartInformation()
		{
			try
			{
				if (myServerConf.RunVirtualHW && logOnWarn)
				{
					log.Warn("*** [TEST] DTM: run virtual HW");
				}

				if (myServerConf.RunLineStatusTest && logOnWarn)
				{
					log.Warn("*** [TEST] TransparentMode: run line status test");
				}
				if (log.IsInfoEnabled)
				{
					log.InfoFormat("*** {0} V{1}, {2}",
						AssemblyInfo.Title, AssemblyInfo.FileVersion, AssemblyInfo.Copyright);
				}
				if (log.IsDebugEnabled)
				{
					log.DebugFormat("*** {0} V{1} - {2}",
						AssemblyInfo.Path, AssemblyInfo.Version,
						AssemblyInfo.GetCompiledAt());
					log.DebugFormat("*** PE header: assembly compiled for .NET {0} on a {1}-bit platform ({2})",
						PlatformInfo.RunTimeVersion, PlatformInfo.OSType, AssemblyInfo.PEKind);

					// LogManager.Exists returns null for loggers the configuration does not
					// define, so those are skipped.
					log4net.ILog driverLog = log4net.LogManager.Exists("RXData.Driver");
					log4net.ILog serialPortLog = log4net.LogManager.Exists("RXData.SerialPort");
					if (driverLog != null)
					{
						log.DebugFormat("logging 'Received Commands Logfile' {0}",
							driverLog.IsInfoEnabled ? "ON" : "OFF");
					}
					if (serialPortLog != null)
					{              
						log.DebugFormat("logging 'Received Bytes Logfile' {0}",
							serialPortLog.IsInfoEnabled ? "ON" : "OFF");
					}
				}
				if (logOnInfo)
				{
					log.InfoFormat("running on {0}, number of CPUs: {1} ({2})", 
						PlatformInfo.OS, Environment.ProcessorCount, PlatformInfo.CPUSpeed);

					log.InfoFormat("number of threads: {0}", GetNumberOfThreads());

					log.InfoFormat("device config ({0}): {1}",
						myServerConf.DeviceConfigIsLocal ? "Local" : "AppData", 
						myServerConf.DeviceConfigFile);
					log.InfoFormat("app config: {0}", myServerConf.AppConfigFile);
					log.InfoFormat("machine config: {0}", RuntimeEnvironment.SystemConfigurationFile);
					log.InfoFormat("CLR V{0} was loaded from {1}",
						Environment.Version.ToString(), RuntimeEnvironment.GetRuntimeDirectory());
				}
			}
			catch (Exception ex)
			{
				if (logOnWarn)
				{
					log.WarnFormat("startup information is incomplete [" + ex.Message + "]");
				}
			}
		}
		/// <summary>
		/// Reports thread pool limits and current availability for the startup log.
		/// </summary>
		private string GetNumberOfThreads()
		{
			int maxWorkerThreads, maxPortThreads;
			System.Threading.ThreadPool.GetMaxThreads(out maxWorkerThreads, out maxPortThreads);

			int availWorkerThreads, availPortThreads;
			System.Threading.ThreadPool.GetAvailableThreads(out availWorkerThreads, out availPortThreads);

			return string.Format("max. worker={0} port={1} [avail. worker={2} port={3}]", 
				maxWorkerThreads, maxPortThreads, availWorkerThreads, availPortThreads);
		}
	}
}
