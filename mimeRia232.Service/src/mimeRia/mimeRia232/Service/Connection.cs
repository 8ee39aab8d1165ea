/*
 * Connects one configured device entry to a driver object and a device object and relays traffic
 * between them. Open builds the driver for the entry's COM port, subscribes to its error and
 * command events, then creates the device variant chosen by configuration and subscribes to its
 * events. Commands coming from the driver are handled in myDriver_OnDriverCommand, which reads or
 * writes the shared packet against the device. Device events such as serial data, modem status and
 * line status are passed to the driver's static send methods through asynchronous delegate calls,
 * and the completion callbacks report failures to the server. The connection events update the
 * flags in myInfo, and lock(this) keeps Close and DriverRestart from working on myDriver at the
 * same moment.
 */
using System;
using System.ServiceProcess;
using System.Text;
using System.Runtime.Remoting.Messaging;
using velnotec.Debug;
using log4net;

namespace velnotec.mimeRia.mimeRia232.Service
{
    /// <summary>
    /// Helper class to encapsulate class Device and Driver in class
    /// Connection
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    internal class Connection
    {
		/// <summary>
		/// The logger is named after this class. The level flags below are read once, when the type
		/// is initialized, so a log level changed later at runtime does not alter which guarded log
		/// calls run.
		/// </summary>
		static readonly ILog log = LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );
		static readonly bool logOnDbg = log.IsDebugEnabled;
		static readonly bool logOnInfo = log.IsInfoEnabled;
		static readonly bool logOnWarn = log.IsWarnEnabled;
		static readonly bool logOnErr = log.IsErrorEnabled;
		static readonly bool logOnFatal = log.IsFatalEnabled;

        // Delegates (for asynchronous communication)
        public delegate int AsyncDriverRestart(Driver Sender, Exception TheException);
        /// <summary>
        /// Each delegate's signature matches a static Driver send method, so that method can run
        /// through BeginInvoke and its result or exception can be collected with EndInvoke in the
        /// matching callback.
        /// </summary>
        public delegate int AsyncDriverSendData(byte[] Data, Driver myDriver, StatusInformation myInfo);
        public delegate int AsyncDriverSendLineStatus(Driver myDriver, UInt32 LineStatus);
        public delegate int AsyncDriverSendModemStatus(Driver myDriver, UInt32 ModemStatus);
        public delegate int AsyncDriverSendProperties(Driver myDriver, byte[] Properties);

        // Instanzvariablen
        private DeviceListDevice myConfig;
        /// <summary>
        /// myServer supplies configuration (Conf) and receives error and event reports. myInfo is
        /// the status object handed to both the driver and the device when they are created.
        /// </summary>
        private mimeRia232Server myServer;
        private StatusInformation myInfo;
        private Driver myDriver;
        private Device myDevice;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="server">server</param>
        /// <param name="config">configuration settings</param>
        public Connection(DeviceListDevice config, ref StatusInformation info, mimeRia232Server server)
        {
            myConfig = config;
            myServer = server;
			myInfo = info;
        }

