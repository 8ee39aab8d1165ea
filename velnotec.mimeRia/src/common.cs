/*
 * Defines the wire vocabulary of a device protocol: enums of device types, error and status codes,
 * and command bytes, plus packed structs that give each message's exact byte layout. Every message
 * struct begins with a Command byte followed by a CommonVersion byte, so these two bytes always
 * sit at offsets 0 and 1. Pack=1 removes padding, so field offsets follow declaration order
 * exactly and multi-byte fields may sit unaligned. The marshaller writes those fields in host byte
 * order. Strings are ANSI and byte arrays are stored inline in fixed-width fields, so each struct
 * has a fixed marshalled size.
 */
using System;
using System.Runtime.InteropServices;

namespace velnotec.mimeRia
{
	// DeviceType
	public enum DeviceType_T : int
	{
		/// <summary>
		/// Values after 0 are implicit, so each entry's number is its position: mimeRia_PPP is 2,
		/// Terminal 14, Terminal2 24 and IO_Extension 26. Inserting or reordering entries renumbers
		/// every later one.
		/// </summary>
		mimeRia_232 = 0,
        mimeRia_Modem,
        mimeRia_PPP,
        mimeRia_PPPOE,
        Siemens_Modem,
        Siemens_Serial_Hub,
        mimeRia_TCP,
        mimeRia_SNTP,
		velnotec_Datalogger,
		mimeRia_IOBox,
        mimeRia_232_LowSpeed,
        BootLoader,
		mimeRia_Printer,
		mimeRia_Unused,
		Terminal,		// Display Terminal
        LinuxBox,
        LinuxBox_Termnetd,
		LinuxBox_232_USB,
		LinuxBox_Print_Server,
		LinuxBox_RS232_Transfer,
		mimeRia232_FastIO,
		LinuxBox_Super_Terminal,
		LinuxBox_Base26,
		Metering_Network,
		Terminal2,			// Display Terminal
		BAE_Printserver,
		IO_Extension,
	}

	// Errors
	public enum mimeRiaErrors
	{
		/// <summary>
		/// Numbering runs implicitly from 0, and the ERR_UNKNOWN_n entries fill gaps so that each
		/// suffix equals its value. For example, ERR_CAN2DB_CONFIGANALOG_TABLE_CORRUPT is 74,
		/// ERR_UNKNOWN_75 is 75 and ERR_INVALID_SOCKET lands on 85. Removing a filler shifts every
		/// later code. Status events such as PPP_LCP_UP share the same numbering.
		/// </summary>
		ERR_None = 0,
		ERR_UartDataWhileNoCTS,
		ERR_RXDBufferOverrun,
		ERR_TXDBufferOverrun,
		ERR_NICOverrun,
		ERR_SETUP_BAUD,
		ERR_SETUP_PARITY,
		ERR_SETUP_DATA,
		ERR_SETUP_TIMEOUT,
		ERR_UART_OVERRUN,
		ERR_UART_FRAME,
		ERR_UART_PARITY,
		ERR_INVALID_232MSG,
		ERR_ACCESS_DENIED,
		ERR_FATAL_TXD_RING_SYNC,
		ERR_FATAL_RXD_RING_SYNC,
		ERR_NO_RXD_RESPONSE,
		ERR_FIRMWARE_UPLOAD_CRC,
		ERR_NIC_INTERNAL,
		ERR_SETUP_STOPBITS,
		ERR_WATCHDOG,
		ERR_UDP_CRC,
		ERR_FRAME_TO_LONG,
		ERR_PPP_BUFFER_OVERRUN_ETH,
		ERR_PPP_BUFFER_OVERRUN_PPP,
		ERR_PPP_INVALID_MESSAGE,
		ERR_PPP_ECHO_TIMEOUT,
		ERR_BOOT,
		ERR_PPP_CRC,
		PPP_LCP_UP,
		PPP_LCP_DOWN,
		PPP_IPCP_UP,
		PPP_IPCP_DOWN,
		ERR_INVALID_CONFIG,
		ERR_WDT_TIMEOUT,
		ERR_NORMAL_POWER_UP,
		ERR_MCLR_FROM_SLEEP,
		ERR_BROWNOUT_RESTART,
		ERR_WRONGPASSWORD,
		SNTP_GOOD_DCF77_SIGNAL,
		SNTP_BAD_DCF77_SIGNAL,
		SNTP_GOOD_GPS_SIGNAL,
		SNTP_GPS_SIGNAL_MISSING,
		SNTP_CLOCK_SYNCHRONIZED,
		SNTP_CLOCK_NO_SYNCHRONIZED,
		ERR_PPPoE_RX_FRAME_TOLONG,
		ERR_PPPoE_CREATE_LONG_FRAME,
		ERR_PPPoE_RX_NO_UNICAST_ADDR,
		ERR_PPPoE_RX_NO_SERV_NAME,
		ERR_PPPoE_RX_INVALID_SERV_NAME,
		ERR_PPPoE_MODEM_DISCONNECTED,
		ERR_NIC_HALF_DUPLEX,
		ERR_NIC_FULL_DUPLEX,
		ERR_DALOG_CHANGE_PASSWORD,
		ERR_DALOG_CHANGE_SUBNETMASK,
		ERR_DALOG_CHANGE_GATEWAY,
		ERR_DALOG_SYSCONF,
		ERR_DALOG_NTP_RESTART,
		ERR_DALOG_NTP_READ_PARAM,
		ERR_DALOG_NTP_WRITE_PARAM,
		ERR_DALOG_DB_CONNECTION,
		ERR_DALOG_DB_READ_DIGITAL,
		ERR_DALOG_DB_WRITE_DIGITAL,
		ERR_DALOG_DB_READ_ANALOG,
		ERR_DALOG_DB_WRITE_ANALOG,
		ERR_CAN2DB_CAN_STOP,
		ERR_CAN2DB_CAN_INIT_STOP,
		ERR_CAN2DB_MYSQL_QUERY,
		ERR_CAN2DB_MYSQL_CONNECT,
		ERR_CAN2DB_MYSQL_DISCONNECT,
		ERR_CAN2DB_SHUTDOWN_CTRL_C,
		ERR_CAN2DB_CONFIG_TABLE_CORRUPT,
		ERR_CAN2DB_EVENTS_TABLE_CORRUPT,
		ERR_CAN2DB_MESSAGES_TABLE_CORRUPT,
		ERR_CAN2DB_CONFIGANALOG_TABLE_CORRUPT,
		ERR_UNKNOWN_75,
		ERR_UNKNOWN_76,
		ERR_UNKNOWN_77,
		ERR_UNKNOWN_78,
		ERR_UNKNOWN_79,
		ERR_UNKNOWN_80,
		ERR_UNKNOWN_81,
		ERR_UNKNOWN_82,
		ERR_UNKNOWN_83,
		ERR_UNKNOWN_84,
		ERR_INVALID_SOCKET,
		ERR_CLOSE_CONNECTION,
		ERR_UNKNOWN_87,
		ERR_UNKNOWN_88,
		ERR_UNKNOWN_89,
		ERR_UNKNOWN_90,
		/// <summary>
		/// ERR_MAX works out to 91, one past the last code, so it equals the number of codes before
		/// it.
		/// </summary>
		ERR_MAX
	}

