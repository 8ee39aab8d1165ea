// Stand-in for Windows' service installer classes (System.ServiceProcess stand-in): ServiceInstaller
// registers the service in the ServiceDatabase when the installer runs (e.g. Mono's installutil)
// and removes it on uninstall or rollback; the program is the installed assembly ("assemblypath").
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;

namespace System.ServiceProcess
{
	public enum ServiceAccount
	{
		LocalService = 0,
		NetworkService = 1,
		LocalSystem = 2,
		User = 3
	}

	public enum ServiceStartMode
	{
		Boot = 0,
		System = 1,
		Automatic = 2,
		Manual = 3,
		Disabled = 4
	}

	/// <summary>
	/// Account, Username and Password are stored but never used here. Windows runs the service
	/// under that account.
	/// </summary>
	public class ServiceProcessInstaller : ComponentInstaller
	{
		public ServiceAccount Account { get; set; } = ServiceAccount.User;
		public string Username { get; set; }
		public string Password { get; set; }

		public override void CopyFromComponent(IComponent component) { }
	}

	public class ServiceInstaller : ComponentInstaller
	{
		public string ServiceName { get; set; } = "";
		public string DisplayName { get; set; } = "";
		public string Description { get; set; } = "";
		public string[] ServicesDependedOn { get; set; } = new string[0];
		public ServiceStartMode StartType { get; set; } = ServiceStartMode.Manual;

		public override void CopyFromComponent(IComponent component)
		{
			ServiceBase service = component as ServiceBase;
			if (service == null)
				throw new ArgumentException("Component must be a ServiceBase.");
			ServiceName = service.ServiceName;
		}

		public override void Install(IDictionary stateSaver)
		{
			base.Install(stateSaver);

			string path = Context == null ? null : Context.Parameters["assemblypath"];
			if (string.IsNullOrEmpty(path))
				throw new InstallException("No assemblypath parameter: the service's program is not known.");
			if (Array.IndexOf(ServiceDatabase.Names(), ServiceName) >= 0)
				throw new Win32Exception(1073, "The specified service already exists.");

			Dictionary<string, string> values = new Dictionary<string, string>();
			values["DisplayName"] = DisplayName == "" ? ServiceName : DisplayName;
			values["Description"] = Description;
			values["ImagePath"] = "\"" + path + "\"";
			values["StartType"] = StartType.ToString();
			values["DependOnService"] = string.Join(",", ServicesDependedOn);
			ServiceDatabase.Register(ServiceName, values);
			stateSaver["registered:" + ServiceName] = true;
		}

		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall(savedState);
			ServiceDatabase.Delete(ServiceName);
		}

		public override void Rollback(IDictionary savedState)
		{
			base.Rollback(savedState);
			if (savedState != null && savedState.Contains("registered:" + ServiceName))
				ServiceDatabase.Delete(ServiceName);
		}
	}
}
