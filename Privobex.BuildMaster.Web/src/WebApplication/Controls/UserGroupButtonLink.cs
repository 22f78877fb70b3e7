/*
 * Renders a modal-opening button link styled with the "purple" and "default-hovered" classes. One
 * constructor points the link at the create-or-edit page for a named user group.
 */
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.BuiltIn;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    public class UserGroupButtonLink : OpenModalButtonLink
    {
        public UserGroupButtonLink()
        {
            AddClasses();
        }

        public UserGroupButtonLink(string href, string text)
            : base(href, text)
        {
            AddClasses();
        }

        /// <summary>
        /// The group name serves both as the URL argument and as the visible text.
        /// </summary>
        public UserGroupButtonLink(string groupName)
            : base(CreateOrEditGroupPage.BuildUrl(groupName), groupName)
        {
            AddClasses();
        }

        private void AddClasses()
        {
            this.Classes.Add("purple");
            this.Classes.Add("default-hovered");
        }
    }
}
