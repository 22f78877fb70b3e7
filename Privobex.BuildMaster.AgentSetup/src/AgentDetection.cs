/*
 * Looks up the agent's install location from a value in the local machine registry.
 */
using Microsoft.Win32;
using System;

namespace Privobex.BuildMaster.Setup
{
    static class AgentDetection
    {
        public static readonly Guid UpgradeCode = new Guid("e9de9133-25a8-4c69-b097-d8d80607ac21");

        public static string GetRootInstallPath()
        {
            // Opened read-only; a missing key or a missing AgentInstallRoot value yields null
            // instead of throwing.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Privobex\BuildMaster", false))
            {
                if (key == null)
                    return null;

                var value = key.GetValue("AgentInstallRoot");
                return value != null ? value.ToString() : null;
            }
        }
    }
}
