/*
 * Registers the service with install tooling through RunInstaller(true), to run under the
 * LocalSystem account with the display name and description set in InitializeComponent; that name
 * is the same string RestApiService assigns to ServiceName.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Ixdalin.Vms.Backend.RestServiceHost.RestApi.Imp
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components                  = default;
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller        serviceInstaller       ;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // Only the designer container is released here; the two installers are owned by the
            // Installers collection.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        ///     Required method for Designer support - do not modify
        ///     the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            serviceProcessInstaller = new ServiceProcessInstaller();
            serviceInstaller = new ServiceInstaller();
            // 
            // serviceProcessInstaller
            // 
            serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            serviceProcessInstaller.Password = null;
            serviceProcessInstaller.Username = null;
            // 
            // serviceInstaller
            // 
            serviceInstaller.Description = "This service provides a REST-based configuration API for BVMS";
            serviceInstaller.ServiceName = "BVMS API Integration interface";
            // 
            // ProjectInstaller
            // 
            Installers.AddRange(new Installer[] { serviceProcessInstaller, serviceInstaller });
        }
        #endregion
    }
}
