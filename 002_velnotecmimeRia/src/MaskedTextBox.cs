using System;
using System.Globalization;
using System.Windows.Forms;

namespace MaskedTextBox
{
	/// <summary>
	/// Text box of a Masked kind; Valid tells whether the text is complete for that kind. It takes
	/// every key (the PPP dialog's hex ACCM box is of kind IP too).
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
	}
}
