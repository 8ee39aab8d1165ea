using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using velnotec.mimeRia;
using velnotec.mimeRia.mimeRia232;

namespace SetupHelper
{
	public static class ForAdvancedInstaller
	{
		// default version number is 15 for mimeRia.
		private static string mimeRiaVersion = "15";
		private static string strUninstall = "Please uninstall before running this setup.";

		private static int Usage()
		{
			String s = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + " Options:" + "\n\n" +
				"         -I <version number>\tinstall mimeRia" + "\n" +
				"         -U <version number>\tuninstall mimeRia" + "\n";
			ShowInfo(s);
			return 0;
		}

		/// <summary>
		/// Main
		/// </summary>
		/// <param name="args">command line args</param>
		public static int Main(string[] args)
		{
			// With no arguments the helper does nothing and reports success (0), so an installer
			// step that passes no option is never stopped.
			if (args.Length >= 1)
			{
				// The option is case-insensitive and may carry no prefix, a "-" or a "/": "i",
				// "-I" and "/i" all select install.
				string option = args[0].ToUpperInvariant();
				// The version is taken only when exactly two arguments are given; otherwise the
				// default "15" is kept and written to the registry.
				if (args.Length == 2)
				{
					mimeRiaVersion = args[1];
				}

				Trace.WriteLine( String.Format("mimeRia Setup: start V{0} as user={1} [{2}]", mimeRiaVersion, Environment.UserName, option) );

				try
				{
					if ("I" == option || "-I" == option || "/I" == option)
					{
						return (Install() ? 0 : -1);
					}
					if ("U" == option || "-U" == option || "/U" == option)
					{
						return (Uninstall() ? 0 : -1);
					}
				}
				catch (Exception e)
				{
					// These driver exceptions return 0, so the installer run goes on and the user
					// is only told to restart.
					if(e is mimeRia232DriverRebootException || e is mimeRia232DriverNotFoundException || e is mimeRia232DriverException)
					{
						ShowInfo("Please restart your computer to complete the installation of 'velnotec Ethernet Products' when this setup program has finished work.", e);
						return 0;
					}
					ShowError(e.Message);
					return -1;
				}
				// An unknown option shows the usage text and still returns 0.
				return Usage();
			}

			return 0;
		}

		private static bool Install()
		{
			// Any blocking installation stops here, before the driver or the registry is touched,
			// so a refused install changes nothing.
			if (ExistsOldVersion())
			{
				return false;
			}

			if (mimeRia232DeviceDriver.IsInstalled())
			{
				ShowInfo(mimeRia232DeviceDriver.Name + " detected." + "\n" + strUninstall);
				return false;
			}

			mimeRia232DeviceDriver.Install();

			// The registry entries come after the driver install, so a driver exception from
			// Install() leaves them unwritten.
			RegisterSoftware();

			// SetupHelper läuft in diesem Context, also noch mit Admin Rechten, somit kann man auf
			// ProgramData schreiben. Im (MimeRia-)mimeRia232Form hat man normalerweise keine Rechte mehr...
			if (!Directory.Exists(mimeRia232Config.ConfigurationDirectory))
			{
				// This must happen here, while the helper still runs elevated; the device form
				// later lacks the rights to create it under ProgramData.
				Directory.CreateDirectory(mimeRia232Config.ConfigurationDirectory);
			}

			// V15.0 (vor SP2 aka V15.1) schrieb die Config unter ProgramData OHNE die Version in den Pfad mit einzubeziehen
			// Falls dieses vorkommt, muss man versuchen dieses, in den neuen Pfad umzuziehen.
			Upgrade_DeviceConfig_Location_From_15_0_To_Actual();

			// The result of starting the controller decides the exit code of a successful install.
			return mimeRia232Controller.Start();
		}

		private static bool Uninstall()
		{
			// The controller is stopped first; if that fails, the registry and driver stay as they
			// are and the exit code is -1.
			if (!mimeRia232Controller.Stop())
			{
				return false;
			}

			UnregisterSoftware();

			mimeRia232DeviceDriver.Uninstall();

			return true;
		}

