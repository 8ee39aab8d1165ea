using System.Collections;
using System.Collections.Generic;

using System.ComponentModel;
using System.ComponentModel.Design;

using System.Configuration;
using System.Configuration.Install;

using System.Management;

using System.ServiceProcess;


using velnotec.mimeRia.mimeRia232;

using log4net;      // log4net.dll needed!

namespace velnotec.mimeRia232.Service
{
    /// <summary>
    /// RunInstaller(true) lets the installer utility find this class and run the installers added
    /// in InitializeComponent.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        /// <summary>
        /// The service runs as LocalSystem, a built-in account, so no user name or password is set.
        /// </summary>
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;

        /// <summary>
        /// The service takes its name from mimeRia232WindowsService.Name and depends on the
        /// driver's HardwareID. The service control manager starts that dependency first and fails
        /// this start if it cannot.
        /// </summary>
        private System.ServiceProcess.ServiceInstaller serviceInstaller;

        private System.ComponentModel.Container components = null;

        public ProjectInstaller()
            : base()
        {
            // This call is required by the Designer.
            InitializeComponent();
        }

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        public override void Install(System.Collections.IDictionary savedState)
        {
            base.Install(savedState);
        }

        public override void Uninstall(IDictionary savedState)
        {
            // With no saved state, nothing is uninstalled and no error is raised.
            if (savedState != null)
            {
                base.Uninstall(savedState);
            }            
        }

        public override void Commit(IDictionary savedState)
        {
            // Commit runs only after every installer has succeeded, so the service is registered
            // before it is started.
            base.Commit(savedState);

            // this will run when the service is installed
            // start service right now

            ServiceController controller = new ServiceController(serviceInstaller.ServiceName);
            // Start only sends the start request and does not wait for Running. It throws if the
            // service cannot be started.
            controller.Start();
            controller.Close();
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller1
            // 
            this.serviceProcessInstaller1.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            // 
            // serviceInstaller
            // 
            this.serviceInstaller.ServiceName = mimeRia232WindowsService.Name;
            this.serviceInstaller.ServicesDependedOn = new string[] {
			mimeRia232DeviceDriver.HardwareID};
            this.serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;

            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller1,
            this.serviceInstaller});

        }
        
        #endregion

    }


}
