/*
 * Drives the mimeRia232 serial link. Open sets the port to 115200 baud, 8 data bits, no parity and
 * one stop bit, then creates a full-size receive paket. OnRxChar gets each received byte, drops
 * bytes that cannot start a paket, and collects the rest into myRxPaket until the length in its
 * header is reached. The complete paket is then passed by reference to OnDriverCommand, echoed
 * back by Respond, and reset. The static Send helpers build command, little-endian length and data
 * packets, and every transmit path shares one static lock, so packets sent through these methods
 * do not interleave.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

using log4net;

using velnotec.mimeRia.mimeRia232.DriverCommand;
using velnotec.mimeRia.mimeRia232.Service;

namespace velnotec.mimeRia.mimeRia232
{
/*-------------------------------------------------------------------------
 *  Module:   driver.cs
 *  Task:     Driver class for mimeRia232-service
 *-----------------------------------------------------------------------*/

public class Driver : velnotec.SerialPort.CommBase
{
    /// <summary>
    /// Static, so it serializes sends across every Driver instance, not only those on one port.
    /// </summary>
    private static object myTXLock = new object(); // monitor object for synchronize TX

    private static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Log levels are read once when the type initializes, so later configuration changes are not
    /// picked up.
    /// </summary>
    private static bool logOnDbg = log.IsDebugEnabled;
    private static bool logOnInfo = log.IsInfoEnabled;
    private static bool logOnErr = log.IsErrorEnabled;

    /// <summary>
    /// These stay null unless the constructor finds the named loggers, and the matching On flags
    /// guard every use.
    /// </summary>
    private static ILog logData = null;
    private static bool logDataOnInfo = false;

    private static ILog logDataBase = null;
    private static bool logDataBaseOnInfo = false;


