using System.IO;
using System.Xml;
using System.Xml.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Actions;
using Privobex.Serialization;

namespace Privobex.BuildMaster
{
    public static partial class Util
    {
        /// <summary>
        /// The action groups of the older deployment plans, linked or copied from one plan into another.
        /// </summary>
        public static class Plans
        {
            /// <summary>
            /// Adds the action group to the end of the deployment plan as a link: both plans share the
            /// group and its actions. Returns the plan's new action group id.
            /// </summary>
            public static int LinkActionGroup(int planActionGroupId, int? deploymentPlanId)
            {
                var group = GetActionGroup(planActionGroupId);
                return (int)DB.Plans_CreateDeploymentPlanActionGroup(deploymentPlanId, group.ActionGroup_Id, null, null, null, null, null, null, null, null, null, null);
            }

            /// <summary>
            /// Adds a copy of the action group and its actions to the end of the deployment plan.
            /// Returns the plan's new action group id.
            /// </summary>
            public static int CopyActionGroup(int planActionGroupId, int? deploymentPlanId)
            {
                var source = DB.Plans_GetDeploymentPlanActionGroup(planActionGroupId);
                var group = source.DeploymentPlanActionGroups_Extended.FirstOrDefault()
                    ?? throw new ArgumentException("There is no action group with id " + planActionGroupId + ".", nameof(planActionGroupId));

                var newId = (int)DB.Plans_CreateDeploymentPlanActionGroup(deploymentPlanId, null, group.ActionGroup_Name, group.ActionGroup_Description, group.Server_Id,
                    group.Server_Variable_Name, (string)group.Active_Indicator, (string)group.Parallel_Indicator, (string)group.Iterate_Servers_Indicator,
                    (string)group.Iterate_Deployables_Indicator, group.Predicate_Configuration, null);
                var newGroupId = GetActionGroup(newId).ActionGroup_Id;

                foreach (var action in source.ActionGroupActions_Extended.OrderBy(a => a.Action_Sequence))
                {
                    DB.Plans_CreateOrUpdateAction(newGroupId, null, action.Server_Id, action.Server_Variable_Name, action.Long_Description, action.ResumeNextOnFailure_Indicator,
                        action.Action_Configuration, action.Short_Description, action.Active_Indicator, action.Retry_Count, action.LogFailureAsWarning_Indicator,
                        action.Target_Server_Id, action.Target_Server_Variable_Name, action.ExtensionConfiguration_Id);
                }

                return newId;
            }

            /// <summary>How much a message of an import's validation weighs: a warning can be imported past, an error cannot.</summary>
            public enum ValidationLevel
            {
                Warning,
                Error
            }

            /// <summary>A message of an import's validation.</summary>
            public sealed record ValidationMessage(ValidationLevel Level, string Message);

            /// <summary>
            /// Writes the deployment plan's action groups and actions as XML (servers by name), as
            /// <see cref="ImportFromXml(int, int?, Stream)"/> and <see cref="UploadUtil.ImportFromXml"/> read it.
            /// </summary>
            public static void ExportToXml(int deploymentPlanId, XmlWriter writer)
            {
                var plan = DB.Plans_GetDeploymentPlan(deploymentPlanId);
                new XElement("DeploymentPlan",
                    new XAttribute("Name", plan.DeploymentPlans.FirstOrDefault()?.DeploymentPlan_Name ?? string.Empty),
                    from g in plan.DeploymentPlanActionGroups_Extended.OrderBy(g => g.DeploymentPlanActionGroup_Sequence)
                    select new XElement("ActionGroup",
                        Attr("Name", g.ActionGroup_Name), Attr("Description", g.ActionGroup_Description), Attr("Server", g.Server_Name),
                        Attr("ServerVariable", g.Server_Variable_Name), Attr("Active", (string)g.Active_Indicator), Attr("Parallel", (string)g.Parallel_Indicator),
                        Attr("IterateServers", (string)g.Iterate_Servers_Indicator), Attr("IterateDeployables", (string)g.Iterate_Deployables_Indicator),
                        string.IsNullOrEmpty(g.Predicate_Configuration) ? null : new XElement("Predicate", g.Predicate_Configuration),
                        from a in plan.ActionGroupActions_Extended.Where(a => a.ActionGroup_Id == g.ActionGroup_Id).OrderBy(a => a.Action_Sequence)
                        select new XElement("Action",
                            Attr("ShortDescription", a.Short_Description), Attr("LongDescription", a.Long_Description), Attr("Server", a.Server_Name),
                            Attr("ServerVariable", a.Server_Variable_Name), Attr("TargetServer", a.Target_Server_Name), Attr("TargetServerVariable", a.Target_Server_Variable_Name),
                            Attr("Active", (string)a.Active_Indicator), Attr("ResumeNextOnFailure", (string)a.ResumeNextOnFailure_Indicator),
                            Attr("LogFailureAsWarning", (string)a.LogFailureAsWarning_Indicator), Attr("RetryCount", a.Retry_Count?.ToString()),
                            new XElement("Configuration", a.Action_Configuration ?? string.Empty)
                        )
                    )
                ).WriteTo(writer);
            }

            /// <summary>The problems of an exported plan before it is imported into a new plan of the application (and environment).</summary>
            public static IEnumerable<ValidationMessage> ValidateXml(int applicationId, int? environmentId, Stream stream) => Validate(stream);

