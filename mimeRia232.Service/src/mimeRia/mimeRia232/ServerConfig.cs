using System;
using System.Configuration;
using System.IO;
using System.Reflection;

namespace velnotec.mimeRia.mimeRia232
{
    /// <summary>
    /// The application's configuration file properties might be extended with your
    /// own sections.
    /// </summary>
    public class ServerConfig : mimeRia232Config
    {
        private bool runVirtualHW = false;
        private bool runLineStatusTest = false;
        private bool deviceConfigIsLocal = false;

		public string DeviceConfigFile
		{
			get 
			{
				return this.deviceConfigFile;
			}
		}

		public bool DeviceConfigIsLocal
		{
			get
			{
				return this.deviceConfigIsLocal;
			}
		}
		public string AppConfigFile
		{
			get
			{
				return config.FilePath;
			}
		}
		public bool RunVirtualHW
		{
			get
			{
				return this.runVirtualHW;
			}
		}
		public bool RunLineStatusTest
		{
			get
			{
				return this.runLineStatusTest;
			}
		}

		/// <summary>
		/// Starts as the bare file name; the constructor prefixes it with the resolved directory.
		/// </summary>
		private string deviceConfigFile = mimeRia232Config.ConfigurationFile;
		private string deviceConfigPath = "";
        /// <summary>
        /// Opened once per instance and read by the constructor and by AppConfigFile.
        /// </summary>
        private System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);

		private DeviceList deviceList = null;

		/// <summary>
		/// Reads the device file on first call only; later calls return the cached list even if the
		/// file has changed.
		/// </summary>
		public DeviceList DeviceList()
		{
			if (this.deviceList == null)
			{
				this.deviceList = base.Read(this.deviceConfigFile);
			}
			return this.deviceList;
		}
        
		public ServerConfig(bool runAsService) 
		{
			/// 
			/// Use AppSettings from config file
			/// 
			bool runVMwithLocalConfigfile = false;
			// A malformed boolean reads as false; the other keys are still read.
			try
			{
				AppSettingsSection appSection = config.AppSettings;
				if (appSection != null && appSection.Settings.Count > 0)
				{
					foreach (string s in appSection.Settings.AllKeys)
					{
						// use virtual hardware without serial driver    
						if (s == "RunningVirtualHW")
						{
							bool.TryParse(appSection.Settings[s].Value, out this.runVirtualHW);
							if (runVirtualHW) runVMwithLocalConfigfile = true;
						}
						// run mimeRia232Server in an lineStatus test setup -> configuration will overwritteen!
						if (s == "RunningLineStatusTest")
						{
							bool.TryParse(appSection.Settings[s].Value, out this.runLineStatusTest);
						}
						// you can set the deviceConfigFile as overwrite parameter
						if (s == "DeviceConfigFile")
						{
							this.deviceConfigFile = appSection.Settings[s].Value;
						}
						// you can set the path of the deviceConfigFile as overwrite parameter
						if (s == "DeviceConfigPath")
						{
							this.deviceConfigPath = appSection.Settings[s].Value;
						}
					}
				}
			}
			catch (Exception)
			{
			}

			string executable;
			// Virtual hardware always forces the directory of the executable, overriding any
			// DeviceConfigPath, and marks the configuration as local.
			if (runVMwithLocalConfigfile || deviceConfigPath == ".")
			{
				// Pfad der laufenden Anwendung soll verwendet werden
				executable = Assembly.GetExecutingAssembly().Location;
				deviceConfigPath = new FileInfo(executable).Directory.FullName;
				deviceConfigIsLocal = true;
			}
			// With no path configured, the base class Directory is used.
			if (deviceConfigPath == "")
			{
				deviceConfigPath = this.Directory;
			}
			// For example, path "C:\cfg" and file "devices.xml" become "C:\cfg\devices.xml".
			deviceConfigFile = deviceConfigPath + @"\" + deviceConfigFile;
        }
    }
    public class DeviceConfigurationException : ApplicationException
    {
        // Constructor
        public DeviceConfigurationException(string desc) : base(desc)
        {
        }
    }
}
