using System.Windows.Forms;
using Privobex.BuildMaster.Configuration.AdminTool.Controls;

namespace Privobex.BuildMaster.Configuration.AdminTool
{
    /// <summary>Shows the service status control for the service named by the first argument.</summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var form = new Form { Text = "BuildMaster Admin Tool", ClientSize = new System.Drawing.Size(280, 40) };
            form.Controls.Add(new ServiceStatus { ServiceName = args.Length > 0 ? args[0] : "BuildMaster", Dock = DockStyle.Fill });
            System.Windows.Forms.Application.Run(form);
        }
    }
}
