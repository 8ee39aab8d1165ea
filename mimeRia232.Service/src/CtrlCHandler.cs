using System;
using System.Threading;

namespace velnotec
{
    class CtrlCHandler
    {
        // used to listen for CTRL+C
        static AutoResetEvent myEvent;

        public CtrlCHandler()
        {
			Console.TreatControlCAsInput = false;
            Console.CancelKeyPress += new ConsoleCancelEventHandler(ConsoleCancelEventHandler);
			// The event is static, so a second handler instance replaces it and only the latest
			// one is signalled.
			myEvent = new AutoResetEvent(false);
		}

		/// <summary>
		/// Blocks the current thread until an event is signaled.
		/// </summary>
		public void Wait()
		{
			myEvent.WaitOne();
		}

        // handles CTRL+C console exit
        protected static void ConsoleCancelEventHandler(object sender, ConsoleCancelEventArgs args)
        {
			// Cancelling keeps the process alive so Wait can return and shutdown runs normally.
			args.Cancel = true;
            myEvent.Set();
        }
    }
}
