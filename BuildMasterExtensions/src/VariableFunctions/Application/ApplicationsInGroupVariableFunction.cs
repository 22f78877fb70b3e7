/*
 * Lists the names of applications whose group lies under a named application group. All groups are
 * loaded from the database into a map keyed by group ID, and the named group is found during the
 * same pass. An ApplicationGroupChain built from that map then answers the ancestry test for each
 * application's group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;

namespace Privobex.BuildMaster.Extensibility.VariableFunctions.Application
{
    [ScriptAlias("ApplicationsInGroup")]
    [Description("list of applications which belong to the specified application group")]
    [Tag("applications")]
    public sealed class ApplicationsInGroupVariableFunction : VectorVariableFunction
    {
        [ScriptAlias("groupName")]
        [VariableFunctionParameter(0)]
        public string ApplicationGroupName { get; set; }

        protected override IEnumerable EvaluateVector(IVariableFunctionContext context)
        {
            ApplicationGroups globalGroup = null;
    
            ApplicationGroupChain allGroupsChain;
            List<Applications_Extended> allApplications;
            using (var dc = new DB.Context())
            {
                var allGroupsList = new SortedList<int, ApplicationGroups>();
                // Group names are matched case-insensitively. If several groups share a name under
                // that comparison, the last one read wins.
                foreach (var group in dc.ApplicationGroups_GetApplicationGroups())
                {
                    if (string.Equals(group.ApplicationGroup_Name, this.ApplicationGroupName, StringComparison.OrdinalIgnoreCase))
                        globalGroup = group;

                    // SortedList.Add throws ArgumentException if two groups report the same ID.
                    allGroupsList.Add(group.ApplicationGroup_Id, group);
                }

                // An unknown group name is an error rather than an empty list.
                if (globalGroup == null)
                    throw new InvalidOperationException("Invalid application group: " + this.ApplicationGroupName);

                allGroupsChain = new ApplicationGroupChain(allGroupsList);
                allApplications = ApplicationCache.GetApplications(false).ToList();
            }

            var allApplicationsInGlobalGroup = new List<string>();
            foreach (var application in allApplications)
            {
                // Applications with no group are never included.
                if (application.ApplicationGroup_Id != null)
                {
                    // The named group's ID is passed first and the application's own group ID
                    // second.
                    if (allGroupsChain.IsDescendantOfGroup(globalGroup.ApplicationGroup_Id, application.ApplicationGroup_Id.Value))
                    {
                        allApplicationsInGlobalGroup.Add(application.Application_Name);
                    }
                }
            }

            return allApplicationsInGlobalGroup;
        }
    }
}
