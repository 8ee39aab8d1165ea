/*
 * Packed receive record: the shared header, then two 16-bit fields and a one-byte UART error.
 */
namespace velnotec.mimeRia.Sniffer
{
	using System;
	using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct Eth232RxT
	{
		public Eth232HeaderT Header;
		public UInt16 Pointer;
		public UInt16 DataCount;
		public Byte UARTError;
	}
}