		static void RegisterSoftware()
		{
			// keyname always holds the deepest key reached so far, so the error message shows
			// where registration stopped.
			string keyname = "";

			try
			{
				keyname = MimeRiaConfig.KeySoftware;
				AddSubKey(keyname, MimeRiaConfig.KeyCompany);
				keyname += @"\" + MimeRiaConfig.KeyCompany;
				AddSubKey(keyname, MimeRiaConfig.KeyEthernetTerminal);

				RegistryKey key = Registry.LocalMachine.OpenSubKey(keyname + @"\" + MimeRiaConfig.KeyEthernetTerminal, true);
				key.SetValue("License", @"");

				AddSubKey(keyname, MimeRiaConfig.KeyMimeRia);
				keyname += @"\" + MimeRiaConfig.KeyMimeRia;

				key = Registry.LocalMachine.OpenSubKey(keyname, true);
				key.SetValue("Version", mimeRiaVersion);
				key.SetValue("Path", MimeRiaConfig.mimeRiaAppDir);

				AddSubKey(keyname, MimeRiaConfig.KeyDeviceTypes);
				key = Registry.LocalMachine.OpenSubKey(keyname + @"\" + MimeRiaConfig.KeyDeviceTypes, true);
				for (int i = 0; i < MimeRiaConfig.DeviceTypes.Length; ++i)
				{
					// Value names are the array indexes ("0", "1", ...), so the order of
					// DeviceTypes fixes which name each index gets.
					key.SetValue(i.ToString(), MimeRiaConfig.DeviceTypes[i]);
				}

			}
			catch (Exception e)
			{
				throw new System.Exception("Register software failed [" + keyname + "].", e);
			}
		}

		static void UnregisterSoftware()
		{
			Trace.WriteLine("mimeRia Setup: unregister software");
			string keyname = MimeRiaConfig.KeySoftware + @"\" + MimeRiaConfig.KeyCompany;
			try
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(keyname, true);
				if (key == null)
				{
					return;
				}

				DeleteSubKey(key, MimeRiaConfig.KeyMimeRia);
				DeleteSubKey(key, MimeRiaConfig.KeyEthernetTerminal);

				// The company key is removed only when no other product keys are left under it.
				if (key.SubKeyCount == 0)
				{
					key = Registry.LocalMachine.OpenSubKey(MimeRiaConfig.KeySoftware, true);
					if (key != null)
					{
						DeleteSubKey(key, MimeRiaConfig.KeyCompany);
					}
				}
			}
			catch (Exception e)
			{
				throw new System.Exception("Unregister software failed [" + keyname + "].\n", e);
			}
		}

		static void AddSubKey(string keyname, string name)
		{
			Trace.WriteLine("mimeRia Setup: registry add " + keyname + @"\" + name);
			RegistryKey key = Registry.LocalMachine.OpenSubKey(keyname, true);
			key.CreateSubKey(name, RegistryKeyPermissionCheck.ReadWriteSubTree);
		}
		static void DeleteSubKey(RegistryKey key, string name)
		{
			Trace.WriteLine("mimeRia Setup: registry delete " + key.ToString() + @"\" + name);
			try
			{
				key.DeleteSubKeyTree(name);
			}
			catch (ArgumentException) {}
		}

		/// <summary>
		/// Returns true when the install must be refused; the user has already been told why.
		/// </summary>
		static bool ExistsOldVersion()
		{
			string keySoftware = MimeRiaConfig.KeySoftware + @"\" + MimeRiaConfig.KeyCompany + @"\" + MimeRiaConfig.KeyMimeRia;
			string keySoftwareOld = MimeRiaConfig.KeySoftware + @"\" + MimeRiaConfig.KeyCompany + @"\" + MimeRiaConfig.KeyEthernetProducts;
			// Old versions of mimeRia for serial port have been shipped using the name Siemens. Recognize then.
			string keySoftwareOldSiemens = MimeRiaConfig.KeySoftware + @"\" + MimeRiaConfig.KeyCompanySiemens + @"\" + MimeRiaConfig.KeyMimeRia;
			string keySoftwareSiemens = MimeRiaConfig.KeySoftware + @"\" + MimeRiaConfig.KeyCompanySiemens + @"\" + MimeRiaConfig.KeySiemensSerialEthernet;
			RegistryKey keyMimeRia = null, 
						keyMimeRiaOld = null,
						keyMimeRiaSiemensOld = null,
						keyMimeRiaSiemens = null;
			try
			{
				keyMimeRia = Registry.LocalMachine.OpenSubKey(keySoftware, false);
				keyMimeRiaOld = Registry.LocalMachine.OpenSubKey(keySoftwareOld, false);
				keyMimeRiaSiemensOld = Registry.LocalMachine.OpenSubKey(keySoftwareOldSiemens, false);
				keyMimeRiaSiemens = Registry.LocalMachine.OpenSubKey(keySoftwareSiemens, false);
			}
			catch (Exception e)
			{
				// A failed open is only traced; keys not opened stay null and count as absent.
				Trace.WriteLine("mimeRia Setup: " + e.Message + " | " + e);
			}

			// interesting registry keys found ?
			if (keyMimeRia == null && keyMimeRiaOld == null && keyMimeRiaSiemensOld == null && keyMimeRiaSiemens == null)
			{
				return false;
			}

			string traceMsg = "mimeRia Setup: mimeRia.Config software key found ";
			if (keyMimeRia != null) Trace.WriteLine(traceMsg + "[" + keyMimeRia.Name + "]");
			if (keyMimeRiaOld != null) Trace.WriteLine(traceMsg + "[" + keyMimeRiaOld.Name + "]");
			if (keyMimeRiaSiemensOld != null) Trace.WriteLine(traceMsg + "[" + keyMimeRiaSiemensOld.Name + "]");
			if (keyMimeRiaSiemens != null) Trace.WriteLine(traceMsg + "[" + keyMimeRiaSiemens.Name + "]");

			string oldVersion = "";
			bool bSiemens = false;

			if (keyMimeRia != null)
			{
				oldVersion = (string)keyMimeRia.GetValue("Version");
			}
			else if (keyMimeRiaSiemensOld != null)
			{
				oldVersion = (string)keyMimeRiaSiemensOld.GetValue("Version");
				bSiemens = true;
			}

			// Old version without key and value?
			if (oldVersion == null || oldVersion.Equals(System.String.Empty))
			{
				if (keyMimeRiaSiemens != null) bSiemens = true;
				string name = "mimeria Config";
				if (bSiemens) name = "Siemens Serial Ethernet (mimeRia Config)";
				ShowInfo("Obsolete version of \n" +
										"'" + name + "' detected" + ".\n" + strUninstall);
				return true;
			}
			else if (oldVersion.Equals(mimeRiaVersion))
			{
				return false;
			}

			// Only a version of more than one character blocks: "14" is refused, while a
			// one-character value such as "9" lets the install go on.
			if (oldVersion.Length > 1)
			{
				string name = "mimeria Config";
				if (bSiemens) name = "Siemens Serial Ethernet (SieMOD / SieHUB Configuration)";
				ShowInfo( "Obsolete version " + oldVersion + " of '" + name + "' detected" + ".\n" + strUninstall);
				return true;
			}

			return false;
		}

		// V15.0 (vor SP2 aka V15.1) schrieb die Config unter ProgramData OHNE die Version in den Pfad mit einzubeziehen.
		// Diese Config muss man, sofern vorhanden, nach dem setup in den neuen Pfad umziehen.
		private static void Upgrade_DeviceConfig_Location_From_15_0_To_Actual()
		{
			// Das funktioniert nur, wenn die Version damals "15" und aktuell ein "15.1" oder groesser ist.
			// Den Fall ignorieren wir, 15.0 war vor SP2, hochnummerieren tun wir aus Marketinggruenden nur, falls der Kunde gleich aus der
			// Installation von SP1/15.0 sein lizensiertes SP2/15.1 hochnummeriert. Soll da die Config mit.
			string[] strSplits;
			try
			{
				// Only versions such as "15.1" or "15.2" migrate: major must be "15" and minor
				// above 0. "15" has no minor part, so the index throws and the catch returns;
				// "16.0" returns at the check.
				strSplits = mimeRiaVersion.Split('.');
				if (strSplits[0] != "15" || System.Convert.ToInt32(strSplits[1]) <= 0)
				{
					// Alte Config liegt nicht vor oder wurde eh schon umgezogen.
					return;
				}
			}
			catch
			{
				// Komisches mimeRiaVersion? 
				return;
			}

			// Diese Config muss man, sofern vorhanden, nach dem setup in den neuen Pfad umziehen.
			// Pfad vor dem Umzug.
			String OldPath = Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) +
							"\\velnotec GmbH\\mimeRia232";
			// The old location is fixed and holds no version in its path, unlike
			// ConfigurationDirectory.
			String OldFile = OldPath + "\\" + mimeRia232Config.ConfigurationFile;

			// Pfad nach dem Umzug, der Umzugpfad muss mit dem in mimeRia232Config uebereinstimmen und inkl.
			// Verzeichnissen existieren.
			String newPath = mimeRia232Config.ConfigurationDirectory;
			String newFile = newPath + "\\" + mimeRia232Config.ConfigurationFile;

			Trace.WriteLine("mimeRia Setup: V15.0 device configuration location is " + OldPath);
			Trace.WriteLine( String.Format("mimeRia Setup: V{0} device configuration location is {1}", mimeRiaVersion, newPath) );

			try
			{
				// Zielpfad noch nicht da, Verzeichnisse anlegen.
				if (!Directory.Exists(newPath))
				{
					Trace.WriteLine("mimeRia Setup: create new directory " + newPath);
					Directory.CreateDirectory(newPath);
				}

				// Wenn nur alte Location, CD116905.
				// In einen neuen Pfad umziehen, aber nur wenn es noch keine Dateien im neuen Pfad gibt. Dann nicht umziehen, es ist keiner vorhanden.
				if (File.Exists(OldFile) && !File.Exists(newFile))
				{
					Trace.WriteLine("mimeRia Setup: move configuration V15.0 to the new location.");
					// Only top-level files are moved; subdirectories stay in the old folder.
					string[] configFiles = Directory.GetFiles(OldPath);
					foreach (string configFile in configFiles)
					{
						// Es muessen alle Files im Pfad umziehen, nicht nur die von der mimeRia SW erzeugten. Falls
						// z.B. im Pfad root liegt, sollte es nicht zerstoert werden.
						String fileName = Path.GetFileName(configFile);
						String movedFile = Path.Combine(newPath, fileName);
						// Die Files im Verzeichnis verschieben.
						File.Move(configFile, movedFile);
					}
				}

				// Da gehoeren eigentlich keine anderen Files drin liegen, sollte aber leer sein.
				// Nur wenn leer, loeschen, falls doch, nicht loeschen um Files zerstoeren zu vermeiden.
				if (Directory.Exists(OldPath))
				{
					Trace.WriteLine("mimeRia Setup: delete old directory" + OldPath);
					// Wenn Unterverzeichnisse, dann loeschen wir nicht...
					string[] oldDirs = Directory.GetDirectories(OldPath);
					// Directory.Delete is not recursive; if files still remain it throws, the
					// catch below only traces it, and the folder is kept.
					if (oldDirs.Length == 0)
					{
						Directory.Delete(OldPath);
					}
				}
			}
			catch (Exception e)
			{
				// A failed migration is only traced, so the install still continues and starts the
				// controller.
				Trace.WriteLine("mimeRia Setup: move configuration failed." + "\n" + e);
			}
		}

		private static void ShowInfo(String text)
		{
			Trace.WriteLine("mimeRia Setup: " + text);
			ShowMessageForm(text);
		}

		private static void ShowInfo(String text, Exception e)
		{
			Trace.WriteLine("mimeRia Setup: " + text + "\n" + e);
			ShowMessageForm(text);
		}

		private static void ShowError(String text, Exception e)
		{
			Trace.WriteLine("mimeRia Setup: " + text + "\n" + e);
			ShowMessageForm("ERROR: " + text);
		}

		private static void ShowError(String text)
		{
			Trace.WriteLine("mimeRia Setup: " + text);
			ShowMessageForm("ERROR: " + text);
		}

		private static void ShowMessageForm(string text)
		{
			// it is a little bit difficult to get a message box on top.
			// the majority of code here is for the "TopMost" part.
			System.Windows.Forms.Form msgForm = new System.Windows.Forms.Form();

			// make a size of 1x1 pixel, we want no visible window
			msgForm.Size = new System.Drawing.Size(1,1);
			// start Manually so the window won't be moved to the main screen
			msgForm.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			// explicitly set location to a invisible part of the virtual screen that could be used by multiple screens
			System.Drawing.Rectangle rc = System.Windows.Forms.SystemInformation.VirtualScreen;
			// The 1x1 owner form is placed outside the virtual screen so it stays unseen while the
			// message box uses it as a topmost owner.
			msgForm.Location = new System.Drawing.Point( rc.Bottom+10, rc.Right+10 );
			// we have to Show there window, otherwhise it can't produce the dialog
			msgForm.Show();
			msgForm.Focus();
			msgForm.BringToFront();
			msgForm.TopMost = true;
			// display the messagebox with our window a owner
			System.Windows.Forms.MessageBox.Show( msgForm,
				text, "velnotec Ethernet Products Setup",
				System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			// The box is modal, so the owner form is disposed only after the user has closed it.
			msgForm.Dispose();
		}
	}
}
