// Stand-in for the ipEth232 compatibility mode of a mimeRia.232 converter (the hardware), as the service's
// DeviceCompatibilityMode (004) speaks it with the structs of CompatibilityMode: open with password (one host at a
// time; the same host opening again gets ERR_ACCESS_DENIED, "already open"), setup, ping, close, and the data
// exchange with ring pointers: a TxdData with data is answered by an RxdData that acknowledges it (QPointer =
// the host's Pointer, QDataCount = its DataCount) and carries the bytes the loopback plug returned; a TxdData
// without data (the host's acknowledgement or modem control) is answered only when the modem status changed.
using System;
using System.Net;
using velnotec.mimeRia;
using velnotec.mimeRia.mimeRia232;
using Convert = velnotec.mimeRia.Convert;
using CM = velnotec.mimeRia.mimeRia232.CompatibilityMode;

namespace DeviceStandIn
{
	public class Eth232Mode
	{
		public IPEndPoint Host;
		ushort myTxPointer;		// next pointer of the host's data
		ushort myRxPointer;		// pointer of the next data sent to the host
		byte myModemStatus;		// CTS 0x10 (from RTS), DSR 0x20 and DCD 0x80 (from DTR)

		public byte[] Handle(Device aDevice, byte[] aRequest, IPEndPoint aSender)
		{
			if (aRequest.Length < 9)
				return null;
			CM.CommonHeaderT hdr = (CM.CommonHeaderT)Convert.ToObject(aRequest, typeof(CM.CommonHeaderT));
			if (hdr.Command == CM.Command.ipEth232OpenRequest)
				return Open(aDevice, aRequest, aSender);
			if (Host == null || !Host.Equals(aSender))
				return null;
			switch (hdr.Command)
			{
				case CM.Command.ipEth232SetupRequest:
					CM.Eth232SetupT setup = (CM.Eth232SetupT)Convert.ToObject(aRequest, typeof(CM.Eth232SetupT));
					Console.WriteLine("{0}: ipEth232 setup {1} baud, data bits {2}, parity {3}, stop bits {4}, flags 0x{5:X2}, rxd timeout {6}",
						aDevice.Address, setup.BaudRate, setup.DataBits == 0 ? 7 : 8, setup.Parity, setup.StopBits, setup.Flags, setup.RxdTimeout);
					return Header(CM.Command.ipEth232SetupResponse);
				case CM.Command.ipEth232PingRequest:
					return Header(CM.Command.ipEth232PingResponse);
				case CM.Command.ipEth232CloseRequest:
					Host = null;
					Console.WriteLine("{0}: ipEth232 close", aDevice.Address);
					return Header(CM.Command.ipEth232CloseResponse);
				case CM.Command.ipEth232TxdData:
					return TxdData(aRequest);
			}
			return null;
		}

		byte[] Open(Device aDevice, byte[] aRequest, IPEndPoint aSender)
		{
			CM.Eth232OpenT open = (CM.Eth232OpenT)Convert.ToObject(aRequest, typeof(CM.Eth232OpenT));
			mimeRiaErrors result = mimeRiaErrors.ERR_None;
			if (!aDevice.IsPassword(open.Password))
				result = mimeRiaErrors.ERR_WRONGPASSWORD;
			else if (aSender.Equals(Host))
				result = mimeRiaErrors.ERR_ACCESS_DENIED;
			else
			{
				Host = aSender;
				myTxPointer = myRxPointer = 0;
				myModemStatus = 0;
			}
			Console.WriteLine("{0}: ipEth232 open from {1}: {2}", aDevice.Address, aSender, result);
			open.Hdr = HeaderT(CM.Command.ipEth232OpenResponse);
			open.Result = (byte)result;
			return Convert.ToArray(open);
		}

		byte[] TxdData(byte[] aRequest)
		{
			CM.Eth232TxT tx = (CM.Eth232TxT)Convert.ToObject(aRequest, typeof(CM.Eth232TxT));
			int hdrLen = System.Runtime.InteropServices.Marshal.SizeOf(typeof(CM.Eth232TxT));
			byte ms = (byte)(((tx.Hdr.ModemStatus & 0x08) != 0 ? 0x10 : 0) | ((tx.Hdr.ModemStatus & 0x04) != 0 ? 0xA0 : 0));
			bool changed = ms != myModemStatus;
			myModemStatus = ms;
			if (tx.DataCount == 0 && !changed)
				return null;
			CM.Eth232RxT rx = new CM.Eth232RxT();
			rx.Hdr = HeaderT(CM.Command.ipEth232RxdData);
			rx.Hdr.QPointer = tx.Pointer;
			rx.Hdr.QDataCount = tx.DataCount;
			rx.Pointer = myRxPointer;
			int count = 0;
			// new data only: a repeated block (the pointer we had before) is acknowledged again, not looped back twice
			if (tx.DataCount > 0 && tx.Pointer == myTxPointer && aRequest.Length >= hdrLen + tx.DataCount)
			{
				count = tx.DataCount;
				myTxPointer = (ushort)((myTxPointer + count) % CM.BufferSize);
			}
			rx.DataCount = (ushort)count;
			byte[] head = Convert.ToArray(rx);
			byte[] answer = new byte[head.Length + count];
			head.CopyTo(answer, 0);
			Array.Copy(aRequest, hdrLen, answer, head.Length, count);		// the loopback plug
			myRxPointer = (ushort)((myRxPointer + count) % CM.BufferSize);
			return answer;
		}

		CM.CommonHeaderT HeaderT(CM.Command aCommand)
		{
			CM.CommonHeaderT hdr = new CM.CommonHeaderT();
			hdr.Command = aCommand;
			hdr.ModemStatus = myModemStatus;
			hdr.TransmitBufferCount = 0;		// the loopback line has sent everything
			return hdr;
		}

		byte[] Header(CM.Command aCommand)
		{
			return Convert.ToArray(HeaderT(aCommand));
		}
	}
}
