/*
 * Packed setup record of serial line parameters, placed after the shared header.
 */
namespace velnotec.mimeRia.Sniffer
{
	using System;
	using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct UARTSetupT
	{
		public Eth232HeaderT Header;
		public Byte ParameterError;
		public Byte Parity;
		public Byte DataBits;
		/// <summary>
		/// With Pack = 1, this 16-bit field sits directly after DataBits, with no alignment padding
		/// between them.
		/// </summary>
		public UInt16 BaudRate;
		public UInt16 RxdTimeout;
		public Byte CharTimeout;
		public Byte StopBits;
		public Byte Flags;
		public UInt16 TC57_type;
		public Byte TC57_tf_len;
		public Byte TC57_tv_header;
	}
}
