// Stand-in for the PPP-10 setup of a mimeRia.PPP converter (the hardware), as the PPP configuration program
// (006) reads and writes it: Eth232PPPSetupT = command byte + PPPSetupT. Command 2 queries the stored setup,
// command 0 stores the one sent; both are answered with the stored setup (command 3 / 1). The struct lives in
// 006, so the setup is kept here as its byte image.
using System;
using System.Net;
using System.Text;

namespace DeviceStandIn
{
	public class PPPMode : DeviceMode
	{
		/// <summary>
		/// Bytes of Eth232PPPSetupT (Pack=1): command 1, Magic 2, UARTSetupT 9, three IPAddrT 12, HandShake/UseDHCP/
		/// UseModem 3, valMRU 2, valACCM 4, five neg flags, two modem timeouts, dial string 61, reserve 5.
		/// </summary>
		public const int SetupSize = 106;
		public byte[] Setup = DefaultSetup();

		public override byte[] Handle(Device aDevice, byte[] aRequest, IPEndPoint aSender)
		{
			switch (aRequest[0])
			{
				case 0:		// Eth232SetupRequest
					if (aRequest.Length < SetupSize)
						return null;
					Array.Copy(aRequest, 1, Setup, 1, SetupSize - 1);
					Console.WriteLine("{0}: PPP setup stored", aDevice.Address);
					break;
				case 2:		// Eth232SetupQueryRequest
					break;
				default:
					return null;
			}
			byte[] answer = (byte[])Setup.Clone();
			answer[0] = (byte)(aRequest[0] + 1);
			return answer;
		}

		/// <summary>
		/// 8N1 at 115200 (list index 6), RTS/CTS, mask 255.255.255.0, remote IP from the server, MRU 1500,
		/// ACCM 000A0000, all options negotiated, modem off with init string ATZ, timeouts 10 and 5 minutes.
		/// </summary>
		static byte[] DefaultSetup()
		{
			byte[] setup = new byte[SetupSize];
			setup[5] = 8;					// UART.DataBits
			setup[6] = 6;					// UART.BaudRate (index)
			setup[11] = 1;					// UART.StopBits
			IPAddress.Parse("255.255.255.0").GetAddressBytes().CopyTo(setup, 12);	// SubnetMask
			setup[24] = 1;					// HandShake
			BitConverter.GetBytes((ushort)1500).CopyTo(setup, 27);				// valMRU
			BitConverter.GetBytes((uint)0x000A0000).CopyTo(setup, 29);			// valACCM
			for (int i = 33; i <= 37; i++)	// negMRU, negACCM, negPComp, negACComp, negMagic
				setup[i] = 1;
			setup[38] = 10;					// ModemTotalTimeout
			setup[39] = 5;					// ModemIdleTimeout
			Encoding.ASCII.GetBytes("ATZ").CopyTo(setup, 40);					// ModemInitDialString
			return setup;
		}
	}
}
