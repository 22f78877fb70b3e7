/*
 * Edits a list of source repositories in the browser. The list travels as JSON in a hidden field,
 * which the client script BmMultipleRepositoryEditor reads and rewrites. The Repositories property
 * serializes the list into that field or parses it back out. Both accessors call
 * EnsureChildControls, so the hidden field exists before either one uses it.
 */
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Extensibility.Providers.SourceControl;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Syndication;
using static Privobex.PrivobexLib.Util;


namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class MultipleRepositoryEditor : CompositeControl
    {
        private HiddenField hdnValue;

        public MultipleRepositoryEditor()
        {
            this.RepositoryUrlLabelText = "Remote URL:";

        }

        public SourceRepository[] Repositories
        {
            get
            {
                EnsureChildControls();

                var json = new JavaScriptSerializer();
                // This parses whatever JSON the client script last wrote, so after a postback it
                // returns the user's edited list.
                return json.Deserialize<SourceRepository[]>(this.hdnValue.Value);
            }
            set
            {
                EnsureChildControls();

                this.hdnValue.Value = JavaScript.ToJson(value);
            }
        }
        public string RepositoryUrlLabelText { get; set; }

        protected override void OnPreRender(System.EventArgs e)
        {
            // The dp_util_js resource is registered before base.OnPreRender runs, so the editor
            // script has it on the page.
            this.IncludeClientResourceInPage(WebResources.dp_util_js);

            base.OnPreRender(e);
        }

        protected override void CreateChildControls()
        {
            this.hdnValue = new HiddenField
            {
                ID="hdnValue",
                ClientIDMode = ClientIDMode.Static
            };

            var knockout = new KnockoutContainer<MultipleRepositoryEditor>()
            {
                ID = "ctlMultipleRepositoryEditor",
                EntryPoint = "BmMultipleRepositoryEditor",
                GetInputArguments = () => new
                {
                    editorId = this.ClientID,
                    hdnValueId = this.hdnValue.ClientID,
                    RepositoryUrlLabel = this.RepositoryUrlLabelText,
                    repositories = this.Repositories
                }
            };

            this.Controls.Add(
                this.hdnValue,
                knockout
            );
        }
    }
}