        /// <summary>
        /// Open the driver connection and create Device
        /// </summary>
        public bool Open()
        {
            // The checks run in this order: a null COMPort or a null or empty ipAddr throws, while
            // an empty COMPort only returns false. For example, COMPort "" with ipAddr set gives
            // false and creates no driver or device.
            if (myConfig.COMPort == null || myConfig.ipAddr == null || myConfig.ipAddr == "")
                throw new DeviceConfigurationException("The device configuration COMPort/ipAddr is not valid.");
            if (myConfig.COMPort == "")
                return false;
            // The driver name is PortConfig.COMPortPrefix followed by the configured port. The
            // error and command handlers are attached only after Open returns.
            myDriver = new Driver(PortConfig.COMPortPrefix + myConfig.COMPort, ref myInfo);
            myDriver.Open();
            myDriver.OnError += new Driver.OnDriverErrorDelegate(myDriver_OnError);
            myDriver.OnDriverCommand += new Driver.OnDriverCommandDelegate(myDriver_OnDriverCommand);
            // RunVirtualHW takes precedence over TransparentMode. Otherwise TransparentMode 1
            // selects Device, and any other value selects DeviceCompatibilityMode.
            if (myServer.Conf.RunVirtualHW)
            {
                myDevice = new DeviceVirtualHW(myConfig, ref myInfo);
            }
            else if (myConfig.TransparentMode == 1)
            {
                myDevice = new Device(myConfig, ref myInfo);
            }
            else
            {
                myDevice = new DeviceCompatibilityMode(myConfig, ref myInfo);
            }
            myDevice.OnConnect += new Device.OnConnectDelegate(myDevice_OnConnect);
            myDevice.OnDisconnect += new Device.OnDisconnectDelegate(myDevice_OnDisconnect);
            myDevice.OnReconnect += new Device.OnReconnectDelegate(myDevice_OnReconnect);
            myDevice.OnLostConnection += new Device.OnLostConnectionDelegate(myDevice_OnLostConnection);
            myDevice.OnError += new Device.OnErrorDelegate(myDevice_OnError);
            myDevice.OnSerialData += new Device.OnSerialDataDelegate(myDevice_OnSerialData);
            myDevice.OnModemStatusChanged += new Device.OnModemStatusChangedDelegate(myDevice_OnModemStatusChanged);
            myDevice.OnLineStatusChanged += new Device.OnLineStatusChangedDelegate(myDevice_OnLineStatusChanged);
            // The line-status test flag depends only on TransparentMode, so it is also set on a
            // virtual device when TransparentMode is 1.
            if (myServer.Conf.RunLineStatusTest && myConfig.TransparentMode == 1) myDevice.TestLineStatus = true;
            return true;
        }

        /// <summary>
        /// Close the driver connection and destroy device connection
        /// </summary>
        public void Close()
        {
            // The device is closed and its handlers removed first, so no further device events are
            // forwarded to a driver that is about to close.
            if (myDevice != null)
            {
                myDevice.Close();
                myDevice.OnConnect -= new Device.OnConnectDelegate(myDevice_OnConnect);
                myDevice.OnDisconnect -= new Device.OnDisconnectDelegate(myDevice_OnDisconnect);
                myDevice.OnReconnect -= new Device.OnReconnectDelegate(myDevice_OnReconnect);
                myDevice.OnLostConnection -= new Device.OnLostConnectionDelegate(myDevice_OnLostConnection);
                myDevice.OnError -= new Device.OnErrorDelegate(myDevice_OnError);
                myDevice.OnSerialData -= new Device.OnSerialDataDelegate(myDevice_OnSerialData);
                myDevice.OnModemStatusChanged -= new Device.OnModemStatusChangedDelegate(myDevice_OnModemStatusChanged);
                myDevice.OnLineStatusChanged -= new Device.OnLineStatusChangedDelegate(myDevice_OnLineStatusChanged);
            }
            // Under the lock of DriverRestart, so a restart running meanwhile does not reopen the
            // driver closed here.
            lock (this)
            {
                if (myDriver != null)
                {
                    myDriver.OnDriverCommand -= new Driver.OnDriverCommandDelegate(myDriver_OnDriverCommand);
                    myDriver.OnError -= new Driver.OnDriverErrorDelegate(myDriver_OnError);
                    myDriver.Close();
                }
                // Both references are cleared, so calling Close again skips both blocks.
                // DriverRestart also sees the change and will not reopen the driver.
                myDriver = null;
                myDevice = null;
            }
        }

        /// <summary>
        /// OnError Event wrapper from Device class:
        /// Forward event to mimeRia232Server class.
        /// </summary>
        /// <param name="Sender">device object</param>
        /// <param name="TheException">exception</param>
        private void myDevice_OnError(Device Sender, Exception TheException)
        {
			// Device errors are prefixed with the IP address, while driver messages use the COM
			// port. The false argument is passed the same way in every ProcessException call in
			// this class.
			myServer.ProcessException(new Exception(myConfig.ipAddr + ": " + TheException.Message), false);
        }

