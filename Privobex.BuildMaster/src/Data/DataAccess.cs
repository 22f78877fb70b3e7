using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Privobex.BuildMaster.Templating;
using VariableInfo = Privobex.BuildMaster.Util.Variables;

namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// Provides utility functionality for creating parameter lists and executing SQL calls.
    /// </summary>
    public static class DUtil
    {
        #region Public Methods
        /// <summary>
        /// Gets the specified configuration file by looking up values in the qvcsm_CONFIGURATION_FILE_VERSIONS_Extended table 
        /// and retrieving it from version control.
        /// </summary>
        /// <param name="configFile">The configuration file whose contents will be retrieved.</param>
        /// <param name="logMessage">TRhe logger to use to log messages.</param>
        public static byte[] GetConfigurationFileContents(Tables.ConfigurationFileVersions_Extended configFile, Action<string> logMessage, string releaseNumber, int serverId)
        {
            // Uses the template for the given release rather than forcing the most recent one.
            return GetConfigurationFileContents(configFile, logMessage, releaseNumber, serverId, false);
        }
        /// <summary>
        /// Gets the specified configuration file by looking up values in the qvcsm_CONFIGURATION_FILE_VERSIONS_Extended table 
        /// and retrieving it from version control.
        /// </summary>
        /// <param name="configFile">The configuration file whose contents will be retrieved.</param>
        /// <param name="logMessage">TRhe logger to use to log messages.</param>
        public static byte[] GetConfigurationFileContents(Tables.ConfigurationFileVersions_Extended configFile, Action<string> logMessage, string releaseNumber, int serverId, bool forceMostRecentTemplate)
        {
            // A null logger is replaced by a no-op so the calls below need no null checks.
            Action<string> logMessage2 = logMessage ?? (s => { });
            logMessage2("Loading system scope variables.");

            // Scope variables are loaded first so that instance entries parsed later can override
            // them. ToDictionary throws if two variables share a name.
            var replacements = VariableInfo.EnumerateVariables(configFile.Environment_Id, serverId, configFile.ApplicationGroup_Id, configFile.Application_Id, configFile.Deployable_Id)
                .ToDictionary(v => v.Name, v => v.Value);

            var content = configFile.File_Bytes;

            // With no instance name the file's own bytes are processed directly as the template.
            if (configFile.Template_Instance_Name != null)
            {
                logMessage2("Loading template variables from \"" + configFile.Template_Instance_Name + "\" instance...");
                // Passing null for the release makes the lookup ignore the release number, so the
                // most recent template is used when forceMostRecentTemplate is set.
                var template = StoredProcs.ConfigurationFiles_GetConfigurationFileVersion(configFile.ConfigurationFile_Id, configFile.Template_Instance_Name, null, forceMostRecentTemplate ? null : releaseNumber).Execute().FirstOrDefault();
                if (template == null)
                {
                    logMessage2("Template instance \"" + configFile.Template_Instance_Name + "\" has no stored version for the requested release.");
                    throw new InvalidOperationException("Template instance \"" + configFile.Template_Instance_Name + "\" has no stored version for the requested release.");
                }
                ParseTemplateVariables(replacements, configFile, template);
                // When an instance is named, the stored file bytes act as key=value entries and
                // the template's bytes become the content that is processed.
                content = template.File_Bytes;
            }

            logMessage2("Applying template and system scope variables...");

            return ReplaceVariables(replacements, content);
        }
        /// <summary>
        /// Adds each key=value line of the configuration file's bytes to replacements; the template
        /// argument is not read here.
        /// </summary>
        internal static void ParseTemplateVariables(Dictionary<string, string> replacements, Tables.ConfigurationFileVersions_Extended configFile, Tables.ConfigurationFileVersions_Extended template)
        {
            //extract values from config file.

            var reader = new StringReader(Encoding.UTF8.GetString(configFile.File_Bytes)).ReadToEnd();


            // Both CRLF and LF line endings are accepted; a trailing CR on its own stays part of
            // the value.
            var configEntries = Regex.Split(reader, "\r?\n");
            string[] parts;
            foreach (string configEntry in configEntries)
            {
                // Blank or whitespace-only lines are skipped and never become keys.
                if (configEntry.Trim() == String.Empty)
                    continue;

                // The limit of 2 splits only on the first '=', so "conn=a=b" gives key "conn" and
                // value "a=b". Spaces around the key are kept, so "a = 1" yields the key "a ".
                parts = configEntry.Split(new[] { '=' }, 2);

                //handle case where there is no equal char
                if (parts.Length != 2)
                    parts = new[] { parts[0], null };

                // Later entries overwrite earlier ones, so a key from the instance file replaces a
                // scope variable of the same name, and a key repeated in the file keeps its last
                // value. A line with no '=' stores the whole line as the key with a null value.
                replacements[parts[0]] = parts[1];
            }
        }
        /// <summary>
        /// Runs the template engine over fileContents with every replacement exposed as a column of
        /// table VARS in dataset SYSTEM.
        /// </summary>
        internal static byte[] ReplaceVariables(Dictionary<string, string> replacements, byte[] fileContents)
        {
            // Build up a dataset for the template engine out of the replacements dictionary
            DataTable table = new DataTable("VARS");
            // The single row holds every variable as a column, so the template engine sees one
            // record of values.
            table.Rows.Add(table.NewRow());
            foreach (var replacement in replacements)
            {
                // Column names in a DataTable are compared without regard to case by default, so a
                // second key that differs only in case is dropped and the first value is kept.
                if (!table.Columns.Contains(replacement.Key))
                {
                    table.Columns.Add(replacement.Key, typeof(string));
                    table.Rows[0][replacement.Key] = replacement.Value;
                }
            }
            DataSet dataset = new DataSet("SYSTEM");
            dataset.Tables.Add(table);

            StringWriter destination = new StringWriter();

            // The template is decoded and the result encoded with the system default code page,
            // not UTF-8, while the instance file is read as UTF-8 in ParseTemplateVariables.
            new Template(Encoding.Default.GetString(fileContents)).Process(new DataContext(dataset), destination);
            return Encoding.Default.GetBytes(destination.ToString());
        }
        #endregion
    }

    /// <summary>
    /// Name, length and base SqlDbType of each database custom column type, kept in step with the
    /// database definitions.
    /// </summary>
    public static class UDT
    {
        /// <summary>
        /// The user defined data type representing a build number.
        /// </summary>
        public static class BUILDNUMBER
        {
            /// <summary>
            /// The user defined data type name of BUILDNUMBER.
            /// </summary>
            public const string Name = "BUILDNUMBER";

            /// <summary>
            /// The user defined data type length of BUILDNUMBER.
            /// </summary>
            public const int Size = 10;

            /// <summary>
            /// The base .NET data type of the BUILDNUMBER user defined data type.
            /// </summary>
            public const SqlDbType Type = SqlDbType.VarChar;
        }
        /// <summary>
        /// The user defined data type representing a release number.
        /// </summary>
        public static class RELEASENUMBER
        {
            /// <summary>
            /// The user defined data type name of RELEASENUMBER.
            /// </summary>
            public const string Name = "RELEASENUMBER";

            /// <summary>
            /// The user defined data type length of RELEASENUMBER.
            /// </summary>
            public const int Size = 10;

            /// <summary>
            /// The base .NET data type of the RELEASENUMBER user defined data type.
            /// </summary>
            public const SqlDbType Type = SqlDbType.VarChar;
        }
        /// <summary>
        /// The user defined data type representing the name of a user account.
        /// </summary>
        public static class USERNAME
        {
            /// <summary>
            /// The user defined data type name of USERNAME.
            /// </summary>
            public const string Name = "USERNAME";

            /// <summary>
            /// The user defined data type length of USERNAME.
            /// </summary>
            public const int Size = 255;

            /// <summary>
            /// The base .NET data type of the USERNAME user defined data type.
            /// </summary>
            public const SqlDbType Type = SqlDbType.VarChar;
        }
        /// <summary>
        /// The user defined data type representing a variable-usage indicator.
        /// </summary>
        public static class VARIABLEUSAGE
        {
            /// <summary>
            /// The user defined data type name of VARIABLEUSAGE.
            /// </summary>
            public const string Name = "VARIABLEUSAGE";

            /// <summary>
            /// The user defined data type length of VARIABLEUSAGE.
            /// </summary>
            public const int Size = 1;

            /// <summary>
            /// The base .NET data type of the VARIABLEUSAGE user defined data type.
            /// </summary>
            public const SqlDbType Type = SqlDbType.Char;
        }
        /// <summary>
        /// The user defined data type representing a Y/N indicator.
        /// </summary>
        public static class YNINDICATOR
        {
            /// <summary>
            /// The user defined data type name of YNINDICATOR.
            /// </summary>
            public const string Name = "YNINDICATOR";

            /// <summary>
            /// The user defined data type length of YNINDICATOR.
            /// </summary>
            public const int Size = 1;

            /// <summary>
            /// The base .NET data type of the YNINDICATOR user defined data type.
            /// </summary>
            public const SqlDbType Type = SqlDbType.Char;
        }
    }
}
