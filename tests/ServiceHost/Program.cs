using System.ServiceProcess;
using velnotec.mimeRia.mimeRia232;

namespace mimeRia.Tests
{
	/// <summary>
	/// Stands for the mimeRia232 service under its name: custom command TryStop stops it, as the
	/// service does when no connection is open.
	/// </summary>
	public class ServiceHost : ServiceBase
	{
		public ServiceHost()
		{
			ServiceName = mimeRia232WindowsService.Name;
		}

		protected override void OnCustomCommand(int command)
		{
			if (command == (int)mimeRia232WindowsService.CustomCommand.TryStop)
				new ServiceController(ServiceName).Stop();
		}

		public static void Main()
		{
			ServiceBase.Run(new ServiceBase[] { new ServiceHost() });
		}
	}
}
