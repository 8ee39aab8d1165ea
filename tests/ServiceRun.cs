using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;

namespace mimeRia.Tests
{
	/// <summary>
	/// One run of the mimeRia232 service as its users start it, in a folder of its own: the virtual
	/// COM driver and device stand-ins, the service program copied with its config file, a registry,
	/// device folder and event log of the run's own.
	/// </summary>
	public class ServiceRun : IDisposable
	{
		public static readonly string Root = FindRoot();
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "mimeRia232-" + Guid.NewGuid().ToString("N").Substring(0, 8));
		public string DevDir { get { return Path.Combine(Dir, "dev"); } }
		public string SvcDir { get { return Path.Combine(Dir, "svc"); } }
		public Proc Driver, Devices, Service;
		readonly List<Proc> myProcs = new List<Proc>();

		public ServiceRun()
		{
			Directory.CreateDirectory(DevDir);
		}

		static string FindRoot()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "mimeRia.sln")))
				dir = Path.GetDirectoryName(dir);
			return dir;
		}

		/// <summary>The output folder of a project, built in the configuration of the tests.</summary>
		public static string Bin(string project)
		{
			string config = Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')));
			return Path.Combine(Root, project, "bin", config, "net48");
		}

		public Proc Start(string file, string args, bool terminal = false)
		{
			bool mono = file.EndsWith(".exe");
			ProcessStartInfo si = terminal
				? new ProcessStartInfo("script", "-qfec \"mono " + file + " " + args + "\" /dev/null")
				: new ProcessStartInfo(mono ? "mono" : file, mono ? file + " " + args : args);
			si.UseShellExecute = false;
			si.RedirectStandardInput = si.RedirectStandardOutput = si.RedirectStandardError = true;
			si.WorkingDirectory = Dir;
			si.EnvironmentVariables["MONO_IOMAP"] = "all";
			si.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
			si.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Dir, "eventlog");
			si.EnvironmentVariables["MIMERIA232_DEVICE_DIR"] = DevDir;
			Proc p = new Proc(Process.Start(si));
			myProcs.Add(p);
			return p;
		}

		public void StartDriver(params string[] ports)
		{
			Driver = Start(Path.Combine(Bin("stubs/VirtualComDriver"), "VirtualComDriver.exe"), string.Join(" ", ports));
			Driver.WaitFor("ready");
		}

		public void StartDevices(string args)
		{
			Devices = Start(Path.Combine(Bin("stubs/DeviceStandIn"), "DeviceStandIn.exe"), args);
			Devices.WaitFor("listening");
		}

		/// <summary>
		/// Copies the service program, sets its config file's appSettings and writes the device
		/// list (Device elements) where they point to.
		/// </summary>
		public void PrepareService(string devices, params string[] settings)
		{
			Directory.CreateDirectory(SvcDir);
			foreach (string f in Directory.GetFiles(Bin("mimeRia232.Service")))
				File.Copy(f, Path.Combine(SvcDir, Path.GetFileName(f)), true);
			string config = Path.Combine(SvcDir, "mimeRia232.Service.exe.config");
			XmlDocument doc = new XmlDocument();
			doc.Load(config);
			List<string> all = new List<string> { "DeviceConfigPath", Dir };
			all.AddRange(settings);
			for (int i = 0; i < all.Count; i += 2)
				((XmlElement)doc.SelectSingleNode("//appSettings/add[@key='" + all[i] + "']")).SetAttribute("value", all[i + 1]);
			doc.Save(config);
			if (devices != null)
				foreach (string dir in new[] { Dir, SvcDir })
					File.WriteAllText(Path.Combine(dir, "DeviceConfig.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<DeviceList>\n" + devices + "</DeviceList>\n");
		}

		/// <summary>A Device element with the password encoded, as the configuration program writes it.</summary>
		public static string Device(string com, string ip, int transparent, string password = "")
		{
			password = System.Security.SecurityElement.Escape(velnotec.mimeRia.mimeRiaPassword.Encode(password));
			return string.Format("  <Device COMPort=\"{0}\" ipAddr=\"{1}\" TransparentMode=\"{2}\" Password=\"{3}\" " +
				"TC57Format=\"0\" TC57Header=\"0\" TC57Len=\"0\" />\n", com, ip, transparent, password);
		}

		/// <summary>Starts the service in console mode on a terminal (Ctrl+C reaches it there).</summary>
		public void StartConsole()
		{
			Service = Start(Path.Combine(SvcDir, "mimeRia232.Service.exe"), "-exe", true);
		}

		/// <summary>Opens a COM port as an application does.</summary>
		public Port OpenPort(string name, int baud = 9600)
		{
			string path = Path.Combine(DevDir, name);
			Port port = new Port(path);
			Process.Start("stty", "-F " + path + " " + baud).WaitForExit();
			return port;
		}

		public void Dispose()
		{
			foreach (Proc p in myProcs) p.Stop();
			try { Directory.Delete(Dir, true); } catch (Exception) { }
		}

		/// <summary>A started process with its output lines.</summary>
		public class Proc
		{
			public readonly Process Process;
			readonly List<string> myLines = new List<string>();

			public Proc(Process p)
			{
				Process = p;
				p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (myLines) myLines.Add(e.Data); };
				p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (myLines) myLines.Add(e.Data); };
				p.BeginOutputReadLine();
				p.BeginErrorReadLine();
			}

			public string Output { get { lock (myLines) return string.Join("\n", myLines); } }

			/// <summary>Waits until the output contains all the texts; fails the test after the timeout.</summary>
			public void WaitFor(params string[] texts)
			{
				WaitFor(20000, texts);
			}

			public void WaitFor(int timeout, params string[] texts)
			{
				DateTime end = DateTime.Now.AddMilliseconds(timeout);
				while (Array.Exists(texts, t => !Output.Contains(t)))
				{
					if (DateTime.Now > end)
						throw new TimeoutException("no '" + string.Join("', '", texts) + "' in:\n" + Output);
					Thread.Sleep(100);
				}
			}

			/// <summary>Ctrl+C on the terminal.</summary>
			public void CtrlC()
			{
				Process.StandardInput.Write('\x03');
				Process.StandardInput.Flush();
			}

			public void Stop()
			{
				try
				{
					if (!Process.HasExited) Process.Kill();
					Process.WaitForExit(5000);
				}
				catch (Exception) { }
			}
		}

		/// <summary>A serial port opened as the service opens its own, with what it received.</summary>
		public class Port : velnotec.SerialPort.CommBase
		{
			readonly List<byte> myReceived = new List<byte>();

			public Port(string path)
			{
				CommBaseSettings settings = new CommBaseSettings();
				settings.port = path;
				if (!Open(settings))
					throw new IOException("cannot open " + path);
			}

			protected override void OnRxChar(byte ch)
			{
				lock (myReceived) myReceived.Add(ch);
			}

			public void Write(params byte[] data)
			{
				Send(data);
			}

			/// <summary>Waits for count bytes and takes them (fewer after the timeout).</summary>
			public byte[] Read(int count, int timeout = 5000)
			{
				DateTime end = DateTime.Now.AddMilliseconds(timeout);
				while (true)
				{
					lock (myReceived)
					{
						if (myReceived.Count >= count || DateTime.Now > end)
						{
							byte[] result = myReceived.GetRange(0, Math.Min(count, myReceived.Count)).ToArray();
							myReceived.RemoveRange(0, result.Length);
							return result;
						}
					}
					Thread.Sleep(20);
				}
			}
		}
	}
}
