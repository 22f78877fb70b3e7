/*
 * Provides a text box that collects one or more user or group names from a directory provider and
 * keeps them as a semicolon-separated list in Text. Its settings live in view state. Render emits
 * a script that binds a client-side browser plugin to the box. The script points the plugin at a
 * dynamic URL served by GetUsersAndGroups, which searches the provider and returns an HTML table
 * of matches. On postback, server validation splits the text into principals and checks the count
 * and the provider. When enabled, it also looks each name up and writes back the spelling the
 * provider returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Extensibility.Providers.UserDirectory;
using Privobex.BuildMaster.Web.Handlers;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;
using System.Text.RegularExpressions;
using static Privobex.BuildMaster.Util;
using System.Web;
using Privobex.BuildMaster.Web.Controls.Plans;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.Controls
{
    public sealed class DirectoryBrowser : ValidatingTextBox
    {
        public enum DisplayModes
        {
            Users,
            UsersAndGroups,
            Groups
        }

        /// <summary>
        /// Seeds every view-state property, because each getter unboxes the stored value directly
        /// and would throw on a key that was never set. Setting AllowMultiple here also puts the
        /// box in single-line mode.
        /// </summary>
        public DirectoryBrowser()
        {
            this.DisplayMode = DisplayModes.Users;
            this.DirectoryProviderId = 0;
            this.AllowMultiple = false;
            this.Rows = 3;
            this.ValidateUserOrGroupExists = true;

            this.ServerValidate += this.DirectoryBrowser_ServerValidate;
            this.PreRender += this.DirectoryBrowser_PreRender;
        }

        public int DirectoryProviderId
        {
            get { return (int)this.ViewState["DirectoryProviderId"]; }
            set { this.ViewState["DirectoryProviderId"] = value; }
        }

        public DisplayModes DisplayMode
        {
            get { return (DisplayModes)this.ViewState["DisplayMode"]; }
            set { this.ViewState["DisplayMode"] = value; }
        }

        /// <summary>
        /// Changing TextMode goes through this setter, because the TextMode override refuses
        /// writes; true gives a multi-line box.
        /// </summary>
        public bool AllowMultiple
        {
            get { return (bool)this.ViewState["AllowMultiple"]; }
            set
            {
                this.ViewState["AllowMultiple"] = value;
                base.TextMode = value ? TextBoxMode.MultiLine : TextBoxMode.SingleLine;
            }
        }

        public bool ValidateUserOrGroupExists
        {
            get { return (bool)this.ViewState["ValidateUserOrGroupExists"]; }
            set { this.ViewState["ValidateUserOrGroupExists"] = value; }
        }

        /// <summary>
        /// Reads pass through, and writes throw, so the text mode can only follow AllowMultiple.
        /// </summary>
        public override TextBoxMode TextMode
        {
            get
            {
                return base.TextMode;
            }
            set
            {
                throw new InvalidOperationException("TextMode may not be directly set.");
            }
        }

        /// <summary>
        /// Splits on semicolons and trims whitespace around them, so "alice ; Admins" gives "alice"
        /// and "Admins". The setter joins with "; ", so the same list reads back as "alice;
        /// Admins". Empty Text gives an empty sequence, and a null or empty value clears Text.
        /// </summary>
        public IEnumerable<string> Principals
        {
            get
            {
                if (string.IsNullOrEmpty(this.Text))
                    return Enumerable.Empty<string>();

                return Regex.Split(this.Text, @"\s*;\s*");
            }
            set
            {
                if (value == null || !value.Any())
                    this.Text = string.Empty;
                else
                    this.Text = string.Join("; ", value);
            }
        }

        /// <summary>
        /// EnsureID gives the control a stable ClientID for the script written in Render, and the
        /// included resource supplies the plugin that script calls.
        /// </summary>
        private void DirectoryBrowser_PreRender(object sender, EventArgs e)
        {
            this.EnsureID();
            this.IncludeClientResourceInPage(ControlResources.inedobm_dirbrowse);
        }
        /// <summary>
        /// An empty box passes. Otherwise the value fails when no provider is configured, or when
        /// several names are given without AllowMultiple.
        /// </summary>
        private void DirectoryBrowser_ServerValidate(object source, ServerValidateEventArgs args)
        {
            if (!this.Principals.Any())
                return;

            if (this.DirectoryProviderId <= 0
                || (this.Principals.Count() > 1 && !this.AllowMultiple))
            {
                args.IsValid = false;
                return;
            }

            var provider = Util.Providers.CreateProviderFromId<UserDirectoryProviderBase>(this.DirectoryProviderId);
            // Each name is tried first as a user, then as a group whose name matches ignoring
            // case. The first name that is neither ends validation as invalid, and Text is left
            // untouched.
            if (this.ValidateUserOrGroupExists)
            {
                var checkedUsers = new List<string>();
                foreach (var p in this.Principals)
                {
                    bool found = false;

                    var user = provider.GetUser(p);
                    if (user != null)
                    {
                        checkedUsers.Add(user.UserName);
                        found = true;
                    }
                    else
                    {
                        var group = provider.GetGroup(p);
                        if (group != null && string.Equals(group.GroupName, p, StringComparison.InvariantCultureIgnoreCase))
                        {
                            checkedUsers.Add(group.GroupName);
                            found = true;
                        }
                        else if (!found)
                        {
                            args.IsValid = false;
                            return;
                        }
                    }
                }
                // Reached only when every name resolved, so Text is rewritten with the provider's
                // own spelling of each user or group name.
                this.Principals = checkedUsers.ToArray();
            }

            args.IsValid = true;
        }
        /// <summary>
        /// Writes the text box first, then, only when it is visible and has a provider, a jQuery
        /// ready script binding the plugin to ClientID. displayMode is written as the enum member
        /// name, which GetUsersAndGroups parses back, and allowMultiple is lowered to a JavaScript
        /// boolean literal.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);

            if (!this.Visible || this.DirectoryProviderId <= 0)
                return;

            writer.Write("<script type=\"text/javascript\">");
            writer.Write("$(function(){");
            writer.Write(
                "$('#{0}').inedobm_dirbrowse('{1}?providerId={2}',",
                this.ClientID,
                DynamicHttpHandling.GetProcessRequestDelegateUrl(GetUsersAndGroups),
                this.DirectoryProviderId
            );
            writer.Write("{ displayMode: '" + this.DisplayMode + "', allowMultiple: " + this.AllowMultiple.ToString().ToLowerInvariant() + "}");
            writer.Write(");});");
            writer.Write("</script>");
        }

        /// <summary>
        /// Answers the plugin's search requests. providerId comes from the query string, while
        /// displayMode and searchText come from the posted form. A missing displayMode means Users,
        /// and an unparsable providerId or displayMode throws from int.Parse or Enum.Parse.
        /// </summary>
        private static void GetUsersAndGroups(HttpContext context)
        {
            var provider = Util.Providers.CreateProviderFromId<UserDirectoryProviderBase>(int.Parse(context.Request.QueryString["providerId"]));
            var displayMode = string.IsNullOrEmpty(context.Request.Form["displayMode"]) ? DisplayModes.Users : (DisplayModes)Enum.Parse(typeof(DisplayModes), context.Request.Form["displayMode"]);
            var searchText = context.Request.Form["searchText"];

            IEnumerable<IPrincipalInfo> principals;
            switch (displayMode)
            {
                case DisplayModes.Users: principals = provider.FindUsers(searchText); break;
                case DisplayModes.UsersAndGroups: principals = provider.FindUsersAndGroups(searchText); break;
                case DisplayModes.Groups: principals = provider.FindGroups(searchText); break;
                default: throw new ArgumentOutOfRangeException("displayMode");
            }

            var writer = context.Response.Output;

            writer.Write("<table class=\"styled-table\">");
            // Rows are ordered by Name. Each row has a checkbox whose value is the
            // attribute-encoded name and an icon picked by whether the principal is a GroupInfo.
            // The display name appears under the name only when it differs from it.
            foreach (var p in principals.OrderBy(p => p.Name))
            {
                bool isGroup = p is GroupInfo;
                writer.Write("<tr>");
                writer.Write("<td><input type=\"checkbox\" value=\"{0}\" /></td>", HttpUtility.HtmlAttributeEncode(p.Name));
                writer.Write("<td><img src=\"/Resources/Images/Icons/principal-{0}.svg\" alt=\"{1}\" /></td>", isGroup ? "G" : "U", isGroup ? "Group" : "User");
                writer.Write(
                    "<td>{0}{1}</td>",
                    HttpUtility.HtmlEncode(p.Name),
                    (p.DisplayName == p.Name) ? "" : "<br /><em>" + HttpUtility.HtmlEncode(p.DisplayName) + "</em>"
                );
                writer.Write("</tr>");
            }
            writer.Write("</table>");
        }
    }
}
