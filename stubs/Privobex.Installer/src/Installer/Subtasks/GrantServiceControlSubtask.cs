// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using System.Diagnostics;
using System.Security.Principal;
using Privobex.Diagnostics;

namespace Privobex.Installer.Subtasks
{
    /// <summary>
    /// Lets an account query, start and stop a Windows service: an allow entry for the account's SID is added to
    /// the service's security descriptor (sc.exe sdshow, then sdset).
    /// </summary>
    public sealed class GrantServiceControlSubtask : InstallationSubtask
    {
        public string ServiceName { get; set; }
        public string UserName { get; set; }

        protected override void Execute()
        {
            this.Log(MessageLevel.Debug, $"Granting {this.UserName} control of service {this.ServiceName}...");
            var sddl = Sc($"sdshow \"{this.ServiceName}\"").Trim();
            var sid = new NTAccount(this.UserName).Translate(typeof(SecurityIdentifier)).Value;
            var ace = $"(A;;CCLCSWRPWPDTLOCRRC;;;{sid})";
            int system = sddl.IndexOf("S:", StringComparison.Ordinal);
            Sc($"sdset \"{this.ServiceName}\" {(system < 0 ? sddl + ace : sddl.Insert(system, ace))}");
        }

        private static string Sc(string args)
        {
            using (var sc = Process.Start(new ProcessStartInfo("sc.exe", args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                var output = sc.StandardOutput.ReadToEnd();
                sc.WaitForExit();
                if (sc.ExitCode != 0)
                    throw new InvalidOperationException($"sc.exe {args.Split(' ')[0]} exited with code {sc.ExitCode}: {output.Trim()}");
                return output;
            }
        }
    }
}