	public	static int	SendModemStatus( Driver myDriver, uint modemStatus )
	{
		lock(myTXLock)
		{
			// The four data bytes come from BitConverter, which uses the host's byte order
			// (little-endian on typical hosts).
			GenericPaket myPaket = new GenericPaket(4);
			myPaket.Command              = Command.GetModemStatus;
			myPaket.InformationAsLength  = 4;
			myPaket.DataAppend( BitConverter.GetBytes(modemStatus) );
			myDriver.Send(myPaket.Buffer);
			if (logOnDbg) log.Debug(myPaket.LogPaket( myDriver.myComSettings.port + ": TX" ));
		}
		return 0;
	}
	public	static int	SendLineStatus( Driver myDriver, uint lineStatus )
	{
		lock(myTXLock)
		{
			GenericPaket myPaket = new GenericPaket(4);
			myPaket.Command              = Command.GetLineStatus;
			myPaket.InformationAsLength  = 4;
			myPaket.DataAppend( BitConverter.GetBytes(lineStatus) );
			myDriver.Send(myPaket.Buffer);
			if (logOnDbg) log.Debug(myPaket.LogPaket( myDriver.myComSettings.port + ": TX" ));
		}
		return 0;
	}
	public	static int	SendProperties( Driver myDriver, byte[] props )
	{
		lock(myTXLock)
		{
			// A props array longer than DataMax makes the Paket constructor throw before anything
			// is sent.
			GenericPaket myPaket = new GenericPaket(props.Length);
			myPaket.Command              = Command.GetProperties;
			myPaket.InformationAsLength  = props.Length;
			myPaket.DataAppend( props );
			myDriver.Send(myPaket.Buffer);
			if (logOnDbg) log.Debug(myPaket.LogPaket( myDriver.myComSettings.port + ": TX" ));
		}
		return 0;
	}
	public	static int	SendData( byte[] buf, Driver myDriver, StatusInformation myInfo )
	{
		lock(myTXLock)
		{
			int  sendPakets = 0;
			int  sentBytes  = 0;
			// Example: 70000 bytes go out as one paket of 65535 bytes and one of 4465, each with
			// command Read and its own length in the header. An empty buf sends nothing and
			// returns 0.
			while (sentBytes < buf.Length)
			{
				int currLen = buf.Length - sentBytes; // bytes to send
				if (currLen > Paket.DataMax) currLen = Paket.DataMax; // max package size
				ReadPaket myPaket = new ReadPaket(currLen);
				// ReadPaket.DataAppend sets command Read and the header length before it copies,
				// and it returns currLen.
				sentBytes += myPaket.DataAppend( buf, sentBytes, currLen );
				myDriver.Send(myPaket.Buffer);	sendPakets++;
			}
			myInfo.TxCOM	+= (ulong)sentBytes;
			if (logOnDbg) log.DebugFormat("{0} <- data[{1}] ... {2} bytes in {3} package(s), received total={4}",
											myDriver.myComSettings.port, buf.Length, sentBytes, sendPakets, myInfo.TxCOM.ToString());
			return sentBytes;
		}
	}
	public	void Respond()
	{	byte[] buf;
		lock(myTXLock)
		{   buf = new byte[Paket.HeaderLen + myRxPaket.DataLength];
			Array.Copy( myRxPaket.Buffer, 0, buf, 0, buf.Length);
			Send(buf);
			if (logOnDbg) log.Debug(myRxPaket.LogPaket( myComSettings.port + ": TX" ) + " sent total=" + myInfo.RxCOM );
		}
	}
  #region Logging

private void DebugLog(string msg)
{
    // Raw received bytes go to the RXData.Driver logger, one hex pair per call, when that logger
    // exists and has Info enabled.
    if (logDataOnInfo) logData.Info(msg);
}
protected override void OnDebugLog(string msg)
{
    if (logDataBaseOnInfo) logDataBase.Info(msg);
}
protected override void OnStatusChange(ModemStatus mask, ModemStatus state)
{
    if (logOnDbg) log.DebugFormat(myComSettings.port + ": modem status changed to CTS={0} DSR={1}, RLSD={2} RING={3} [CTS {4}, DSR {5}, RLSD {6}, RING {7}]",
                                        (state.cts ? "1" : "0"), (state.dsr ? "1" : "0"), (state.rlsd ? "1" : "0"), (state.ring ? "1" : "0"),
                                        (mask.cts ? "on" : "off"), (mask.dsr ? "on" : "off"), (mask.rlsd ? "on" : "off"), (mask.ring ? "on" : "off"));
}
#endregion


#region EVENTS

//********************************* EVENT HANDLING *********************************

// hook up a DriverCommand handler

public delegate void	OnDriverCommandDelegate(ref GenericPaket paket);
/// <summary>
/// Raised with a reference to the completed receive paket; a handler may change its contents before
/// Respond echoes it.
/// </summary>
public event OnDriverCommandDelegate OnDriverCommand;

// hook up an error handler (DeviceErrorException)

public delegate void	OnDriverErrorDelegate( Driver Sender, Exception TheException );
public event OnDriverErrorDelegate OnError;

protected override void OnRxException(Exception ex)
{
     // Passes exceptions the base class reports from the receive side on to OnError; if nobody has
     // subscribed, they go no further.
     if (OnError != null) OnError(this, ex);
}

// END: events

