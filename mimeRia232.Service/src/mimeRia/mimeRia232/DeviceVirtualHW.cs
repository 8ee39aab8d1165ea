namespace velnotec.mimeRia.mimeRia232
{
	using System;
	using System.IO.Ports;
	using System.Net.Sockets;
	using System.Runtime.InteropServices;

	/// <summary>
	/// This class implements a virtual hardware device.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class DeviceVirtualHW : Device
	{
		/// <summary>
		/// Takes no extra state of its own; all settings live in the Device base, so this device
		/// accepts any configuration without touching hardware.
		/// </summary>
		public DeviceVirtualHW(global::DeviceListDevice config, ref  mimeRia232.Service.StatusInformation info) : base(config, ref info)
		{
		}

		/// <summary>
		/// No initialization is needed.
		/// </summary>
		protected override void Init()
		{
		}

		/// <summary>
		/// Opens a virtual ip232 device.
		/// </summary>
		/// <returns>Always true.</returns>
		public override bool Open()
		{
			// The connect event is raised before returning, so listeners see the device as
			// connected even though nothing was opened.
			OnConnectEvent(this);
			return true;
		}
		/// <summary>
		/// Closes the port. For a virtual ip232 device raises the OnDisonnectEvent.
		/// </summary>
		public override void Close()
		{
			// Raises the disconnect event on every call, even if Open was never called or Close
			// already ran.
			OnDisconnectEvent(this);
		}
		/// <summary>
		/// Sets the new line control settings.
		/// </summary>
		/// <param name="Databits">Number of databits to use.</param>
		/// <param name="Parity">Parity to use.</param>
		/// <param name="Stopbits">Number of Stopbits to use.</param>
		/// <returns>Always true for a virtual ip232 device</returns>
		public override bool Setup(byte Databits, byte Parity, byte Stopbits)
		{
			// Values are stored as given without range checks, so any databits, parity or stopbits
			// combination is accepted and Setup never fails.
			LineControl.Databits = Databits;
			LineControl.Parity = Parity;
			LineControl.Stopbits = Stopbits;
			return true;
		}
		/// <summary>
		/// Sets the flowcontrol.
		/// </summary>
		/// <param name="HandShake">HandShake method.</param>
		/// <param name="FlowReplace">Flowreplacementmethod.</param>
		/// <param name="XonLimit">Xonlimit.</param>
		/// <param name="XoffLimit">Xofflimit.</param>
		public override void SetupHandflow(uint HandShake, uint FlowReplace, int XonLimit, int XoffLimit)
		{
			// Only records the handflow values in the base fields; nothing is applied, since there
			// is no port behind this device.
			this.HandShake = HandShake;
			this.FlowReplace = FlowReplace;
			this.XonLimit = XonLimit;
			this.XoffLimit = XoffLimit;
		}
		/// <summary>
		/// Sends modem control. Ignored.
		/// </summary>
		public override void SendModemControl()
		{
		}

		/// <summary>
		/// Sends the message to the (virtual) device.
		/// </summary>
		/// <param name="Message">The message to be sent.</param>
		/// <returns>Message.Length.</returns>
		public override int SendData(byte[] Message)
		{
			// Reports every byte as sent and discards the data; a null Message throws here rather
			// than returning zero.
			return Message.Length;
		}

		/// <summary>
		/// Ignored.
		/// </summary>
		/// <param name="ar"></param>
		protected override void OnReceive(IAsyncResult ar)
		{
		}
	}
}
