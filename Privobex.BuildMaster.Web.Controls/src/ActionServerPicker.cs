/*
 * Renders a hidden server selector plus an inline script that turns it into a grouped list, and
 * checks posted server ids against that same list. CreateChildControls builds the list once
 * through GetScriptArgs. GetScriptArgs loads environments and servers, lets FilterServers handlers
 * narrow the servers, then splits them into environment servers, other servers and application
 * variables. Render serialises the list into the script call. When SecuredTaskRequired is set,
 * LoadPostData calls EnsureChildControls so the list exists before it validates a posted id. The
 * Value string holds either a numeric server id or a "$"-prefixed variable name.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Security;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.Data;
using Privobex.Diagnostics;
using static Privobex.PrivobexLib.Util;
using Privobex.Web;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// Hidden field holding a server id or a "$"-prefixed variable name; the client script renders
    /// it as a grouped Select2 list.
    /// </summary>
    public sealed class ActionServerPicker : HiddenField
    {
        /// <summary>
        /// Built by CreateChildControls and shared by Render, which serialises it, and
        /// LoadPostData, which checks posted ids against its groups.
        /// </summary>
        private ScriptArgs scriptArgs;

        /// <summary>
        /// Raised once per GetScriptArgs call; handlers see the servers already narrowed by
        /// ShowGroups and may replace the list before it is grouped.
        /// </summary>
        [Undisclosed]
        public event EventHandler<FilterServersEventArgs> FilterServers;

        /// <summary>
        /// Static ClientIDMode keeps ClientID equal to ID, which the inline script uses as its
        /// jQuery selector. ShowGroups starts true, so group-type servers are listed unless a
        /// caller turns it off.
        /// </summary>
        public ActionServerPicker()
        {
            this.ClientIDMode = ClientIDMode.Static;
            this.ShowGroups = true;
            this.DefaultText = "(not selected)";
            ControlDefaulter.InitializeControl(this);
        }

        public bool ShowGroups { get; set; }
        public int? ApplicationId { get; set; }
        public int? EnvironmentId { get; set; }
        public int? ServerId
        {
            get { return AH.ParseInt(this.Value); }
            set
            {
                // Assigning null leaves the current value unchanged.
                if (value.HasValue)
                    this.Value = value.ToString();
            }
        }
        public string ServerVariableName
        {
            get
            {
                var expr = this.Value;
                // Example: "${Web Server}" yields "Web Server"; braces and spaces are trimmed from
                // both ends. A lone "$" yields null.
                if (expr != null && expr.Length > 1 && expr[0] == '$')
                    return expr.Substring(1).Trim(new[] { '{', '}', ' ' });
                else
                    return null;
            }
            // Null or empty input is ignored and the current value stays. Example: assigning "Web
            // Server" stores "$Web Server", which the getter reads back as "Web Server".
            set
            {
                if (!string.IsNullOrEmpty(value))
                    this.Value = "$" + value;
            }
        }
        public string Class { get; set; }
        public string DefaultText { get; set; }
        public bool ShowInherited { get; set; }
        /// <summary>
        /// LoadPostData only checks whether this is set; the number itself is not read in this
        /// class.
        /// </summary>
        public int? SecuredTaskRequired { get; set; }
        /// <summary>
        /// Sent to the script as allowClear.
        /// </summary>
        public bool ShowNotSpecified { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            this.IncludeClientResourceInPage(ControlResources.inedobm_actionserverpicker);
            base.OnPreRender(e);
        }
        protected override void Render(HtmlTextWriter writer)
        {
            // Must come before base.Render, because attributes added to the writer attach to the
            // next tag it opens, which is the hidden input.
            if (!string.IsNullOrWhiteSpace(this.Class))
                writer.AddAttribute(HtmlTextWriterAttribute.Class, this.Class);

            base.Render(writer);
            writer.Write("<script type=\"text/javascript\">");
            writer.Write("$(function(){");
            writer.Write("$('#{0}').inedobm_actionserverpicker(", this.ClientID);
            // ScriptArgs property names are written as they stand, so renaming one changes the
            // JSON the client script receives.
            JavaScript.WriteJson(writer, this.scriptArgs);
            writer.Write(");");
            writer.Write("});");
            writer.Write("</script>");
        }

        /// <summary>
        /// When SecuredTaskRequired is set, a posted positive server id must be one of the ids
        /// offered in the list, otherwise a SecurityException is thrown.
        /// </summary>
        protected override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            var value = base.LoadPostData(postDataKey, postCollection);

            // The base returns true only when the posted value differs from the current one, so
            // the id check below runs only on a change.
            if (value)
            {
                if (this.SecuredTaskRequired != null)
                {
                    // Builds scriptArgs so the posted id can be checked against the same list the
                    // page offered.
                    this.EnsureChildControls();

                    var postValue = this.Value;
                    if (string.IsNullOrEmpty(postValue))
                        return value;

                    // Variable values such as "$x" parse to 0 and skip the check.
                    var serverId = AH.ParseInt(postValue).GetValueOrDefault();

                    // Example: groups holding "3", "7" and "$Db" give the set {3, 7}; a posted "5"
                    // throws, while "7" passes.
                    if (serverId > 0)
                    {
                        var ids = this.scriptArgs.servers
                            .SelectMany(g => g.children)
                            .Select(s => AH.ParseInt(s.id).GetValueOrDefault())
                            .Where(s => s != 0)
                            .ToHashSet();

                        if (!ids.Contains(serverId))
                            throw new SecurityException();
                    }
                }
            }

            return value;
        }
        protected override void CreateChildControls()
        {
            this.scriptArgs = this.GetScriptArgs();
        }
        
        private void OnFilterServers(FilterServersEventArgs e)
        {
            // A null argument is rejected before any handler runs.
            if (e == null)
                throw new ArgumentNullException("e");

            // With no subscribers, the servers are used exactly as passed in.
            if (this.FilterServers != null)
                this.FilterServers(this, e);
        }
        private ScriptArgs GetScriptArgs()
        {
            HashSet<int> serversInEnvironment = null;
            string envTitle;
            // Loads environments, servers and their environment links in one call.
            var envs = DB.Environments_GetEnvironmentsAndServers((YNIndicator)YN.No, (YNIndicator)YN.No);

            // Collects the ids of servers linked to the chosen environment. If the environment is
            // not found, envTitle stays null but the linked ids are still used.
            if (this.EnvironmentId != null)
            {
                serversInEnvironment = envs.EnvironmentServers_Extended.Where(s => s.Environment_Id == this.EnvironmentId).Select(s => s.Server_Id).ToHashSet();
                var env = envs.Environments_Extended.FirstOrDefault(e => e.Environment_Id == this.EnvironmentId);
                if (env != null)
                    envTitle = env.Environment_Name;
                else
                    envTitle = null;
            }
            else
            {
                // With no environment, every server falls into the "Servers" group.
                envTitle = null;
                serversInEnvironment = new HashSet<int>();
            }

            // With ShowGroups false, group-type servers are removed before handlers see the list.
            var args = new FilterServersEventArgs
            (
                envs.Servers.Where(s => this.ShowGroups || s.ServerType_Code != ServerTypeCodes.Group),
                envs.EnvironmentServers_Extended
            );

            this.OnFilterServers(args);

            // A handler may set Servers to null; that is treated as no servers.
            var servers = (args.Servers ?? Enumerable.Empty<Data.Tables.Servers>()).ToList();

            // OrderByDescending on a bool puts the server with id 1 ahead of the rest, then sorts
            // by name. Example: ids 1 "Zeta" and 2 "Alpha" give Zeta, then Alpha.
            var envServers = servers
            .Where(s => serversInEnvironment.Contains(s.Server_Id))
            .OrderByDescending(s => s.Server_Id == 1)
            .ThenBy(s => s.Server_Name)
            .Select(s => new ScriptArgs.Server
            {
                id = s.Server_Id.ToString(),
                text = s.Server_Name,
                type = s.ServerType_Code
            })
            .ToList();

            // The complement of envServers, so each remaining server lands in exactly one of the
            // two groups.
            var otherServers = servers
            .Where(s => !serversInEnvironment.Contains(s.Server_Id))
            .OrderByDescending(s => s.Server_Id == 1)
            .ThenBy(s => s.Server_Name)
            .Select(s => new ScriptArgs.Server
            {
                id = s.Server_Id.ToString(),
                text = s.Server_Name,
                type = s.ServerType_Code
            })
            .ToList();

            // Variable names differing only in case appear once.
            var variableServers = DB.Variables_GetVariableDeclarations(null, this.ApplicationId, null, null)
                .Select(v => "$" + v.Variable_Name)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(v => v)
                .Select(v => new ScriptArgs.Server
                {
                    id = v,
                    text = v,
                    type = ServerTypeCodes.Server
                })
                .ToList();

            // Empty groups are dropped so the picker shows no empty headings. With an unknown
            // environment the first heading is " Servers".
            return new ScriptArgs
            {
                // puts the environment servers first
                servers = new[]
                {
                    new ScriptArgs.Group { text = envTitle + " Servers", children = envServers },
                    new ScriptArgs.Group { text = "Servers", children = otherServers },
                    new ScriptArgs.Group { text = "Variables", children = variableServers }
                }.Where(s => s.children.Count > 0).ToList(),
                placeholderText = this.DefaultText,
                allowClear = this.ShowNotSpecified,
                showInherited = this.ShowInherited
            };
        }

        /// <summary>
        /// Shape of the JSON passed to the client script. Each group becomes a heading, and each
        /// child id is either a server id as text or a "$"-prefixed variable name.
        /// </summary>
        private sealed class ScriptArgs
        {
            public List<Group> servers { get; set; }
            public string placeholderText { get; set; }
            public bool allowClear { get; set; }
            public bool showInherited { get; set; }
            public string width { get; set; }

            public sealed class Group
            {
                public string text { get; set; }
                public List<Server> children { get; set; }
            }

            public sealed class Server
            {
                public string id { get; set; }
                public string text { get; set; }
                public string type { get; set; }
            }
        }
    }
}
