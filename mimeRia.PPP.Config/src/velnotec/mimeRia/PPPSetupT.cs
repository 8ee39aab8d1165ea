/*
 * Describes the PPP-10 settings block byte for byte: sequential layout with Pack = 1 keeps fields
 * in declared order with no padding, so each field's offset is the sum of the sizes before it.
 */
namespace velnotec.mimeRia
{
	/// <summary>
	/// Класс хранящий структуру настроек для PPP-10
	/// </summary>
	[System.Runtime.InteropServices.StructLayout( System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1 )]
	public struct PPPSetupT
	{
		/// <summary>
		/// Метка последней записи в FLASH, которая указывает, была ли запись в память
		/// </summary>
		public ushort Magic;

		public UARTSetupT UART;

		public IPAddrT SubnetMask;

		public IPAddrT StaticRemoteIP;

		public IPAddrT GatewayIP;

		public byte HandShake;
		public byte UseDHCP;
		public byte UseModem;

		public ushort valMRU;
		public uint valACCM;

		public byte negMRU;
		public byte negACCM;
		public byte negPComp;
		public byte negACComp;
		public byte negMagic;

		public byte ModemTotalTimeout;
		public byte ModemIdleTimeout;

		/// <summary>
		/// Marshalled as exactly 61 inline bytes; the string property below reads and writes this
		/// array through Convert with a length of 61.
		/// </summary>
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 61)] 
		private byte[] myModemInitDialString;

		public string ModemInitDialString 
		{
			get { return Convert.ToString( myModemInitDialString ); }
			set { myModemInitDialString = Convert.ToByte( value, 61 ); }
		}

		/// <summary>
		/// Five reserved bytes occupy the end of the layout.
		/// </summary>
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 5)] 
		public byte[] Reserve;
	}
}
