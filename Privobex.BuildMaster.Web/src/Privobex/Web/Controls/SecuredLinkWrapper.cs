/*
 * Renders an anchor as a working link only when the current user may perform a scoped security
 * task; otherwise it writes the same anchor without its href and onclick attributes, so its text
 * and children still show but it does nothing when clicked. The extension methods build the
 * ScopedTask from a product-specific task and its optional scope IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    public static class SecuredLinkWrapperExtensions
    {
        public static SecuredLinkWrapper ToSecuredLink(this A wrappedLink, ProGetSecuredTask securedTask, int? feedId = null)
        {
            return new SecuredLinkWrapper(wrappedLink, new ScopedTask(securedTask, feedId));
        }
        public static SecuredLinkWrapper ToSecuredLink(this A wrappedLink, OtterSecuredTask securedTask, int? environmentId = null)
        {
            return new SecuredLinkWrapper(wrappedLink, new ScopedTask(securedTask, environmentId));
        }
        public static SecuredLinkWrapper ToSecuredLink(this A wrappedLink, BuildMasterSecuredTask securedTask, int? applicationId = null, int? applicationGroupId = null, int? environmentId = null)
        {
            return new SecuredLinkWrapper(wrappedLink, new ScopedTask(securedTask, applicationId, applicationGroupId, environmentId));
        }
        public static SecuredLinkWrapper ToSecuredLink(this A wrappedLink, ScopedTask task)
        {
            return new SecuredLinkWrapper(wrappedLink, task);
        }

    }

    public sealed class SecuredLinkWrapper : ISimpleControl, IMandatoryClientIdPolicyContainer, ISimpleControlContainer
    {
        private readonly A wrappedLink;
        /// <summary>
        /// Not readonly because it is passed by ref to CanPerformTask.
        /// </summary>
        private ScopedTask task;

        public SecuredLinkWrapper(A wrappedLink, ScopedTask task)
        {
            this.wrappedLink = wrappedLink;
            this.task = task;
        }

        /// <summary>
        /// ID and IsIdRequired pass straight through to the wrapped link, so an ID assigned to the
        /// wrapper becomes the link's own.
        /// </summary>
        public string ID
        {
            get => ((IMandatoryClientIdPolicyContainer)this.wrappedLink).ID;
            set => ((IMandatoryClientIdPolicyContainer)this.wrappedLink).ID = value;
        }

        public bool? IsIdRequired => this.wrappedLink.IsIdRequired;

        public IEnumerable<ISimpleControl> GetChildControls()
        {
            return this.wrappedLink.GetChildControls();
        }

        public void WriteHtml(SlimHtmlTextWriter writer)
        {
            if (UserContext.Current.CanPerformTask(ref this.task))
            {
                this.wrappedLink.WriteHtml(writer);
            }
            else
            {
                writer.WriteStartTag("a");

                foreach(var pair in this.wrappedLink.Attributes)
                {
                    // Keys are compared ignoring case, so HREF or OnClick are dropped too; every
                    // other attribute is kept.
                    if (!StringComparer.OrdinalIgnoreCase.Equals(pair.Key, "onclick") && !StringComparer.OrdinalIgnoreCase.Equals(pair.Key, "href"))
                        writer.WriteAttribute(pair.Key, pair.Value);
                }

                // Only the ISimpleControl children are written, and the line break after the start
                // tag is added only when there are any children.
                if (this.wrappedLink.Controls.Count > 0)
                {
                    writer.WriteLine();

                    foreach (var control in this.wrappedLink.Controls.OfType<ISimpleControl>())
                        control.WriteHtml(writer);
                }

                writer.WriteEndTag();
            }
        }
    }
}
