using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace velnotec.mimeRia
{
	/// <summary>
	/// Runs a console program in the background and hands each line it writes to StdOutReceived or
	/// StdErrReceived on the thread of the form given to the constructor.
	/// </summary>
	public class ProcessCaller
	{
		public event DataReceivedHandler StdOutReceived;
		public event DataReceivedHandler StdErrReceived;

		public string FileName = "";
		public string Arguments = "";

		private ISynchronizeInvoke myTarget;
		private volatile bool myIsDone = true;

		public ProcessCaller(ISynchronizeInvoke aTarget)
		{
			myTarget = aTarget;
		}

		/// <summary>
		/// True when no run is going on: before the first Start and after the program has ended and
		/// all its output is handed on.
		/// </summary>
		public bool IsDone
		{
			get { return myIsDone; }
		}

		public void Start()
		{
			myIsDone = false;
			Thread worker = new Thread(new ThreadStart(Run));
			worker.IsBackground = true;
			worker.Start();
		}

		private void Run()
		{
			try
			{
				ProcessStartInfo info = new ProcessStartInfo(FileName, Arguments);
				info.UseShellExecute = false;
				info.CreateNoWindow = true;
				info.RedirectStandardOutput = true;
				info.RedirectStandardError = true;
				using (Process process = Process.Start(info))
				{
					Thread errReader = new Thread(delegate() { ReadLines(process.StandardError, false); });
					errReader.IsBackground = true;
					errReader.Start();
					ReadLines(process.StandardOutput, true);
					errReader.Join();
					process.WaitForExit();
				}
			}
			catch (Exception e)
			{
				// a program that cannot be started is told like its own error output
				Hand(false, FileName + ": " + e.Message);
			}
			myIsDone = true;
		}

		private void ReadLines(StreamReader aReader, bool aStdOut)
		{
			string line;
			while ((line = aReader.ReadLine()) != null)
				Hand(aStdOut, line);
		}

		private void Hand(bool aStdOut, string aLine)
		{
			DataReceivedHandler handler = aStdOut ? StdOutReceived : StdErrReceived;
			if (handler == null)
				return;
			// a form started in its constructor has no window yet to take the lines
			Control form = myTarget as Control;
			while (form != null && !form.IsHandleCreated && !form.IsDisposed)
				Thread.Sleep(50);
			try
			{
				myTarget.BeginInvoke(handler, new object[] { this, new DataReceivedEventArgs(aLine) });
			}
			catch (Exception)
			{
				// the form is closed: nobody reads the line
			}
		}
	}
}
