using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.GeneralExecutions;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Extensibility.ManualExecutions
{
    /// <summary>
    /// Saves a new version of every configuration file instance whose latest version uses the
    /// %-style variable syntax (%name%), with each such reference written in the $-style syntax.
    /// </summary>
    public sealed class MigrateLegacyConfigurationFilesExecution : GeneralExecution
    {
        private static readonly Regex LegacyVariable = new(@"%(?<name>[A-Za-z][A-Za-z0-9_\-]*)%");

        public override Task ExecuteAsync(IGeneralExecutionContext context)
        {
            int migrated = 0;
            foreach (var instance in DB.ConfigurationFiles_GetConfigurationFileInstances().Where(i => i.LatestVersion_File_Bytes != null))
            {
                var text = Encoding.UTF8.GetString(instance.LatestVersion_File_Bytes);
                if (!LegacyVariable.IsMatch(text))
                    continue;

                // A name glued to the text after it is braced so that the text is not read as part of the name.
                var converted = LegacyVariable.Replace(
                    text,
                    m => m.Index + m.Length < text.Length && IsNameChar(text[m.Index + m.Length]) ? "${" + m.Groups["name"].Value + "}" : "$" + m.Groups["name"].Value
                );

                var xml = new XElement(
                    "ConfigFiles",
                    new XElement(
                        "Version",
                        new XAttribute("Instance_Name", instance.Instance_Name),
                        new XAttribute("VersionNotes_Text", "Migrated from the %-style variable syntax."),
                        new XAttribute("File_Bytes", System.Convert.ToBase64String(Encoding.UTF8.GetBytes(converted)))
                    )
                );
                DB.ConfigurationFiles_CreateConfigurationFileVersions(instance.ConfigurationFile_Id, xml.ToString(), null);

                context.Log.LogInformation($"Migrated the {instance.Instance_Name} instance of configuration file {instance.ConfigurationFile_Id}.");
                migrated++;
            }

            context.Log.LogInformation($"{migrated} configuration file instance(s) migrated.");
            return Task.CompletedTask;
        }

        private static bool IsNameChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '-';
    }
}
