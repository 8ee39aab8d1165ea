/*
 * Declares an event delegate and its argument type, which carries one received text string.
 */
using System;
namespace velnotec.mimeRia
{
	public delegate void DataReceivedHandler(object sender, DataReceivedEventArgs e);

	public class DataReceivedEventArgs : EventArgs
	{
		public string Text;
		public DataReceivedEventArgs(string text)
		{
			Text = text;
		}
	}
}
