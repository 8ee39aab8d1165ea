/*
 * Holds the service's shared status: an active flag, online and lost-connection flags, and four
 * byte counters for the serial (COM) and UDP sides, one per direction. Setting Online raises
 * OnOnlineStatusChanged before the new value is stored, so a handler that reads Online still sees
 * the old value. TestConfig carries a single test flag, LineStatus.
 */
using System.Runtime.CompilerServices;

namespace velnotec.mimeRia.mimeRia232.Service
{
	/// <summary>
	/// The implementation of a status information for the mimeRia232 service
	/// </summary>
	public class StatusInformation
	{
		private	bool	active;
		private volatile	bool	online;
		private volatile	bool	lostconn;
		/// <summary>
		/// Plain ulong totals with no locking of their own; Driver.SendData adds to TxCOM, and
		/// InitCounter sets all four back to zero.
		/// </summary>
		private	ulong	rxCOM;
		private	ulong	txCOM;
		private	ulong	rxUDP;
		private	ulong	txUDP;

		public		ulong	RxCOM
		{
			get { return rxCOM; }
			set { rxCOM = value; }
		}
		public		ulong	TxCOM
		{
			get { return txCOM; }
			set { txCOM = value; }
		}

		public		ulong	RxUDP
		{
			get { return rxUDP; }
			set { rxUDP = value; }
		}
		public		ulong	TxUDP
		{
			get { return txUDP; }
			set { txUDP = value; }
		}

		public	bool	IsActive
		{	get { return active; }
			set { active = value; }
		}
		public	bool	LostConnection
		{	get { return lostconn; }
			set { lostconn = value; }
		}
		public	bool	Online
		{	get { return online; }
			// Assigning the current value again fires nothing, and with no subscriber the value is
			// simply stored.
			set { if (online != value && OnOnlineStatusChanged != null) OnOnlineStatusChanged(value); online = value; }
		}
		
		public delegate void OnOnlineStatusChangedDelegate( bool isOnline );
		public event OnOnlineStatusChangedDelegate OnOnlineStatusChanged;

		#region METHODS

		public	void	InitCounter()
		{
			rxCOM = txCOM = rxUDP = txUDP = 0; // init all byte counters
		}

		#endregion
	}
	
/*-------------------------------------------------------------------------
 *  TestConfig.cs
 *  Task: TestConfig class for mimeRia232 Service/Driver
 *-----------------------------------------------------------------------*/
public class TestConfig
{   public	TestConfig()
	{
	}

	public	bool	LineStatus = false;
}

} // namespace velnotec.mimeRia...
