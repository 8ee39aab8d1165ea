/*
 * Reports whether the current Windows user is in the built-in Administrators role, tracing the
 * user name and the result.
 */
using System.Security.Principal;
using System.Diagnostics;

namespace velnotec.mimeRia
{
	public class mimeRiaSecurity
	{

		public static bool IsAdmin()
		{
			WindowsIdentity identity = WindowsIdentity.GetCurrent();
		    WindowsPrincipal principal = new WindowsPrincipal(identity);
		    bool result = principal.IsInRole (WindowsBuiltInRole.Administrator);
			Trace.WriteLine(string.Format("mimeRia Config: principal \"{0}\" is {1}Administrator", identity.Name, result ? "" : "not "));
			return result;
		}
	}
}
