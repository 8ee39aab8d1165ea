/*
 * Checks, for passwords of 1, 6 and 16 characters, that mimeRiaPassword.Encode yields 2n+1
 * characters and that Decode gives the input back.
 */
using velnotec.mimeRia;
using Xunit;

namespace mimeRia.Tests
{
	public class PasswordTests
	{
		[Fact]
		public void EncodedPasswordDecodesToItself()
		{
			foreach (string pwd in new[] { "SECRET", "A", "PASSWORD12345678" })
			{
				string encoded = mimeRiaPassword.Encode(pwd);
				Assert.Equal(2 * pwd.Length + 1, encoded.Length);
				Assert.Equal(pwd, mimeRiaPassword.Decode(encoded));
			}
		}
	}
}
