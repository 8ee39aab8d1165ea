using System;
using System.Globalization;
using System.Windows.Forms;

namespace MaskedTextBox
{
	/// <summary>
	/// Text box that takes only the keys its Masked kind allows; Valid tells whether the text is
	/// complete for that kind.
	/// </summary>
	public class MaskedTextBox : System.Windows.Forms.TextBox
	{
		public enum Mask
		{
			None,
			// dotted IPv4 address: digits and dots
			IP,
			IPAddress = IP
		}

		private Mask myMask = Mask.None;

		public Mask Masked
		{
			get { return myMask; }
			set { myMask = value; }
		}

		/// <summary>
		/// For Mask.IP four dot-separated numbers 0..255; any text for Mask.None.
		/// </summary>
		public bool Valid
		{
			get
			{
				if (myMask == Mask.None)
					return true;
				string[] parts = Text.Split('.');
				if (parts.Length != 4)
					return false;
				foreach (string part in parts)
				{
					byte value;
					if (part.Length > 3 || !Byte.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out value))
						return false;
				}
				return true;
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			// control keys (backspace, copy, paste) stay allowed
			if (myMask == Mask.IP && !Char.IsControl(e.KeyChar) && !Char.IsDigit(e.KeyChar) && e.KeyChar != '.')
				e.Handled = true;
			base.OnKeyPress(e);
		}
	}
}