            /// <summary>
            /// Imports an exported plan as the deployment plan of the application (and environment), in place
            /// of the plans it had there; returns the new plan's id.
            /// </summary>
            public static int ImportFromXml(int applicationId, int? environmentId, Stream stream)
            {
                var document = Read(stream);
                foreach (var old in DB.Plans_GetDeploymentPlans(Domains.YN.No).ApplicationDeploymentPlans.Where(p => p.Application_Id == applicationId && p.Environment_Id == environmentId).ToList())
                    DB.Plans_DeleteDeploymentPlan(old.DeploymentPlan_Id);
                var planId = (int)StoredProcs.Plans_CreateOrUpdateDeploymentPlan(null, (string)document.Root.Attribute("Name"), null, applicationId, null, environmentId).Execute();
                AddActionGroups(planId, document);
                return planId;
            }

            /// <summary>The import of an exported plan's action groups into an existing deployment plan.</summary>
            public static class UploadUtil
            {
                /// <summary>The problems of an exported plan before its action groups are imported.</summary>
                public static IEnumerable<ValidationMessage> ValidateXml(Stream stream) => Validate(stream);

                /// <summary>Adds an exported plan's action groups (and their actions) to the end of the deployment plan.</summary>
                public static void ImportFromXml(int deploymentPlanId, Stream stream) => AddActionGroups(deploymentPlanId, Read(stream));
            }

            private static XAttribute Attr(string name, string value) => value == null ? null : new XAttribute(name, value);

            private static XDocument Read(Stream stream)
            {
                var document = XDocument.Load(stream);
                if (document.Root?.Name != "DeploymentPlan")
                    throw new InvalidDataException("The file is not an exported deployment plan.");
                return document;
            }

            private static List<ValidationMessage> Validate(Stream stream)
            {
                XDocument document;
                try
                {
                    document = Read(stream);
                }
                catch (Exception ex) when (ex is XmlException || ex is InvalidDataException)
                {
                    return [new ValidationMessage(ValidationLevel.Error, ex.Message)];
                }

                var messages = new List<ValidationMessage>();
                foreach (var group in document.Root.Elements("ActionGroup"))
                {
                    var groupName = (string)group.Attribute("Name") ?? "(unnamed group)";
                    foreach (var serverName in group.DescendantsAndSelf().SelectMany(e => new[] { (string)e.Attribute("Server"), (string)e.Attribute("TargetServer") }).Where(n => n != null).Distinct())
                    {
                        if (DB.Servers_GetServerByName(serverName) == null)
                            messages.Add(new ValidationMessage(ValidationLevel.Warning, $"{groupName}: there is no server named {serverName}; it is left unset."));
                    }

                    foreach (var action in group.Elements("Action"))
                    {
                        try
                        {
                            if (Persistence.DeserializeFromPersistedObjectXml((string)action.Element("Configuration")) is not ActionBase)
                                messages.Add(new ValidationMessage(ValidationLevel.Error, $"{groupName}: {(string)action.Attribute("ShortDescription")} is not an action."));
                        }
                        catch (Exception ex)
                        {
                            messages.Add(new ValidationMessage(ValidationLevel.Error, $"{groupName}: {(string)action.Attribute("ShortDescription")}: {ex.Message}"));
                        }
                    }
                }

                return messages;
            }

            private static void AddActionGroups(int deploymentPlanId, XDocument document)
            {
                foreach (var group in document.Root.Elements("ActionGroup"))
                {
                    var planActionGroupId = (int)DB.Plans_CreateDeploymentPlanActionGroup(deploymentPlanId, null, (string)group.Attribute("Name"), (string)group.Attribute("Description"),
                        ServerId(group, "Server"), (string)group.Attribute("ServerVariable"), (string)group.Attribute("Active"), (string)group.Attribute("Parallel"),
                        (string)group.Attribute("IterateServers"), (string)group.Attribute("IterateDeployables"), (string)group.Element("Predicate"), null);
                    var actionGroupId = GetActionGroup(planActionGroupId).ActionGroup_Id;

                    foreach (var action in group.Elements("Action"))
                    {
                        DB.Plans_CreateOrUpdateAction(actionGroupId, null, ServerId(action, "Server"), (string)action.Attribute("ServerVariable"), (string)action.Attribute("LongDescription"),
                            Flag(action, "ResumeNextOnFailure", false), (string)action.Element("Configuration"), (string)action.Attribute("ShortDescription"), Flag(action, "Active", true),
                            AH.ParseInt((string)action.Attribute("RetryCount")), Flag(action, "LogFailureAsWarning", false), ServerId(action, "TargetServer"),
                            (string)action.Attribute("TargetServerVariable"), null);
                    }
                }
            }

            private static int? ServerId(XElement element, string attribute)
            {
                var name = (string)element.Attribute(attribute);
                return name == null ? null : DB.Servers_GetServerByName(name)?.Server_Id;
            }

            private static bool Flag(XElement element, string attribute, bool defaultValue)
            {
                var value = (string)element.Attribute(attribute);
                return value == null ? defaultValue : value == Domains.YN.Yes;
            }

            private static Data.Tables.DeploymentPlanActionGroups_Extended GetActionGroup(int planActionGroupId)
                => DB.Plans_GetDeploymentPlanActionGroup(planActionGroupId).DeploymentPlanActionGroups_Extended.FirstOrDefault()
                    ?? throw new ArgumentException("There is no action group with id " + planActionGroupId + ".", nameof(planActionGroupId));
        }
    }
}
