using System;
using System.Text;
using System.Windows.Forms;
using velnotec.mimeRia.Sniffer;

namespace SnifferExample
{
	/// <summary>
	/// Opens the capture dialog: choose the TX and RX log files, switch them on, OK. Then each line of
	/// the input (command line or stdin) is sent as one ipEth232 TxdData frame and comes back, as over a
	/// loopback serial line, as one RxdData frame; the dialog logs the payload of every frame. The
	/// dialog opens again afterwards and shows the status of the run.
	/// </summary>
	public static class Program
	{
		// Command codes of the ipEth232 protocol (the service's CompatibilityMode.Command).
		const byte ipEth232TxdData = 4;
		const byte ipEth232RxdData = 5;

		[STAThread]
		static void Main(string[] args)
		{
			string text = args.Length > 0 ? String.Join("\n", args) : Console.In.ReadToEnd();
			Application.EnableVisualStyles();
			Form2 capture = new Form2();
			capture.ShowDialog();
			Log(capture, text);
			Console.WriteLine("TX {0} bytes, RX {1} bytes", capture.CounterTX, capture.CounterRX);
			capture.ShowDialog();
		}

		/// <summary>
		/// Logs one TX and one RX frame per line of the text through the dialog.
		/// </summary>
		public static void Log(Form2 capture, string text)
		{
			ushort pointer = 0;
			capture.StartLogging();
			foreach (string line in text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				byte[] payload = Encoding.ASCII.GetBytes(line);
				Eth232TxT tx = new Eth232TxT();
				tx.Header.Command = ipEth232TxdData;
				tx.Pointer = pointer;
				tx.DataCount = (ushort)payload.Length;
				Eth232RxT rx = new Eth232RxT();
				rx.Header.Command = ipEth232RxdData;
				rx.Pointer = pointer;
				rx.DataCount = (ushort)payload.Length;
				pointer += (ushort)payload.Length;

				byte[] frame = Frame(tx, payload);
				capture.WriteLog(true, frame, frame.Length - payload.Length, payload.Length);
				frame = Frame(rx, payload);
				capture.WriteLog(false, frame, frame.Length - payload.Length, payload.Length);
			}
			capture.StopLogging();
		}

		// The packet as sent on the wire: the packed struct followed by the payload.
		static byte[] Frame(object header, byte[] payload)
		{
			byte[] head = velnotec.mimeRia.Convert.ToArray(header);
			byte[] frame = new byte[head.Length + payload.Length];
			head.CopyTo(frame, 0);
			payload.CopyTo(frame, head.Length);
			return frame;
		}
	}
}