  #endregion

private CommBaseSettings myComSettings;
/// <summary>
/// Created in Open and set to null in BeforeClose; OnRxChar and Respond both read it.
/// </summary>
private GenericPaket myRxPaket;

public Driver( string port, ref StatusInformation info )
{
	myComSettings			= new CommBaseSettings();
	myComSettings.port		= port;
	myComSettings.baudRate	= 115200; // 115.2 KBaud for mimeRia232
	myComSettings.dataBits	= 8; // 8 databits
	myComSettings.parity	= Parity.none; // no parity
	myComSettings.stopBits	= StopBits.one; // one stop bit
	myInfo					= info;

	// The optional loggers are fetched only when configured. They are static fields, so the most
	// recently constructed Driver sets them for every instance.
	if (LogManager.Exists("RXData.Driver") != null) {
		logData = LogManager.GetLogger( "RXData.Driver" );
		logDataOnInfo = logData.IsInfoEnabled;
	}
	if (LogManager.Exists("RXData.SerialPort") != null) {
		logDataBase = LogManager.GetLogger( "RXData.SerialPort" );
		logDataBaseOnInfo = logDataBase.IsInfoEnabled;
	}
}
public void Open()
{
	if (logOnDbg) log.DebugFormat("try to open {0} with {1} baud, {2} databits, parity {3}, {4} stopbits", 
										myComSettings.port, myComSettings.baudRate, myComSettings.dataBits, myComSettings.parity, myComSettings.stopBits);
	// A full-size buffer, so any length the header announces fits; it exists before the port's
	// receive thread starts. Open returning false means the port could not be opened.
	myRxPaket = new GenericPaket();
	if (!Open(myComSettings))
		throw new DriverException( myComSettings.port + ": port is already opened, access denied" );	
	Flush();
}
protected override void BeforeClose(bool error) 
{
	myRxPaket = null;
}
private StatusInformation myInfo;

protected override void OnRxChar( byte ch )
{
	try
	{
		DebugLog( string.Format("{0:X2} ",ch) );
		// While the paket is empty, any byte not defined in Command is dropped, so reception
		// resynchronizes on the next valid command byte. Once a paket has started, every byte is
		// accepted.
		if (myRxPaket.IsEmpty && !Paket.IsCommand(ch)) 
		{// wrong paket start character
			if (logOnErr) log.ErrorFormat("{0}: Received invalid command 0x{1:X2} -> discard ...", this.myComSettings.port, ch);
			return; // discard character
		}
		// The third byte sets the expected data length from the header. Length bytes 04 00 mean 4
		// data bytes, so the paket completes after 7 bytes, while 00 00 completes it at 3.
		myRxPaket.Insert(ch); // store character
		if (myRxPaket.IsComplete)
		{
			bool fire = false;
			if (logOnDbg) log.Debug( myRxPaket.LogPaket( myComSettings.port + ": RX" ) );
			if (OnDriverCommand != null) OnDriverCommand(ref myRxPaket);
			// Respond must run after the handler and before Init, because it copies from
			// myRxPaket.
			Respond(); // echo the paket as acknowledge to the service


			Test_OnRxChar_Exception_Fire(ref fire);
			myRxPaket.Init(); // prepare for the next paket
			DebugLog( "\r\n" );
		}
	}
	catch (Exception ex)
	{	myRxPaket.Init(); // discard
		// The paket was reset first, so the next byte starts a fresh paket. The exception is then
		// rethrown to the caller.
		if (logOnErr) log.Error("OnRxChar:: " + ex.Message + "\n" + ex);

		throw ex;
	}
}

private bool Test_OnRxChar_Exception(ref GenericPaket paket)
{
	if (paket.Command == Command.Write)
	{
		byte[] data = paket.Data( );
		if (data != null && data.Length >= 1 && data[0] == 'Q')
			return true;
	}
	return false;
}

private void Test_OnRxChar_Exception_Fire(ref bool shouldFire)
{
	if (shouldFire) throw new System.Exception("TEST EXCEPTION - 'Q' received");
}

}

/*-------------------------------------------------------------------------
 *  DriverLock.cs
 *  Task: DriverLock class for synchronize DeCoDe, ...
 *-----------------------------------------------------------------------*/

[ComVisible(false)] public class DriverLock
{
/// <summary>
/// ReaderWriterLock is thread-affine, so Acquire and Release act on the writer lock of the calling
/// thread.
/// </summary>
private System.Threading.ReaderWriterLock myLock;

	public DriverLock()
	{
		this.myLock = new System.Threading.ReaderWriterLock();

	}
	public void Acquire()
	{
		// A thread that already holds the lock returns without nesting, so a single Release frees
		// it.
		if (myLock.IsWriterLockHeld) return;
		// try to get a lock  (infinite time-out in ms)
		this.myLock.AcquireWriterLock(-1);
	}

	public void Release()
	{
		// this function (in a client, for instance) needs a release in an exeption handler for safety
		if (!myLock.IsWriterLockHeld) return;
		// ReleaseLock drops the thread's lock completely, however many times it was taken.
		myLock.ReleaseLock();
	}
}

/*-------------------------------------------------------------------------
 *  Exceptions
 *  Task: Device exceptions
 *-----------------------------------------------------------------------*/

public class DriverException : System.ApplicationException
{
	/// <summary>
	/// Open throws this when the port cannot be opened.
	/// </summary>
	public DriverException( string desc ) : base( desc )
	{
	}
}

}
