/*
 * Registers the service installer, which holds the designer-configured LocalSystem account and
 * service name.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace PrinterMessageService
{
    [System.ComponentModel.RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
