using System;

namespace velnotec
{
	//
	// This class defines a safe timer for multithreading application.
	// the OnElapsed event will wait until the timer object is stoped.
	//
	// The C# reference say's,
	//
	// "On a single-processor computer, a thread is executed for a time interval called a time slice before Windows switches to another thread. 
	// ....
	// ....more As a result, the thread hardly ever exits within that time slice, and this behavior is expected." - from 3.2.4.2 Interrupting the Timer (Page 14 of 28)
	// http://www.microsoft.com/msdn/training/SupplementaryCurric/WebforumsSS10/2_timer.doc
	//

	using System;
	using System.Timers; 
	using System.Runtime.InteropServices; 

	/// <summary>
	/// Wraps System.Timers.Timer. Elapsed and Stop share one lock, so once Stop returns no
	/// OnElapsed is running, and a tick already queued sees Enabled false and does nothing.
	/// </summary>
	[ComVisible(false)] 
	public class SafeTimer
	{
		#region .ctors

		public SafeTimer(string Name, double Interval)
		{
			Init(Name, Interval);
		}

		public SafeTimer(string Name, double Interval, bool holdOn)
		{
			myHoldOn = holdOn;
			Init(Name, Interval);
		}

		#endregion

		/// <summary>
		///  Restart Interval
		/// </summary>
		public void Restart()
		{
			// A stopped timer stays stopped. Stop then Start makes the next tick a full interval
			// away.
			if (myTimer.Enabled)
			{
				Stop();
				Start();
			}
		}
		/// <summary>
		///  Start Interval Timer
		/// </summary>
		public void Start()
		{
			// Start takes no lock, so it does not wait for a running handler.
			myTimer.Start();
		}
		/// <summary>
		/// Stop Interval Timer
		/// </summary>
		public void Stop()
		{
			lock (mySyncLock)
			{
				myTimer.Stop();
			}
		}

		/// <summary>
		/// Hold Timer On, (after one event fired, restart timer again after OnElapsed event delegates immediately)
		/// </summary>
		public bool HoldOn { set { myHoldOn = value; } }
		/// <summary>
		/// Enable Trace Messages
		/// </summary>
		public bool TraceOn { set { myTraceOn = value; } }


		/// <summary>
		/// Interval Timer Event Handler
		/// multithreaded, sync execution of delegate
		/// </summary>
		/// <param name="Sender">the SafeTimer Object itself. Do not use the object sender here, it is the system timer object!</param>
		public delegate void OnElapsedDelegate(SafeTimer Sender);
		public event OnElapsedDelegate OnElapsed;
        

		private void Init(string Name, double Interval)
		{
			// A null Name keeps the default "SafeTimer".
			if (Name != null) myName = Name;
			mySyncLock = new object();
			myTimer = new Timer();
			// Elapsed is raised on pool threads and can overlap. The lock runs the handlers one at
			// a time.
			myTimer.AutoReset = true;
			// The interval is in milliseconds. The trace divides it by 1000 to show seconds.
			myTimer.Interval = Interval;
			myTimer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
		}

		private void Timer_Elapsed(Object sender, ElapsedEventArgs args) 
		{
			lock (mySyncLock)
			{
				if (myTraceOn)
					System.Diagnostics.Trace.WriteLine(String.Format("velnotec.SafeTimer::{0} ({1} sec.) at {2}{3}",
                        myName, myTimer.Interval / 1000.0, args.SignalTime.ToString(), 
                        myTimer.Enabled ? "" : " >>> timer already stopped, do nothing"));

				if (myTimer.Enabled)
				{
					// With HoldOn the interval counts from the end of the handler, so ticks do not
					// queue behind a slow handler. A Stop made inside the handler is undone by the
					// restart below.
					if (myHoldOn) myTimer.Stop();

					if (OnElapsed != null) OnElapsed(this);

					if (myHoldOn) myTimer.Start();
				}
			}
		}

		#region private variables

		Timer myTimer;
		object mySyncLock;
        bool myHoldOn = false;
        bool myTraceOn = false;
        string myName = "SafeTimer";

		#endregion
	}
}
