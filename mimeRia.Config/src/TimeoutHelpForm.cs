/*
 * Shows a fixed-size, non-resizable dialog with read-only help text on the serial block timeouts
 * and a single OK button that closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace mimeRia
{
	/// <summary>
	/// Help behind the "What is this?" button of the RS232 page's timeouts.
	/// </summary>
	public class TimeoutHelpForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox HelpBox;
		private System.Windows.Forms.Button myOKButton;

		public TimeoutHelpForm()
		{
			HelpBox = new System.Windows.Forms.TextBox();
			HelpBox.Name = "HelpBox";
			HelpBox.Multiline = true;
			// Read-only keeps the text selectable but not editable.
			HelpBox.ReadOnly = true;
			HelpBox.Location = new Point(8, 8);
			HelpBox.Size = new Size(376, 200);
			HelpBox.Text =
				"The device collects the data it receives on its serial line and sends it to the PC in blocks.\r\n\r\n" +
				"Total Read Timeout (0..30000 ms): a block is sent at the latest this long after its first character.\r\n\r\n" +
				"Character Distance (0..255 ms): a pause of this length between two received characters ends the block, " +
				"and it is sent at once.\r\n\r\n" +
				"Use Application Setting: the character distance is not set here (the box stays at 10 ms); the " +
				"service uses its own default instead.";

			myOKButton = new System.Windows.Forms.Button();
			myOKButton.Name = "myOKButton";
			myOKButton.Text = "OK";
			myOKButton.DialogResult = DialogResult.OK;
			// The default 75-pixel button width centres it: 158 + 75/2 ≈ 196, half of the
			// 392-pixel client width.
			myOKButton.Location = new Point(158, 216);

			// Enter and Escape both press the same button, so either key closes the dialog with
			// OK.
			AcceptButton = myOKButton;
			CancelButton = myOKButton;
			// Leaves 8-pixel margins: the box ends at 384 wide and 208 high, and the 23-pixel-high
			// button ends at 239.
			ClientSize = new Size(392, 248);
			Controls.Add(HelpBox);
			Controls.Add(myOKButton);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Timeouts";
		}
	}
}
