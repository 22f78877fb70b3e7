/*
 * Builds variable templates for build schedules, releases, builds, executions and promotions by
 * pairing variable declarations with starting values. Each static factory first gathers
 * name-to-value pairs into a dictionary whose keys ignore case. It then calls a private
 * constructor, which loads the application's declarations and keeps those whose scope code is in
 * the given list and, when a stage name is given, whose stage matches it. Both sets are handed to
 * the base VariableTemplate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Variables
{
    internal sealed class LegacyVariableTemplate : VariableTemplate
    {
        /// <summary>
        /// A null stage name keeps declarations of every stage; otherwise stages match ignoring
        /// case, so "Test" keeps "test". The filtered list is returned wrapped read-only.
        /// </summary>
        private static IList<Data.Tables.VariableDeclarations> GetVariableDeclarations(int applicationId, string[] scopes, string stageName)
        { 
            if (scopes == null) throw new ArgumentNullException("scopes");

            return new DB.Context(false)
                .Variables_GetVariableDeclarations(null, applicationId, null, null)
                .Where(v => scopes.Contains(v.Scope_Code))
                .Where(v => stageName == null || string.Equals(v.Scoped_PipelineStage_Name, stageName, StringComparison.OrdinalIgnoreCase))
                .ToList()
                .AsReadOnly();
        }

        private LegacyVariableTemplate(int applicationId, string[] scopes, IDictionary<string, string> initialValues, string stageName)
            : base(GetVariableDeclarations(applicationId, scopes, stageName), initialValues)
        {

        }
        private LegacyVariableTemplate(int applicationId, string[] scopes, IDictionary<string, string> initialValues)
            : this(applicationId, scopes, initialValues, null)
        { 
        }

        public static LegacyVariableTemplate CreateForBuildSchedule(int applicationId, int? buildScheduleId)
        {
            // Each value is the stored value, or the default when that is null. Because keys
            // ignore case, definitions named "Path" and "PATH" make ToDictionary throw
            // ArgumentException.
            var initialValues = DB.BuildSchedules_GetBuildSchedule(buildScheduleId)
                .BuildScheduleVariableDefinitions_Extended
                .ToDictionary(v => v.Variable_Name, v => v.Value_Text ?? v.DefaultValue_Text, StringComparer.OrdinalIgnoreCase);

            return new LegacyVariableTemplate(applicationId, new[] { VariableScope.Build }, initialValues);
        }
        public static LegacyVariableTemplate CreateForRelease(int applicationId, int? releaseId)
        {
            // With a null releaseId, the application id selects the definitions; otherwise the
            // application argument is null and the release id alone selects them.
            var initialValues = DB.Variables_GetVariableDefinitions(null, null, null, null, releaseId == null ? (int?)applicationId : null, null, releaseId, null, null)
                .Where(v => v.Scope_Code == VariableScope.Release)
                .ToDictionary(v => v.Variable_Name, v => v.Value_Text ?? v.DefaultValue_Text, StringComparer.OrdinalIgnoreCase);

            return new LegacyVariableTemplate(applicationId, new[] { VariableScope.Release }, initialValues);
        }
        public static LegacyVariableTemplate CreateForBuild(int applicationId)
        {
            // Takes the application's Build-scope definitions, with a null value falling back to
            // its default.
            var initialValues = DB.Variables_GetVariableDefinitions(null, null, null, null, applicationId, null, null, null, null)
                .Where(v => v.Scope_Code == VariableScope.Build)
                .ToDictionary(v => v.Variable_Name, v => v.Value_Text ?? v.DefaultValue_Text, StringComparer.OrdinalIgnoreCase);

            return new LegacyVariableTemplate(applicationId, new[] { VariableScope.Build }, initialValues);
        }
        public static LegacyVariableTemplate CreateForExecution(Data.Tables.BuildExecutions_Extended execution)
        {
            // Only Value_Text is taken, with no default fallback, and no scope filter is applied.
            // The scope list and the execution's stage below narrow the declarations instead.
            var initialValues = DB.Variables_GetVariableDefinitions(null, null, null, null, execution.Application_Id, null, null, null, execution.Execution_Id)
                .ToDictionary(v => v.Variable_Name, v => v.Value_Text, StringComparer.OrdinalIgnoreCase);

            return new LegacyVariableTemplate(execution.Application_Id, new[] { VariableScope.Execution, VariableScope.Promotion }, initialValues, execution.PipelineStage_Name);
        }
        public static LegacyVariableTemplate CreateForPromotion(int applicationId, string stageName)
        {
            // Values follow the same rule as for executions, but definitions are filtered to
            // Execution and Promotion scopes here, and the stage comes from the caller.
            var initialValues = DB.Variables_GetVariableDefinitions(null, null, null, null, applicationId, null, null, null, null)
                .Where(v => v.Scope_Code == VariableScope.Execution || v.Scope_Code == VariableScope.Promotion)
                .ToDictionary(v => v.Variable_Name, v => v.Value_Text, StringComparer.OrdinalIgnoreCase);

            return new LegacyVariableTemplate(applicationId, new[] { VariableScope.Execution, VariableScope.Promotion }, initialValues, stageName);
        }
    }
}
