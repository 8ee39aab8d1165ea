using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace mimeRia.Tests
{
	/// <summary>
	/// Runs a configuration program's Main on the test thread, drives its dialog from a timer once
	/// it is shown, and closes every message box it raises, keeping their texts.
	/// </summary>
	public static class FormDriver
	{
		public static readonly string Root = FindRoot();

		public static List<string> RunMain(Type aProgram, string[] aArgs, Action<Form> aScript)
		{
			List<string> messages = new List<string>();
			Exception failure = null;
			bool started = aScript == null;

			System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer();
			closer.Interval = 100;
			closer.Tick += delegate
			{
				foreach (Form f in new ArrayList(Application.OpenForms))
					if (f.Visible && !f.InvokeRequired && f.GetType().Name != "Properties")
						messages.Add(Answer(f));
			};
			System.Windows.Forms.Timer driver = new System.Windows.Forms.Timer();
			driver.Interval = 200;
			driver.Tick += delegate
			{
				foreach (Form f in new ArrayList(Application.OpenForms))
					if (!started && f.GetType().Name == "Properties" && f.Visible && !f.InvokeRequired)
					{
						started = true;
						driver.Stop();
						try { aScript(f); }
						catch (Exception e) { failure = e; }
						if (!f.IsDisposed && f.Visible)
							f.Close();
					}
			};
			closer.Start();
			driver.Start();
			try
			{
				Result = aProgram.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { aArgs });
			}
			finally
			{
				closer.Stop();
				driver.Stop();
			}
			if (failure != null)
				throw new Exception("dialog script failed", failure);
			if (!started)
				throw new Exception("the dialog did not open: " + String.Join(" | ", messages));
			return messages;
		}

		/// <summary>
		/// What the last Main returned.
		/// </summary>
		public static object Result;

		/// <summary>
		/// The file a file dialog is given (null: it is cancelled).
		/// </summary>
		public static string FileName;

		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		// closes a dialog the program opened over its own and tells what it showed
		static string Answer(Form aDialog)
		{
			string text = aDialog.Text;
			if (aDialog.GetType().Name == "MessageBoxForm")
				text = (string)aDialog.GetType().GetField("msgbox_text", Private).GetValue(aDialog);
			else if (aDialog.GetType().Name == "DialogForm" && FileName != null)
			{
				// Mono's file dialog: type the name and press Open/Save
				object owner = aDialog.GetType().GetField("owner", Private).GetValue(aDialog);
				((Control)typeof(FileDialog).GetField("fileNameComboBox", Private).GetValue(owner)).Text = FileName;
				((Button)typeof(FileDialog).GetField("openSaveButton", Private).GetValue(owner)).PerformClick();
				return "file " + FileName;
			}
			else
				foreach (Control c in aDialog.Controls)
					if (c is TextBox)
						text += "\n" + c.Text;
			aDialog.Close();
			return text;
		}

		public static T Find<T>(Control aForm, string aName) where T : Control
		{
			return (T)aForm.Controls.Find(aName, true)[0];
		}

		/// <summary>
		/// Lets the form's thread work until aDone holds or the time is up.
		/// </summary>
		public static bool WaitFor(Func<bool> aDone, int aMilliseconds)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!aDone())
			{
				if (watch.ElapsedMilliseconds > aMilliseconds)
					return false;
				Application.DoEvents();
				Thread.Sleep(50);
			}
			return true;
		}

		/// <summary>
		/// Click handler of a control without PerformClick (e.g. a PictureBox).
		/// </summary>
		public static void Click(Control aControl)
		{
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(aControl, new object[] { EventArgs.Empty });
		}

		/// <summary>
		/// Puts the Windows tools stand-in (and aFirst before it) on PATH for the programs the forms start.
		/// </summary>
		public static void UseTools(string aFirst = null)
		{
			string path = Path.Combine(Root, "stubs", "tools") + Path.PathSeparator + myPath;
			Environment.SetEnvironmentVariable("PATH", aFirst != null ? aFirst + Path.PathSeparator + path : path);
		}

		/// <summary>
		/// Puts the tools stand-in on PATH behind a folder aName whose IExplore records the URL it was given
		/// in the file "url" there; returns that folder.
		/// </summary>
		public static string UseRecordingBrowser(string aName)
		{
			string browser = Path.Combine(Path.GetTempPath(), aName);
			Directory.CreateDirectory(browser);
			File.WriteAllText(Path.Combine(browser, "IExplore"), "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/url\"\n");
			Process.Start("chmod", "+x " + Path.Combine(browser, "IExplore")).WaitForExit();
			File.Delete(Path.Combine(browser, "url"));
			UseTools(browser);
			return browser;
		}

		static readonly string myPath = Environment.GetEnvironmentVariable("PATH");

		static string FindRoot()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "mimeRia.sln")))
				dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
			return dir;
		}
	}
}