        /// <summary>
        /// OnError Event wrapper from driver:
        /// Restart driver connection, ignore fail because it must work
        /// </summary>
        /// <param name="Sender">driver object</param>
        /// <param name="TheException">exception</param>
        private void myDriver_OnError(Driver Sender, System.Exception TheException)
        {
			// The restart runs through BeginInvoke instead of inside the driver's error event.
			// OnDriverRestart collects its outcome.
			AsyncDriverRestart AsyncMethod = new AsyncDriverRestart(DriverRestart);
			AsyncMethod.BeginInvoke(Sender, TheException, new AsyncCallback(OnDriverRestart), null);
		}
		private int DriverRestart(Driver Sender, System.Exception TheException)
		{
			// The restart reason is reported before the lock is taken, so it is reported even if
			// Close has already run.
			myServer.ProcessException(new Exception(myConfig.COMPort + ": restart driver connection [Reason: " + TheException.Message +"]"), false);
			lock (this)
			{
				// Close ran meanwhile: the driver stays closed.
				if (myDriver != Sender) return 0;
				// The same Driver instance is closed and then reopened. Handlers stay attached
				// because the object does not change.
				myDriver.Close();
				myDriver.Open();
			}
			return 0;
		}
		private void OnDriverRestart(IAsyncResult ar)
		{
			// EndInvoke rethrows any exception thrown by DriverRestart, so failures from Close or
			// Open of the driver are reported here. Every asynchronous callback below follows this
			// same pattern.
			AsyncResult asyncResult = (AsyncResult)ar;
			try
			{
				AsyncDriverRestart invoker = (AsyncDriverRestart) asyncResult.AsyncDelegate;
				invoker.EndInvoke(ar);
			}
			catch (Exception e)
			{
				myServer.ProcessException(new Exception(myConfig.COMPort + ": Driver Restart failed.\n" + e), false);
			}
        }
        /// <summary>
        /// A message is logged only when recovering from a lost connection. If Online is still true
        /// the text says "reconnected", otherwise "opened after connection lost". Afterwards the
        /// connection counts as online and no longer lost.
        /// </summary>
        public void myDevice_OnConnect(Device Sender)
        {
            if (myInfo.LostConnection) myServer.EventLog(myConfig.ipAddr + ": " + myConfig.COMPort + (myInfo.Online ? " reconnected." : " opened after connection lost."), false);
            myInfo.LostConnection = false;
            myInfo.Online = true;
        }
        /// <summary>
        /// Online is cleared, but LostConnection is left as it is, so a later OnConnect can still
        /// log the recovery.
        /// </summary>
        public void myDevice_OnDisconnect(Device Sender)
        {
            if (myInfo.LostConnection) myServer.EventLog(myConfig.ipAddr + ": " + myConfig.COMPort + " disconnected while connection lost.", false);
			myInfo.Online = false;
        }
        /// <summary>
        /// Only LostConnection is cleared here, and the Online state is left unchanged.
        /// </summary>
        public void myDevice_OnReconnect(Device Sender)
        {
            if (myInfo.LostConnection) myServer.EventLog(myConfig.ipAddr + ": reconnected.", false);
			myInfo.LostConnection = false;
        }
        /// <summary>
        /// A report is sent only on the change from not lost to lost. Repeated notices stay silent
        /// until OnConnect or OnReconnect clear the flag. A null reason is shown as "&lt;no
        /// reason&gt;".
        /// </summary>
        public void myDevice_OnLostConnection(Device Sender, string Reason)
        {
			if (!myInfo.LostConnection)
				myServer.ProcessException(new Exception(string.Format("{0}: lost connection [{1}]",myConfig.ipAddr, Reason==null?"<no reason>":Reason)), false);
            myInfo.LostConnection = true;
        }

