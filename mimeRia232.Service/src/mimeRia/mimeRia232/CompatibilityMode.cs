namespace velnotec.mimeRia.mimeRia232
{
	using System;
	using System.Timers;
	using System.Runtime.InteropServices;

	/// <summary>
	/// This class tries to emulate a real ip232, to be compatible with old running applications.
	/// </summary>
	internal class CompatibilityMode
	{
		/// <summary>
		/// Size of the internal communication buffers.
		/// </summary>
		public const ushort BufferSize = 8192;
		/// <summary>
		/// Limit for received bytes that are bigger than the buffered data. Affects only communication to the host application
		/// </summary>
		public const ushort BlockSize = 1000;
		/// <summary>
		/// Flags to control the behavior of the converter.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet=CharSet.Ansi)]
		public struct Flags
		{
			/// <summary>
			/// Enables RS485 half duplex mode.
			/// </summary>
			public byte RS485HalfDuplex;
			/// <summary>
			/// if set the communication to the host will be without handshaking signals.
			/// </summary>
			public byte NoModemSignals;
			/// <summary>
			/// Communication to the host will be 7-databit data-framed.
			/// </summary>
			public byte UseTC57;
			/// <summary>
			/// NOT IMPLEMENTED ON IPCASe This value will be changed to allow hardware setting for new Flow cotnrol to PLC / ECF
			/// </summary>
			public byte FlowCTS;
			/// <summary>
			/// NOT IMPLEMENTED ON IPCASe This value will be changed to allow hardware setting for new Flow cotnrol to PLC / ECF
			/// </summary>
			public byte FlowDSR;
			/// <summary>
			/// NOT IMPLEMENTED ON IPCASe This value will be changed to allow hardware setting for new Flow cotnrol to PLC / ECF
			/// </summary>
			public byte FlowRTS;
			/// <summary>
			/// NOT IMPLEMENTED ON IPCASe This value will be changed to allow hardware setting for new Flow cotnrol to PLC / ECF
			/// </summary>
			public byte FlowDTR;
			/// <summary>
			/// NOT IMPLEMENTED ON IPCASe This value will be changed to allow hardware setting for new Flow cotnrol to PLC / ECF
			/// </summary>
			public byte FlowXON;

			/// <summary>
			/// Gets the Flags as 8bit value.
			/// </summary>
			public byte Value
			{
				get
				{
					// Each nonzero flag byte sets one bit in the order the fields are declared,
					// from bit 0 up to bit 7. For example, RS485HalfDuplex and UseTC57 set give 1
					// + 4 = 5.
					byte flags=0;
					// Any nonzero value counts as set, so a field holding 2 or 255 contributes the
					// same bit as 1.
					if(RS485HalfDuplex !=0)
						flags++;
					if(NoModemSignals !=0)
						flags+=2;
					if(UseTC57 !=0)
						flags+=4;
					if(FlowCTS !=0)
						flags+=8;
					if(FlowDSR !=0)
						flags+=16;
					if(FlowRTS !=0)
						flags+=32;
					if(FlowDTR !=0)
						flags+=64;
					if(FlowXON !=0)
						flags+=128;
					// Each flag adds a distinct power of two, so the sum is at most 255 and cannot
					// overflow the byte.
					return flags;
				}

			}
		}
		/// <summary>
		/// Data layout to login into the converter.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet=CharSet.Ansi)]
		public struct Eth232OpenT
		{
			/// <summary>
			/// Common header contains always the transmission buffer count.
			/// </summary>
			public CommonHeaderT Hdr;
			/// <summary>
			/// Result 0 = failed / 1 success
			/// </summary>
			public byte Result;
			/// <summary>
			/// Length of the passwort that follows.
			/// </summary>
			public byte PasswordLen;
			/// <summary>
			/// Passwort. Maximum of 18 chars.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=18)]public byte[] myPassword;
			/// <summary>
			/// Gets or sets the ascii password.
			/// </summary>
			public string Password
			{
				get
				{
					// Decodes the fixed 18-byte field; PasswordLen is not consulted here.
					return velnotec.mimeRia.Convert.ToString(myPassword);
				}
				set
				{
					// The password is upper-cased before it is packed into 18 bytes, so the case
					// typed by the client does not affect the stored bytes. A null value throws on
					// ToUpper.
					myPassword=velnotec.mimeRia.Convert.ToByte(value.ToUpper(),18);
				}
			}
		}
		/// <summary>
		/// Received data.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet=CharSet.Ansi)]
		public struct Eth232RxT
		{
			/// <summary>
			/// Common header contains always the transmission buffer count.
			/// </summary>
			public CommonHeaderT Hdr;
			/// <summary>
			/// Command dependant length fields.
			/// </summary>
			public ushort Pointer;
			/// <summary>
			/// Command dependant length fields.
			/// </summary>
			public ushort DataCount;
			/// <summary>
			/// Uart error detected while receiving.
			/// </summary>
			public byte UARTError;
			
			/// <summary>
			/// Gets the length of the message.
			/// </summary>
			public  int Length
			{
				get
				{
					// Returns the packed marshalled size of the header part only, without any
					// payload. With Pack = 1 this is 9 bytes of CommonHeaderT plus 2 + 2 + 1,
					// giving 14.
					return Marshal.SizeOf(typeof(Eth232RxT));  
				}
			}
		}
		/// <summary>
		/// Converter commands.
		/// </summary>
		public enum Command : byte
		{
			/// <summary>
			/// Sets up the uart mode.
			/// </summary>
			ipEth232SetupRequest,
			/// <summary>
			/// Response for the setup command.
			/// </summary>
			ipEth232SetupResponse,
			/// <summary>
			/// Closes the connection to the client and puts the converter into the login mode.
			/// </summary>
			ipEth232CloseRequest,
			/// <summary>
			/// Not used.
			/// </summary>
			ipEth232CloseResponse,
			/// <summary>
			/// Data to be transmitted to the controller.
			/// </summary>
			ipEth232TxdData,
			/// <summary>
			/// Data has been received and waits for transmission to the host application.
			/// </summary>
			ipEth232RxdData,
			/// <summary>
			/// Error accord and has to be sent to the host.
			/// </summary>
			ipEth232Error = 9,
			/// <summary>
			/// Pings the device. (see ipPing either)
			/// </summary>
			ipEth232PingRequest,
			/// <summary>
			/// Response for the ping request. (see ipPing either)
			/// </summary>
			ipEth232PingResponse,
			/// <summary>
			/// Opens a new connection. (see ipPing either)
			/// </summary>
			ipEth232OpenRequest,
			/// <summary>
			/// Response for the open request. (see ipPing either)
			/// </summary>
			ipEth232OpenResponse
		}
		/// <summary>
		/// Common transmission header.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet=CharSet.Ansi)]
		public struct CommonHeaderT
		{
			/// <summary>
			/// Command for the transmission.
			/// </summary>
			public Command Command;
			/// <summary>
			/// Command dependant length fields.
			/// </summary>
			public ushort QPointer;
			/// <summary>
			/// Command dependant length fields.
			/// </summary>
			public ushort QDataCount;
			/// <summary>
			/// There was a lost of data in one of the internal buffers.
			/// </summary>
			public byte OutOfSync;
			/// <summary>
			/// Reports new modem status in non-ipCASe mode.
			/// </summary>
			public byte ModemStatus;
			/// <summary>
			/// Number of bytes left in transmission buffer.
			/// </summary>
			public ushort TransmitBufferCount;
		}
		/// <summary>
		/// Occured uart errors;
		/// </summary>
		public enum UartError:byte
		{			
			/// <summary>
			/// Received code with incorrect frame stop bit.
			/// </summary>
			Frame=1,
			///<summary>
			///Received code with incorrect parity (if parity used).
			///</summary>
			Parity=2,
			///<summary>
			///Received code with valid data, was not read before new data arrived.
			///</summary>
			Overrun=4,
			///<summary>
			///"Zero" code with incorrect length.
			///</summary>
			Break=8
		}
		/// <summary>
		/// Occured communication errors;
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet=CharSet.Ansi)]
		public struct Eth232ErrorT
		{
			/// <summary>
			/// Number of errors to be transmitted.
			/// </summary>
			public byte ErrorCount;
			/// <summary>
			/// Array with the errors.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=10)]public byte[] Errors;
		}
		/// <summary>
		/// Device setup strucure.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet=CharSet.Ansi)]
		public struct Eth232SetupT
		{
			/// <summary>
			/// Common header contains always the transmission buffer count.
			/// </summary>
			public CommonHeaderT Hdr;
			/// <summary>
			/// A wrong Parameter has been transmitted.
			/// </summary>
			public byte ParameterError;
			/// <summary>
			/// Parity to be used. It is a double buffered value.
			/// </summary>
			public byte Parity;
			/// <summary>
			/// Databits to be used. It is a double buffered value.
			/// </summary>
			public byte DataBits;
			/// <summary>
			/// Baudrate to be used. It is a double buffered value.
			/// </summary>
			public ushort BaudRate;
			/// <summary>
			/// Time between telegrams in [10ms] units.
			/// </summary>
			public ushort RxdTimeout;
			/// <summary>
			/// *NOT IMPLEMENTED ON IPCASE */ Timeout between received characters in [10 Baudrate] units.
			/// </summary>
			public byte CharTimeout;
			/// <summary>
			/// Stop bits to be used. It is a double buffered value.
			/// </summary>
			public byte StopBits;
			/// <summary>
			/// See DeviceFlagsValues.
			/// </summary>
			public byte Flags;
			/// <summary>
			/// Transmission data format.
			/// </summary>
			public TC57Data TC57;
		}
		/// <summary>
		/// Data send from the converter to the controller.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet=CharSet.Ansi)]
		public struct Eth232TxT
		{
			/// <summary>
			/// Common header contains always the transmission buffer count.
			/// </summary>
			public CommonHeaderT Hdr;
			/// <summary>
			/// Command dependant length fields.
			/// </summary>
			public ushort Pointer;
			/// <summary>
			/// Command dependant length fields.
			/// </summary>
			public ushort DataCount;
			/// <summary>
			/// Unused.
			/// </summary>
			public ushort Fill1;
			/// <summary>
			/// Unused.
			/// </summary>
			public byte Fill2;
		}
		/// <summary>
		/// Data for TC57 data framing.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet=CharSet.Ansi)]
		public struct TC57Data
		{
			/// <summary>
			/// TC57 start tag.
			/// </summary>
			public ushort type;
			/// <summary>
			/// Number of bytes in the frame.
			/// </summary>
			public byte tf_len;
			/// <summary>
			/// TCF block -> length 5.
			/// </summary>
			public byte tv_header;
		}
	}
}
