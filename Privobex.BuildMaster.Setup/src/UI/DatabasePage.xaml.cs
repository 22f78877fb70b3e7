/*
 * Code-behind for a setup page. Its constructor loads the XAML-defined content, and the class adds
 * no logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Privobex.Installer.Configuration;
using Privobex.Installer.Configuration.Sql;
using Privobex.Installer.UI;
using Privobex.BuildMaster.Setup.Properties;

namespace Privobex.BuildMaster.Setup.UI
{
    public partial class DatabasePage : InstallerPageBase
    {
        public DatabasePage()
        {
            this.InitializeComponent();
        }
    }
}