        private void myDevice_OnModemStatusChanged(Device Sender, UInt32 ModemStatus)
        {
            // Modem status is passed on asynchronously. The value of myDriver at this moment is
            // handed to the static Driver.SendModemStatus.
            AsyncDriverSendModemStatus AsyncMethod = new AsyncDriverSendModemStatus(Driver.SendModemStatus);
            AsyncMethod.BeginInvoke(myDriver, ModemStatus, new AsyncCallback(OnDriverModemStatus), null);
        }
        private void OnDriverModemStatus(IAsyncResult ar)
        {
            AsyncResult asyncResult = (AsyncResult)ar;
            try
            {
                AsyncDriverSendModemStatus invoker = (AsyncDriverSendModemStatus)asyncResult.AsyncDelegate;
                invoker.EndInvoke(ar);
            }
            catch (Exception e)
            {
				myServer.ProcessException(new Exception(myConfig.COMPort + ": TX ERROR (ModemStatus).\n" + e), false);
            }
        }
        private void myDevice_OnLineStatusChanged(Device Sender, UInt32 LineStatus)
        {
            // Line status follows the same asynchronous path as modem status. Its errors are
            // reported with the LineStatus tag.
            AsyncDriverSendLineStatus AsyncMethod = new AsyncDriverSendLineStatus(Driver.SendLineStatus);
            AsyncMethod.BeginInvoke(myDriver, LineStatus, new AsyncCallback(OnDriverLineStatus), null);
        }
        private void OnDriverLineStatus(IAsyncResult ar)
        {
            AsyncResult asyncResult = (AsyncResult)ar;
            try
            {
                AsyncDriverSendLineStatus invoker = (AsyncDriverSendLineStatus)asyncResult.AsyncDelegate;
                invoker.EndInvoke(ar);
            }
            catch (Exception e)
            {
				myServer.ProcessException(new Exception(myConfig.COMPort + ": TX ERROR (LineStatus).\n" + e), false);
            }
        }

        private void SendProperties(Byte[] Properties)
        {
            // Property bytes are sent with the same asynchronous pattern. Errors are reported with
            // the Properties tag.
            AsyncDriverSendProperties AsyncMethod = new AsyncDriverSendProperties(Driver.SendProperties);
            AsyncMethod.BeginInvoke(myDriver, Properties, new AsyncCallback(OnDriverProperties), null);
        }
        private void OnDriverProperties(IAsyncResult ar)
        {
            AsyncResult asyncResult = (AsyncResult)ar;
            try
            {
                AsyncDriverSendProperties invoker = (AsyncDriverSendProperties)asyncResult.AsyncDelegate;
                invoker.EndInvoke(ar);
            }
            catch (Exception e)
            {
				myServer.ProcessException(new Exception(myConfig.COMPort + ": TX ERROR (Properties).\n" + e), false);
            }
        }

        private void myDevice_OnSerialData(Device Sender, Byte[] Data)
        {
			AsyncDriverSendData AsyncMethod = new AsyncDriverSendData(Driver.SendData);
			IAsyncResult asyncResult = AsyncMethod.BeginInvoke(Data, myDriver, myInfo, new AsyncCallback(OnDriverSendData), null);
			// Waiting on AsyncWaitHandle holds the device's calling thread until Driver.SendData
			// returns. Successive data blocks from that thread are therefore sent one after
			// another, not at the same time.
			asyncResult.AsyncWaitHandle.WaitOne();			
        }
        private void OnDriverSendData(IAsyncResult ar)
        {
            // bytesSent is assigned only when EndInvoke succeeds, so the error report always shows
            // bytesSent=0.
            Int32 bytesSent = 0;
            AsyncResult asyncResult = (AsyncResult)ar;
            try
            {
                AsyncDriverSendData invoker = (AsyncDriverSendData)asyncResult.AsyncDelegate;
                bytesSent = invoker.EndInvoke(ar);
            }
            catch (Exception e)
            {
				myServer.ProcessException(new Exception(String.Format("{0}: TX ERROR (Data), bytesSent={1}.\n{2}", myConfig.COMPort, bytesSent, e)), false);
            }
        }