	// Common commands
	public enum CommonCommand : int
	{
	    /// <summary>
	    /// Every command has bit 0x80 set, and request/response pairs take adjacent values, e.g.
	    /// Version_Req 0x86 and Version_Resp 0x87.
	    /// </summary>
	    Response		=  0x80,
		MAC_Set			=  0x81,
		IP_Set			=  0x82,
		Passwort_Set	=  0x83,
		Passwort_Auth	=  0x84,
		Name_Set		=  0x85,
		Version_Req		=  0x86,
		Version_Resp	=  0x87,
		Echo_Req		=  0x88,
		Firmware_Upload	=  0x89,
		Error			=  0x8a,
		Software_Upload	=  0x8b,
		SetTime_Req		=  0x8c,
		SetTime_Resp	=  0x8d
	}

	// CommonVersion
	public enum CommonVersion : int
	{
		/// <summary>
		/// The value 15 fits in the one-byte CommonVersion field of the message structs.
		/// </summary>
		Version = 15,
	}

	// Request 
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct Common_Request_T
	{
		public byte Command;
		public byte CommonVersion;
	}

	//Response
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct Common_Response_T
	{
		public byte Command;
		public byte CommonVersion;
		/// <summary>
		/// RequestCommand sits at offset 2 and Result at offset 3, giving a 4-byte message.
		/// </summary>
		public byte RequestCommand;
		public byte Result;
	}

	// Ping
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct Common_Ping_T
	{
		public byte Command;		
		public byte CommonVersion;
		/// <summary>
		/// Magic starts at offset 2 with no padding, making the ping 6 bytes.
		/// </summary>
		public uint Magic;
	}

	// Error Response
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct Common_Error_T
	{
		public byte Command;
		public byte CommonVersion;
		public byte DeviceType;
        public byte Version;         
        public byte ErrorCount;         
		/// <summary>
		/// The array is marshalled as exactly 7 inline bytes after the five header bytes, for a
		/// 12-byte message. ErrorCount is a separate byte and is not derived from the array length.
		/// </summary>
		[ MarshalAs(UnmanagedType.ByValArray, SizeConst=7)] public byte[] Error;
	}


	// Version Response (name and encoded password zero-terminated)
	[StructLayout(LayoutKind.Sequential, Pack=1, CharSet=CharSet.Ansi)]
	public struct Common_Version_Response_T
	{
		public byte Command;
		public byte CommonVersion;
		public byte DeviceType;
		public byte Version;
		public byte Revision;
		public byte State;
		/// <summary>
		/// ByValTStr reserves 16 bytes, and the marshaller keeps room for a terminating zero, so at
		/// most 15 ANSI characters survive and longer names are truncated. The fields total
		/// 6+16+33+6 = 61 bytes.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=16)] public string Name;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=33)] public string Password;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst=6)] public byte[] MAC;
	}

