using System.Diagnostics;
using System.IO;
using log4net;
using log4net.Repository.Hierarchy;
using log4net.Core;
using log4net.Appender;
using log4net.Layout;

namespace velnotec.Debug
{
    public class Logging
    {
		public static void Init(ref ILog log, ref bool isEnabled, string name, string port)
        {
			// Each port gets its own logger named name_port.
			log = LogManager.GetLogger(name + "_" + port);
			ILog configuredLog = LogManager.Exists(name);
			// Without a configured logger called name, the port logger gets no level or file
			// appender and isEnabled stays as the caller set it.
			if (configuredLog != null) 
			{
				isEnabled = configuredLog.IsInfoEnabled;
				SetLevel(log, ((Logger)configuredLog.Logger).Level);
				AddAppender(log, CreateFileAppender(name, name + "_" + port));
			}
		}

		/// <summary>
		/// Sets the log4net verbosity level via code.
		/// </summary>
		/// <param name="log">The log4net logger instance to change
		/// the verbosity level for.</param>
		/// <param name="loglevel">The new log4net verbosity level (e.g. Level.All).</param>
		public static void SetLevel(ILog log, Level loglevel)
		{
			Logger l = (Logger)log.Logger; 
			l.Level = loglevel;
		}

		/// <summary>
		/// Adds an appender to a logger via code.
		/// </summary>
		/// <param name="log">The log4net logger instance to change
		/// the verbosity level for.</param>
		/// <param name="appender">appender for this logger</param>
		public static void AddAppender(ILog log, IAppender appender)
		{
			Logger l = (Logger)log.Logger; 
			l.AddAppender(appender);
		}

		/// <summary>
		/// Creates an appender via code.
		/// </summary>
		/// <param name="name">name of this appender</param>
		/// <returns>appender</returns>
		public static IAppender CreateFileAppender(string name, string fileName) 
		{
			RollingFileAppender appender = new RollingFileAppender();
			appender.Name = name;
			appender.File = fileName;
			appender.AppendToFile = true;
			// Rolls at 500KB with one backup, so each port keeps at most about 1MB of log.
			appender.MaximumFileSize = "500KB";
			appender.StaticLogFileName = true;
			appender.MaxSizeRollBackups = 1;
			appender.RollingStyle = RollingFileAppender.RollingMode.Size;

			PatternLayout layout = new PatternLayout();
			// Only the message is written, without time or level; callers must add them if needed.
			layout.ConversionPattern = "%m";
			layout.ActivateOptions();

			appender.Layout = layout;
			// ActivateOptions must follow all settings, otherwise the appender does not use them.
			appender.ActivateOptions();
			return appender;
		}
		
	}
}