        /// <summary>
        /// communacation between driver and mimeRia232
        /// </summary>
        /// <param name="paket">generic paket</param>
        private void myDriver_OnDriverCommand(ref DriverCommand.GenericPaket paket)
        {
            // Results go back through the packet passed by reference: a status in Information or
            // InformationAsLength, reply bytes appended with DataAppend, and DataLength set to 0
            // when no payload is returned. Set commands read their parameters from Buffer starting
            // at offset 3. Any exception is handled by the catch at the end.
            try
            {
                switch (paket.Command)
                {
                    case (DriverCommand.Command.Open):
                        // The counters are reset after each Open command, whether the device
                        // opened or not. The logged result is the Information value just set.
                        paket.Information = myDevice.Open() ? DriverCommand.Information.OK : DriverCommand.Information.Error;
						myInfo.InitCounter();
                        if (logOnInfo) log.InfoFormat("{0} *** open {1} {2} [{3}]", myConfig.COMPort, myConfig.ipAddr, paket.Information.ToString(), myDevice.GetType().ToString());
                        break;
                    case (DriverCommand.Command.Close):
                        if (logOnInfo) log.InfoFormat("{0} *** close {1} [num of bytes: COM TX={2} RX={3} - UDP TX={4} RX={5}]", myConfig.COMPort, myConfig.ipAddr, myInfo.TxCOM, myInfo.RxCOM, myInfo.TxUDP, myInfo.RxUDP);
                        // set DTR and RTS low
                        myDevice.RTS = 0u;
                        myDevice.DTR = 0u;
                        myDevice.Close();
                        paket.Information = DriverCommand.Information.OK;
                        break;
                    case (DriverCommand.Command.Write):
                        // RxCOM counts the bytes received from the driver side. The device's
                        // SendData result goes back as a length, and no payload is returned.
                        myInfo.RxCOM += (ulong)paket.DataLength;
                        paket.InformationAsLength = myDevice.SendData(paket.Data());
                        paket.DataLength = 0;
                        break;
                    case (DriverCommand.Command.GetBaudrate):
                        if (logOnInfo) log.InfoFormat("{0}: GetBaudrate: {1}", myConfig.COMPort, myDevice.Baudrate);
                        paket.DataAppend(BitConverter.GetBytes(myDevice.Baudrate));
                        break;
                    case (DriverCommand.Command.SetBaudrate):
                        // The baud rate is read as four bytes from offset 3. The accepted range is
                        // 2400 to 115200 inclusive: 9600 is stored, while 1200 throws and the
                        // catch turns it into Error.
                        UInt32 baudrate = BitConverter.ToUInt32(paket.Buffer, 3);
                        if (baudrate < 2400u || baudrate > 115200u)
                            throw new Exception(String.Format("mimeRia232 does not support baudrate {0}.", baudrate));
                        myDevice.Baudrate = baudrate;
                        paket.DataLength = 0;
                        if (logOnInfo) log.InfoFormat("{0}: SetBaudrate: {1}", myConfig.COMPort, myDevice.Baudrate);
                        break;
                    case (DriverCommand.Command.GetLineControl):
                        if (logOnInfo) log.InfoFormat("{0}: GetLineControl: {1},{2},{3}", myConfig.COMPort, myDevice.LineControl.Databits, myDevice.LineControl.Parity, myDevice.LineControl.Stopbits);
                        // The bytes are appended in the order stop bits, parity, data bits.
                        // SetLineControl passes Buffer[5], Buffer[4] and Buffer[3] to Setup in
                        // that order. The log adds a note for the case of 7 data bits with parity
                        // 0.
                        paket.DataAppend(myDevice.LineControl.Stopbits);
                        paket.DataAppend(myDevice.LineControl.Parity);
                        paket.DataAppend(myDevice.LineControl.Databits);
                        break;
                    case (DriverCommand.Command.SetLineControl):
                        myDevice.Setup(paket.Buffer[5], paket.Buffer[4], paket.Buffer[3]);
                        paket.DataLength = 0;
                        if (logOnInfo) log.InfoFormat("{0}: SetLineControl: {1},{2},{3}{4}", myConfig.COMPort, myDevice.LineControl.Databits, myDevice.LineControl.Parity, myDevice.LineControl.Stopbits, (myDevice.LineControl.Databits == 7 && myDevice.LineControl.Parity == 0) ? " - mimeRia232 does not support 7 databits and no parity" : "");
                        break;
                    case (DriverCommand.Command.GetHandflow):
                        // Four 4-byte values are returned. SetHandflow reads them back at offsets
                        // 3, 7, 11 and 15, the first two unsigned and the last two signed.
                        paket.DataAppend(BitConverter.GetBytes(myDevice.HandShake));
                        paket.DataAppend(BitConverter.GetBytes(myDevice.FlowReplace));
                        paket.DataAppend(BitConverter.GetBytes(myDevice.XonLimit));
                        paket.DataAppend(BitConverter.GetBytes(myDevice.XoffLimit));
                        break;
                    case (DriverCommand.Command.SetHandflow):
                        myDevice.SetupHandflow(BitConverter.ToUInt32(paket.Buffer, 3), BitConverter.ToUInt32(paket.Buffer, 7), BitConverter.ToInt32(paket.Buffer, 11), BitConverter.ToInt32(paket.Buffer, 15));
                        paket.DataLength = 0;
                        break;
                    case (DriverCommand.Command.GetChars):
                        // The six special characters are returned one byte each. SetChars reads
                        // them in the same order from Buffer[3] to Buffer[8].
                        paket.DataAppend(myDevice.EofChar);
                        paket.DataAppend(myDevice.ErrorChar);
                        paket.DataAppend(myDevice.BreakChar);
                        paket.DataAppend(myDevice.EventChar);
                        paket.DataAppend(myDevice.XonChar);
                        paket.DataAppend(myDevice.XoffChar);
                        break;
                    case (DriverCommand.Command.SetChars):
                        myDevice.EofChar = paket.Buffer[3];
                        myDevice.ErrorChar = paket.Buffer[4];
                        myDevice.BreakChar = paket.Buffer[5];
                        myDevice.EventChar = paket.Buffer[6];
                        myDevice.XonChar = paket.Buffer[7];
                        myDevice.XoffChar = paket.Buffer[8];
                        paket.DataLength = 0;
                        break;
                    case (DriverCommand.Command.GetModemControl):
                        if (logOnInfo) log.InfoFormat("{0}: GetModemControl: {1}", myConfig.COMPort, myDevice.ModemControl.MC);
                        paket.DataAppend(BitConverter.GetBytes(myDevice.ModemControl.MC));
                        break;
                    case (DriverCommand.Command.SetModemControl):
                        myDevice.SetupModemControl(paket.Buffer[3]);
                        paket.DataLength = 0;
                        break;
                    case (DriverCommand.Command.GetDtrRts):
                        // SERIAL_DTR_STATE 0x01, SERIAL_RTS_STATE 0x02.
                        paket.DataAppend(BitConverter.GetBytes(myDevice.DTR | myDevice.RTS << 1));
                        break;
                    case (DriverCommand.Command.SetDtr):
                        myDevice.DTR = 1u;
                        paket.Information = DriverCommand.Information.OK;
                        break;
                    case (DriverCommand.Command.ClearDtr):
                        myDevice.DTR = 0u;
                        paket.Information = DriverCommand.Information.OK;
                        break;
                    case (DriverCommand.Command.SetRts):
                        myDevice.RTS = 1u;
                        paket.Information = DriverCommand.Information.OK;
                        break;
                    case (DriverCommand.Command.ClearRts):
                        myDevice.RTS = 0u;
                        paket.Information = DriverCommand.Information.OK;
                        break;
                    // ResetDevice is acknowledged with OK without touching the device.
                    case (DriverCommand.Command.ResetDevice):
                        paket.Information = DriverCommand.Information.OK;
                        break;
                    case (DriverCommand.Command.ImmediateChar):
                        paket.InformationAsLength = myDevice.SendData(paket.Data());
                        paket.DataLength = 0;
                        break;
                    case (DriverCommand.Command.Purge):
                        // Purge only clears the payload and leaves Information as it was received.
                        paket.DataLength = 0;
                        break;
                    // These three commands are answered with NotSupported, and unknown commands
                    // get NotYetImplemented. Both return no data.
                    case (DriverCommand.Command.Read):
                    case (DriverCommand.Command.GetModemStatus):
                    case (DriverCommand.Command.GetProperties):
                        paket.Information = DriverCommand.Information.NotSupported;
                        paket.DataLength = 0;
                        break;
                    default:
                        paket.Information = DriverCommand.Information.NotYetImplemented;
                        paket.DataLength = 0;
                        break;
                }
            }
            catch (Exception e)
            {
				// The error is always logged. It is reported to the server only while online or
				// when the failing command was Open, so command failures while offline are not
				// reported to the server. The byte count in the message is the value before
				// DataLength is cleared.
				if (logOnErr) log.Error(e);
                if (myInfo.Online || paket.Command==DriverCommand.Command.Open) myServer.ProcessException(new Exception(myConfig.COMPort + ": Command \"" + paket.CommandToString + "\" [" + paket.DataLength + " bytes] failed for " + myConfig.ipAddr + ".\n" + e.Message), false);
                paket.Information = DriverCommand.Information.Error;
                paket.DataLength = 0;
            }
        }
    }
}
