/*
 * Packed address fields of the messages, built from byte arrays or IPAddress values and printed as
 * text.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace velnotec.mimeRia
{
	// MAC address field of the messages
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct MACAddrT
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst=6)] public byte[] mac;

		public MACAddrT(byte[] aMac)
		{
			mac = new byte[6];
			// A shorter array leaves the remaining bytes zero, and bytes past the sixth are
			// ignored.
			Array.Copy(aMac, mac, Math.Min(aMac.Length, 6));
		}

		public override string ToString()
		{
			return BitConverter.ToString(mac ?? new byte[6]).Replace('-', '.');
		}
	}

	// IPv4 address field of the messages, network byte order
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	public struct IPAddrT
	{
		public uint asInt;

		public IPAddrT(IPAddress aAddress)
		{
			// The bytes keep network order in memory, and the IPAddress cast reads them back the
			// same way, so the round trip holds.
			asInt = BitConverter.ToUInt32(aAddress.GetAddressBytes(), 0);
		}

		public static explicit operator IPAddress(IPAddrT aAddress)
		{
			return new IPAddress(aAddress.asInt);
		}

		public override string ToString()
		{
			return ((IPAddress)this).ToString();
		}
	}
}
