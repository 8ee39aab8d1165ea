/*
 * Packed transmit record: the shared header, then two 16-bit fields and filler.
 */
namespace velnotec.mimeRia.Sniffer
{
	using System;
	using System.Runtime.InteropServices;

	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct Eth232TxT
	{
		public Eth232HeaderT Header;
		public UInt16 Pointer;
		public UInt16 DataCount;
		/// <summary>
		/// These are private, but they still take up three bytes of the packed layout.
		/// </summary>
		UInt16 Fill1;
		Byte Fill2;
	}
}
