namespace velnotec.mimeRia.Sniffer
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Common header of the captured ipEth232 packets, laid out as the service's
	/// CompatibilityMode.CommonHeaderT: 9 bytes with Pack = 1.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct Eth232HeaderT
	{
		public Byte Command;
		public UInt16 QPointer;
		public UInt16 QDataCount;
		public Byte OutOfSync;
		public Byte ModemStatus;
		public UInt16 TransmitBufferCount;
	}
}