	// Version Response with CPU id
	[StructLayout(LayoutKind.Sequential, Pack=1, CharSet=CharSet.Ansi)]
	public struct Common_Version_Response_4_T
	{
		public byte Command;
		public byte CommonVersion;
		public byte DeviceType;
		public byte Version;
		public byte Revision;
		public byte State;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=16)] public string Name;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=33)] public string Password;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst=6)] public byte[] MAC;
		/// <summary>
		/// CPU_ID follows the same 61-byte prefix as Common_Version_Response_T and sits at offset
		/// 61, making 65 bytes, so both layouts share identical leading fields.
		/// </summary>
		public UInt32 CPU_ID;
	}

	// Version Response with CPU id, subnet mask and gateway
	[StructLayout(LayoutKind.Sequential, Pack=1, CharSet=CharSet.Ansi)]
	public struct Common_Version_Response_14_T
	{
		public byte Command;
		public byte CommonVersion;
		public byte DeviceType;
		public byte Version;
		public byte Revision;
		public byte State;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=16)] public string Name;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=33)] public string Password;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst=6)] public byte[] MAC;
		public UInt32 CPU_ID;
		/// <summary>
		/// The first 65 bytes match Common_Version_Response_4_T, and the two addresses are appended
		/// after CPU_ID, with their width set by IPAddrT.
		/// </summary>
		public IPAddrT SubnetMaskIP;
		public IPAddrT GatewayIP;
	}

	// Name-Set
	[StructLayout(LayoutKind.Sequential, Pack=1, CharSet=CharSet.Ansi)]
	public struct Common_Name_Set_T
	{
		public byte Command;
		public byte CommonVersion;
		/// <summary>
		/// The message is 18 bytes in all, and at most 15 characters plus the terminator fit in the
		/// 16-byte field.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=16)] public string Name;
	}

	// Password-Set (both encoded)
	[StructLayout(LayoutKind.Sequential, Pack=1, CharSet=CharSet.Ansi)]
	public struct Common_Password_Set_T
	{
		public byte Command;
		public byte CommonVersion;
		/// <summary>
		/// Two 33-byte fields after the header give 68 bytes: OldPassword occupies offsets 2 to 34
		/// and NewPassword 35 to 67, each holding up to 32 characters.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=33)] public string OldPassword;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=33)] public string NewPassword;
	}

	// Password-Auth (encoded)
	[StructLayout(LayoutKind.Sequential, Pack=1, CharSet=CharSet.Ansi)]
	public struct Common_Password_Auth_T
	{
		public byte Command;
		public byte CommonVersion;
		/// <summary>
		/// The message is 35 bytes, and the field has the same 33-byte width as the password field
		/// of the version responses.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=33)] public string Password;
	}
	// MAC/IP-Set
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct Common_Addr_Set_T
	{
		public byte Command;
		public byte CommonVersion;
		/// <summary>
		/// ClientMAC and ClientIP follow the header with no padding, and their widths come from
		/// MACAddrT and IPAddrT.
		/// </summary>
		public MACAddrT ClientMAC;
		public IPAddrT ClientIP;
	}

	// MAC/IP/Netmask/Gateway-Set
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct Common_Addr_Set_14_T
	{
		public byte Command;
		public byte CommonVersion;
		public MACAddrT ClientMAC;
		public IPAddrT ClientIP;
		/// <summary>
		/// The prefix matches Common_Addr_Set_T, with subnet mask and gateway appended, so the
		/// shorter layout is a leading slice of this one.
		/// </summary>
		public IPAddrT SubnetMaskIP;
		public IPAddrT GatewayIP;
	}

	// Firmware_Upload
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct Common_Firmware_Upload_T
	{
		public byte Command;
		public byte CommonVersion;
		/// <summary>
		/// Offsets under Pack=1 are BlockCRC 2, TotalCRC 4, BlockNr 6, TotalBlockNr 7, Result 8,
		/// Offset 9 and DataCount 11, for 13 bytes in total.
		/// </summary>
		public ushort BlockCRC;
		public ushort TotalCRC;
		/// <summary>
		/// Block numbers are single bytes, so each ranges from 0 to 255.
		/// </summary>
		public byte BlockNr;
		public byte TotalBlockNr;
		public byte Result;
		/// <summary>
		/// Offset and DataCount are ushort, so each is capped at 65535.
		/// </summary>
		public ushort Offset;
		public ushort DataCount;
	}

	// SetTime 
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct Common_SetTime_T
	{
		public byte Command;		
		public byte CommonVersion;
		/// <summary>
		/// TheTime is an unsigned 32-bit value at offset 2, making a 6-byte message.
		/// </summary>
		public UInt32 TheTime;
	}
}
