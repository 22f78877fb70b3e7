/*
 * Runs the modal dialog that creates either a deployment plan or a module. The page renders a name
 * field whose server validator depends on the PlanType query argument. On postback, the create
 * handler builds the initial plan bytes and inserts the row through DB.Plans_CreatePlan, then
 * closes the modal. Only modules get content: a serialized empty named template. Every other type
 * is stored with a zero-length byte array.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication;
using Privobex.Data;
using Privobex.ExecutionEngine;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [ModalPage]
    [CanonicalUrl("/plans/create")]
    [PageTitle("Create Plan")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Plans_ManageDefinition)]
    internal sealed class CreatePlanPage : BuildMasterSimplePage, IScopedByApplication
    {
        /// <summary>
        /// The type is checked before any URL is built. ApplicationId is passed even when null, and
        /// the query argument is declared optional to allow for that.
        /// </summary>
        public static string BuildUrl(string planType, int? applicationId = null)
        {
            PlanTypes.Validate(planType);
            return HttpArgumentProvider.BuildUrl<CreatePlanPage>(
                Arg("PlanType", planType),
                Arg("ApplicationId", applicationId)
            );
        }

        [QueryStringArgument]
        public string PlanType { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }

        protected override void CreateChildControls()
        {
            // The title also becomes the create button's text. Any type other than Deployment is
            // treated as a module here.
            this.Title = (this.PlanType == PlanTypes.Deployment) ? "Create Plan" : "Create Module";

            var txtName = new SimpleInput
            {
                Required = true,
                ServerValidate = (this.PlanType == PlanTypes.Deployment) ? (Func<string, ValidationResults>)CommonNameValidator.Plan : CommonNameValidator.Module
            };

            var btnCreate = new PostBackButtonLink(
                this.Title,
                (s, e) =>
                {
                    // The stream stays empty unless the type is Module, so ToArray below yields an
                    // empty array for deployment plans.
                    using (var stream = new MemoryStream(1024))
                    {
                        if (this.PlanType == PlanTypes.Module)
                        {
                            using (var writer = new StreamWriter(stream, PrivobexLib.UTF8Encoding))
                            {
                                var sw = new ScriptWriter(writer);
                                // Produces a template named after the entered name, with no
                                // arguments and an empty statement block.
                                new NamedTemplate(txtName.Value, Enumerable.Empty<TemplateArgumentInfo>(), new ScopedStatementBlock()).Write(sw);
                                // Pushes the encoded text into the memory stream before the writer
                                // is disposed and stream.ToArray reads the buffer.
                                writer.Flush();
                            }
                        }

                        DB.Plans_CreatePlan(
                            Plan_Name: txtName.Value,
                            Application_Id : this.ApplicationId,
                            PlanType_Code : this.PlanType,
                            Plan_Bytes: stream.ToArray());
                    }

                    // This runs only after the insert returns. If Plans_CreatePlan throws, the
                    // modal stays open.
                    this.CloseModalWindow(true);
                }
            );

            this.MainContent.Add(
                new SlimFormField("Name:", txtName),
                new ActionButtonContainer(
                    btnCreate,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
