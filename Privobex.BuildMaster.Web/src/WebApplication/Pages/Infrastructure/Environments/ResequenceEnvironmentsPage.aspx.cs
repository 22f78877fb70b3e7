/*
 * Lets an administrator reorder and re-parent environments by dragging them in a client-side tree,
 * then saves the new order. The server sends the current tree as nested id/name/children objects
 * to a Knockout entry point, together with the name of a hidden form field. On save, the page
 * reads that field back as a flat JSON array of id/parentId pairs. Inside one transaction, it
 * writes each environment's parent and a running sequence number in array order. It then redirects
 * to the overview; any exception is shown in an error box and the user stays on the page.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Environments;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Infrastructure.Environments
{
    [CanonicalUrl("/administration/environments/resequence")]
    [Privobex.Security.SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.EnvironmentEdit)]
    [PageTitle("Environments")]
    internal sealed class ResequenceEnvironmentsPage : BuildMasterSimplePage
    {
        /// <summary>
        /// The same constant is handed to the client script and read back from the posted form, so
        /// both sides agree on the field name.
        /// </summary>
        private const string hiddenFieldId = "environment-tree-data";

        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<ResequenceEnvironmentsPage>();

        protected override void CreateChildControls()
        {
            var ctlError = new InfoBox(new P("There was an error resequencing the environments:"))
            {
                BoxType = InfoBoxType.Error,
                Visible = false
            };

            var ctlSave = new PostBackButtonLink("Save Environments", () =>
            {
                try
                {
                    // Throws when the field is missing or empty; the catch below turns that into a
                    // visible error.
                    var data = this.Deserialize();

                    using (var context = new DB.Context())
                    {
                        context.BeginTransaction();

                        // Sequence numbers follow the posted array's order. For example,
                        // [{id:null},{id:5},{id:7,parentId:5}] gives environment 5 sequence 1 and
                        // environment 7 sequence 2.
                        var seq = 1;
                        foreach (var item in data)
                        {
                            // Entries without an id, such as the synthetic root, are skipped and
                            // do not use up a sequence number.
                            if (!item.id.HasValue)
                                continue;

                            context.Environments_CreateOrUpdateEnvironment(null, null, item.parentId, seq++, item.id.Value);
                        }

                        // All updates are committed together, and the redirect happens only after
                        // a successful commit.
                        context.CommitTransaction();

                        this.RedirectAndCompleteRequest(EnvironmentOverviewPage.BuildUrl());
                    }
                }
                catch (Exception ex)
                {
                    ctlError.Controls.Add(new P(ex.Message));
                    ctlError.Visible = true;
                }
            });

            this.MainContent.Add(
                new BreadcrumbBanner
                {
                    { "Administration", AdministrationOverviewPage.BuildUrl() },
                    { "Environments", EnvironmentOverviewPage.BuildUrl() },
                    "Resequence Environments",
                },
                new ContentContainer(
                    InfoBox.Info(new P("Resequencing or changing environment hierarchies may affect user permissions. Use caution when resequencing environments.")),
                    ctlError,
                    new KnockoutContainer(this)
                    {
                        EntryPoint = "ResequenceEnvironmentsPage.Init",
                        InputArguments = new { tree = new EnvironmentData(EnvironmentTree.Create(false).Root), hiddenFieldId },
                        AdditionalDependencies = { Privobex.Web.ClientResources.PrivobexLibWebCR.ah_kodragdrop }
                    },
                    new ActionButtonContainer(ctlSave)
                )
            );
        }

        private PostData[] Deserialize()
        {
            var data = this.Context.Request.Form[hiddenFieldId];
            if (string.IsNullOrEmpty(data))
                throw new InvalidOperationException("No form data was POSTed for name: " + hiddenFieldId);
            return JsonConvert.DeserializeObject<PostData[]>(data);
        }

        /// <summary>
        /// The lowercase property names are the JSON shape the client script reads. Children are
        /// built recursively, one EnvironmentData per tree node.
        /// </summary>
        private sealed class EnvironmentData
        {
            public EnvironmentData(EnvironmentTreeNode node)
            {
                this.id = node.Environment?.Environment_Id;
                this.name = node.Environment?.Environment_Name ?? "ROOT";
                // Select is lazy, so the child nodes are built when the object is serialized, not
                // when the constructor runs.
                this.children = node.Children.Select(c => new EnvironmentData(c));
            }
            public int? id { get; set; }
            public string name { get; set; }
            public IEnumerable<EnvironmentData> children { get; set; }
        }
        /// <summary>
        /// One flat entry per tree node as posted back by the client; parentId is null for a
        /// top-level environment.
        /// </summary>
        private sealed class PostData
        {
            public int? id { get; set; }
            public int? parentId { get; set; }
        }
    }
}
