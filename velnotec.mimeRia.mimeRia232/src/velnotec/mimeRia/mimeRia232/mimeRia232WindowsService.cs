using System;
using System.Diagnostics;
using System.ServiceProcess;

using static DriverController;


namespace velnotec.mimeRia.mimeRia232
{
    /// <summary>Driver control implementation for *mimeRia232* driver</summary>
    public class mimeRia232WindowsService
    {
        /// <summary>
        /// Upper bound for each start or stop wait, passed to WaitForStatus as a TimeSpan of 0 h, 0
        /// min, 7 s.
        /// </summary>
        private const int START_STOP_TIMEOUT = 7; // seconds
        /// <summary>
        /// Matched against each service's display name, case-insensitively, not against the service
        /// key name.
        /// </summary>
        private const string SERVICE_NAME = "velnotec.mimeRia.mimeRia232.Service";

        /// <summary>Custom commands for Windows Service</summary>
        /// <remarks>
        /// Existing custom commands:<br></br>
        /// - TryStop 
        /// </remarks>
        public enum CustomCommand : Int32
        {
            #region DO NOT DELETE!!! Custom commands values should be always
            /// <summary>
            /// try to stop windows service
            /// </summary>
            TryStop = 200,
            #endregion
        }

        /// <summary>
        /// Returns Windows service name
        /// </summary>
        public static string Name { get { return SERVICE_NAME; } }

        /// <summary>
        /// Returns the operating state of the Windows service
        /// </summary>
        /// <param name="throwException">thow exception if service is not found</param>
        /// <returns></returns>
        public static bool IsRunning(bool throwException)
        {
            ServiceController sc = Find(SERVICE_NAME, throwException);
            if (sc == null) return false;

            if (sc.Status == ServiceControllerStatus.Running) return true;
            return false;
        }

        /// <summary>
        /// Oznamuje, zda je sluzba nainstalovana
        /// </summary>
        /// <returns>true je-li nainstalovana</returns>
        public static bool IsInstalled()
        {
            if (Find(SERVICE_NAME, false) == null) return false;
            return true;
        }

        /// <summary>
        /// Starts Windows service
        /// </summary>
        /// <returns>true on success</returns>
        /// <exception cref="mimeRia232ServiceNotFoundException">Service is not installed</exception>
        /// <exception cref="mimeRia232ServiceInUseException">Service did not respond in time (started in last few seconds)</exception>
        internal static Boolean Start() { return Start(true); }

        /// <summary>
        /// Starts Windows service
        /// </summary>
        /// <param name="noWait">true sluzbu spusti a neceka na odezvu</param>
        /// <returns>true on success</returns>
        /// <exception cref="mimeRia232ServiceNotFoundException">Service is not installed</exception>
        /// <exception cref="mimeRia232ServiceInUseException">Service did not respond in time (started in last few seconds)</exception>
        internal static Boolean Start(Boolean noWait)
        {
            Trace.WriteLine(String.Format("Start the mimeRia service '{0}' (in max. {1} sec.)", SERVICE_NAME, START_STOP_TIMEOUT));

            ServiceController sc = Find(SERVICE_NAME);

            // Returns early when already running, because calling Start on a running service
            // throws.
            if (sc.Status == ServiceControllerStatus.Running) return true;

            sc.Start();

            // With noWait the result only means the start request was sent, not that the service
            // reached Running.
            if (noWait) return true;

            return Wait(sc, ServiceControllerStatus.Running);
        }

        /// <summary>
        /// Stop Windows service
        /// </summary>
        /// <remarks>Pokusi se windows sluzbu zastavit vlastni silou</remarks>
        /// <returns>true on success</returns>
        /// <exception cref="mimeRia232ServiceInUseException">Service did not respond in time (stopped in last few seconds)</exception>
        internal static Boolean Stop()
        {
            Trace.WriteLine(String.Format("Try to stop the mimeRia service '{0}' (in max. {1} sec.)", SERVICE_NAME, START_STOP_TIMEOUT));

            ServiceController sc = Find(SERVICE_NAME, false);
            // A missing service counts as stopped, so Stop never throws the not-found exception.
            if (sc == null) return true;

            if (sc.Status == ServiceControllerStatus.Stopped) return true;

            // Stop is requested through custom command 200 rather than ServiceController.Stop, so
            // the service itself decides whether it can stop.
            sc.ExecuteCommand((Int32)CustomCommand.TryStop);

            // A timeout here surfaces as mimeRia232ServiceInUseException, not as a false return.
            return Wait(sc, ServiceControllerStatus.Stopped);
        }

        private static Boolean Wait(ServiceController sc, ServiceControllerStatus state)
        {
            try
            {
                // WaitForStatus throws System.ServiceProcess.TimeoutException after the limit;
                // that is mapped to the in-use exception below.
                sc.WaitForStatus(state, new TimeSpan(0, 0, START_STOP_TIMEOUT));

                // Status is re-read after the wait; false only when the wait returned without the
                // state being reached.
                if (sc.Status != state)
                {
                    sc.Close();
                    return false;
                }
                sc.Close();
                return true;
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                throw new mimeRia232ServiceInUseException("The mimeRia service is in use.");
            }
        }

        private static ServiceController Find(String name)
        {
            return Find(name, true);
        }

        private static ServiceController Find(String name, Boolean throwException)
        {
            // Enumerates every installed service on each call, so each lookup costs a full service
            // scan.
            ServiceController[] list = ServiceController.GetServices();
            foreach (ServiceController sc in list)
            {
                if (name.ToUpper() == sc.DisplayName.ToUpper()) return sc;
            }
            // With throwException false, callers must handle a null return.
            if (throwException) throw new mimeRia232ServiceNotFoundException(String.Format("The mimeRia service '{0}' is not properly installed.", name));
            return null;
        }

    }

    public class mimeRia232ServiceNotFoundException : ApplicationException
    {
        public mimeRia232ServiceNotFoundException(String desc) : base(desc) { }
    }

    public class mimeRia232ServiceInUseException : ApplicationException
    {
        public mimeRia232ServiceInUseException(String desc) : base(desc) { }
    }
}
