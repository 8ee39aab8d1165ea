// Stand-in for the serial side of a mimeRia.232 converter (the hardware): the transparent UDP mode that the
// service's Device (004) speaks (commands 0x20..0x2C, wire format in the header of Device.cs) and, handed on
// to Eth232Mode, the ipEth232 compatibility mode (commands 0..13). The serial line is a loopback plug: bytes the
// host sends to the line come back as received data; RTS comes back as CTS, DTR as DSR and DCD.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using velnotec.mimeRia;

namespace DeviceStandIn
{
	public class Serial232Mode : DeviceMode
	{
		const byte TM_OPEN = 0x20, TM_CLOSE = 0x22, TM_SETUP = 0x24, TM_DATA = 0x26, TM_MODEM = 0x28, TM_PING = 0x2A, TM_RXDATA = 0x2C;
		const byte MSR_CTS = 0x10, MSR_DSR = 0x20, MSR_DCD = 0x80;

		public Eth232Mode Compatibility = new Eth232Mode();
		/// <summary>Hosts that have the transparent mode open.</summary>
		public List<IPEndPoint> Clients = new List<IPEndPoint>();
		bool myExclusive;
		byte myMSR;

		public override byte[] Handle(Device aDevice, byte[] aRequest, IPEndPoint aSender)
		{
			byte[] answer = aRequest[0] < TM_OPEN ? Compatibility.Handle(aDevice, aRequest, aSender) : Transparent(aDevice, aRequest, aSender);
			// in use while a host has the serial side open, in either mode
			aDevice.InUse = Clients.Count > 0 || Compatibility.Host != null;
			return answer;
		}

		byte[] Transparent(Device aDevice, byte[] aRequest, IPEndPoint aSender)
		{
			bool client = Clients.Exists(delegate(IPEndPoint c) { return c.Equals(aSender); });
			mimeRiaErrors result = mimeRiaErrors.ERR_None;
			switch (aRequest[0])
			{
				case TM_OPEN:
					string password = aRequest.Length >= 3 ? Encoding.ASCII.GetString(aRequest, 3, Math.Min(aRequest[2], aRequest.Length - 3)) : "";
					if (!aDevice.IsPassword(password))
						result = mimeRiaErrors.ERR_WRONGPASSWORD;
					else if (!client && Clients.Count > 0 && (myExclusive || aRequest[1] == 1))
						result = mimeRiaErrors.ERR_ACCESS_DENIED;
					else
					{
						if (!client) Clients.Add(aSender);
						myExclusive = aRequest[1] == 1;
					}
					Console.WriteLine("{0}: transparent open from {1}: {2}", aDevice.Address, aSender, result);
					break;
				case TM_CLOSE:
					Clients.RemoveAll(delegate(IPEndPoint c) { return c.Equals(aSender); });
					Console.WriteLine("{0}: transparent close from {1}", aDevice.Address, aSender);
					break;
				case TM_SETUP:
					if (!client) result = mimeRiaErrors.ERR_ACCESS_DENIED;
					else Console.WriteLine("{0}: transparent setup {1}", aDevice.Address, Encoding.ASCII.GetString(aRequest, 1, aRequest.Length - 1));
					break;
				case TM_DATA:
					if (!client) { result = mimeRiaErrors.ERR_ACCESS_DENIED; break; }
					// the loopback plug: what goes out on the line comes back in
					byte[] rx = new byte[aRequest.Length + 2];
					rx[0] = TM_RXDATA; rx[1] = myMSR; rx[2] = 0;
					Array.Copy(aRequest, 1, rx, 3, aRequest.Length - 1);
					foreach (IPEndPoint c in Clients) aDevice.Send(rx, c);
					break;
				case TM_MODEM:
					if (!client || aRequest.Length < 2) { result = mimeRiaErrors.ERR_ACCESS_DENIED; break; }
					myMSR = (byte)(((aRequest[1] & 0x02) != 0 ? MSR_CTS : 0) | ((aRequest[1] & 0x01) != 0 ? MSR_DSR | MSR_DCD : 0));
					Console.WriteLine("{0}: transparent modem control DTR={1} RTS={2}", aDevice.Address, aRequest[1] & 1, (aRequest[1] >> 1) & 1);
					break;
				case TM_PING:
					if (!client) result = mimeRiaErrors.ERR_ACCESS_DENIED;
					break;
				default:
					return null;
			}
			return new byte[] { (byte)(aRequest[0] + 1), (byte)result, myMSR, 0 };
		}
	}
}
