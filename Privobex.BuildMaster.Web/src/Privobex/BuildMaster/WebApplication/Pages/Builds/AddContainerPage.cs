/*
 * Modal page that lets a user attach a container to a build by hand. CreateChildControls loads the
 * build named by the BuildId query-string argument and checks that the user may edit sources for
 * the build's application. If the check passes and at least one container source exists, it builds
 * a form with a source picker and three required text inputs. The Attach button's async handler
 * sends those values to Containers_CreateContainerAsync. It closes the modal on success and
 * otherwise shows the exception message in an error box.
 */
using System;
using System.Linq;
using System.Web.UI;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.SecureResources;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.WebApplication.Pages.Builds
{
    [CanonicalUrl("/builds/add-container")]
    [ModalPage]
    [PageTitle("Attach Container")]
    internal sealed class AddContainerPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// The argument name "BuildId" matches the query-string property below, so the URL built
        /// here fills that property when the page loads.
        /// </summary>
        public static string BuildUrl(int buildId)
        {
            return BuildUrlBase<AddContainerPage>(Arg("BuildId", buildId));
        }

        [QueryStringArgument]
        public int BuildId { get; set; }

        protected override void CreateChildControls()
        {
            var build = new DataModels.BuildModel(this.BuildId);

            // On failure the modal is closed and no form controls are added.
            if (!UserContext.Current.CanPerformTask(BuildMasterSecuredTask.EditApplicationSources, null, build.Build.Application_Id))
            {
                this.CloseModalWindow();
                return;
            }

            // Each option uses the source's qualified name as both its text and its value, so
            // SelectedValue later gives that name as SecureResource_Name.
            var ctlSource = new Select(SDK.GetContainerSources().Select(o => new Option(o.ResourceInfo.QualifiedName, o.ResourceInfo.QualifiedName)));
            // With no container sources the form would be unusable, so only an error pointing to
            // the secure resources page is shown, and the method returns before any inputs or
            // buttons exist.
            if (ctlSource.Items.Count == 0)
            {
                this.MainContent.Add(
                    InfoBox.Error(new object[] {
                        "To attach a container to a build, you must first create a container ",
                        new A(
                            ListSecureResourcesPage.BuildUrl((ApplicationId)build.Build.Application_Id, null),
                            "secure resource"
                        ) { Target = "_top" },
                        ". See our ",
                        PrivobexDocsLink.ContainerAndPackageSources("Container & Package Sources Documentation"),
                        " to learn more "
                    })
                );
                return;
            }

            var txtRepositoryName = new SimpleInput
            {
                Required = true
            };
            
            var txtTagName = new SimpleInput
            {
                Required = true
            };

            var txtImageDigest = new SimpleInput
            {
                Required = true
            };

            // Starts hidden; only the catch block in the click handler fills it and makes it
            // visible.
            var ctlError = new InfoBox { BoxType = InfoBoxType.Error, Visible = false };
            
            var btnAttach = new PostBackButtonLink
            {
                InnerText = "Attach Container",
                ClickAsync = async () => {                    
                    try
                    {
                        var context = new Context(false);
                        // BuildId comes from the query string, while the other four values come
                        // from the form controls at the time of the click.
                        await context.Containers_CreateContainerAsync(
                            Repository_Name: txtRepositoryName.Value,
                            SecureResource_Name: ctlSource.SelectedValue,
                            Tag_Name: txtTagName.Value,
                            Build_Id: this.BuildId,
                            Image_Digest: txtImageDigest.Value
                        );

                        // Reached only when the insert completed without an exception, so a failed
                        // attempt leaves the modal open with the form still filled in.
                        this.CloseModalWindow();
                    }
                    catch (Exception ex)
                    {
                        // Each failed click adds another paragraph, and earlier messages are not
                        // cleared.
                        ctlError.Controls.Add(new P("There was an error attaching the container: " + ex.Message));
                        ctlError.Visible = true;
                    }
                }
            };

            // Controls render in this order, so the error box appears above the form fields and
            // buttons.
            this.MainContent.Add(
                ctlError,
                InfoBox.Info(new object[] { "Containers should be attached to builds during a deployment execution, but you can manually attach if needed. ", "See our ", PrivobexDocsLink.ContainerAndPackageSources("Container & Package Sources Documentation"), " to learn more " }),
                new SlimFormField("Container source:", ctlSource),
                new SlimFormField("Repository name:", txtRepositoryName),
                new SlimFormField("Tag name:", txtTagName),
                new SlimFormField("Image digest (SHA):", txtImageDigest),
                new ActionButtonContainer(btnAttach, new CloseModalButtonLink())
            );
        }

        /// <summary>
        /// Left empty because the privilege check is done in CreateChildControls.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
        }
    }
}
