using System.Linq;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.Controls
{
    // The older pages' members: tasks named as SecuredTask, an image before the text.
    public partial class SecuredLink
    {
        /// <summary>The image shown before the text ("~/" is the application's root).</summary>
        public string ImageUrl { get; set; }
        public string AlternateText { get; set; }

        private void AddImage()
        {
            if (!string.IsNullOrEmpty(this.ImageUrl))
                this.Controls.AddAt(0, new Img(this.ResolveUrl(this.ImageUrl), this.AlternateText ?? string.Empty));
        }

        /// <summary>The tasks the link needs, given as BuildMasterSecuredTask or as the older pages' SecuredTask (the same Task_Ids).</summary>
        public sealed class TaskList
        {
            private TaskList(BuildMasterSecuredTask[] items) => this.Items = items ?? new BuildMasterSecuredTask[0];

            public BuildMasterSecuredTask[] Items { get; }

            public static implicit operator TaskList(BuildMasterSecuredTask[] tasks) => tasks == null ? null : new TaskList(tasks);
            public static implicit operator TaskList(SecuredTask[] tasks) => tasks == null ? null : new TaskList(tasks.Select(t => (BuildMasterSecuredTask)t).ToArray());
        }
    }
}
