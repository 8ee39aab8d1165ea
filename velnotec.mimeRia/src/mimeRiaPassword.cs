/*
 * Reversibly scrambles a password into printable text. Encode spreads each byte over two
 * characters: the first gets its 0xaa bits shifted down, the second its 0x55 bits. The 0x2a
 * positions are filled randomly until the character lies in 0x21–0x7e, and one extra character is
 * added for the terminating zero. Decode reverses this with mask 0x55.
 */
using System.Text;

namespace velnotec.mimeRia
{
	public class mimeRiaPassword
	{
		static bool ISGRAPH(byte x)
		{
			return x > 0x20 && x < 0x7f;
		}

		public static string Decode(string Password)
		{
			int i = 0;
			byte nibbleL, nibbleH;
			byte [] rawInput = Encoding.UTF8.GetBytes(Password + "\0\0\0\0");
			int inLength = Password.Length + 2;
			byte [] rawOutput = new byte[inLength];
			
			do
			{
				// For example, byte 0x41 can encode as 0x22, 0x41; (0x22 & 0x55) << 1 is 0 and
				// 0x41 & 0x55 is 0x41, which gives 0x41 back.
				nibbleH = (byte)((rawInput[2 * i] & 0x55) << 1);
				nibbleL = (byte)(rawInput[2 * i + 1] & 0x55);
				rawOutput[i] = (byte)(nibbleH | nibbleL);
				i++;
			} while (rawInput[2 * i] != 0);
			rawOutput[i] = 0;
			return Encoding.UTF8.GetString(rawOutput, 0, i).TrimEnd('\0');
		}

		public static string Encode(string Password)
		{
			int i = -1;
			byte b = 0;
			byte h, lastIndex;
			byte rawPasswordLength = (byte)Password.Length;
			byte encodedLength = (byte)(Password.Length * 2 + 1);
			byte [] rawEncoded = new byte[encodedLength];
			byte [] rawPassword = Encoding.UTF8.GetBytes(Password + '\0');
			System.Random rnd = new System.Random();
			
			lastIndex = (byte)(rawPasswordLength * 2);
			do
			{
				i++;
				if (i % 2 == 0)
				{
					b = rawPassword[i / 2];
					h = (byte)((b & 0xaa) >> 1);
				}
				else
				{
					h = (byte)(b & 0x55);
				}
				
				do {
					h = (byte)((h & 0x55) | ((byte)(rnd.Next()) & 0x2a));
				} while (!ISGRAPH(h));
				rawEncoded[i] = h;
			} while (i < lastIndex); // including '\0';
			return Encoding.UTF8.GetString(rawEncoded, 0, encodedLength);
		}
	}
}
