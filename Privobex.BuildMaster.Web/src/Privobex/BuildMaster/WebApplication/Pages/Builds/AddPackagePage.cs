/*
 * Shows a modal form for manually attaching a package to the build named by the BuildId query
 * string argument. CreateChildControls loads the build and checks the EditApplicationSources right
 * on its application. It then shows either an error linking to the secure resources list when no
 * package source exists, or a form with source, name and version pickers. The attach handler
 * resolves the chosen source and, for ProGet feeds, asks the server for the package's canonical
 * name, version and SHA1. It then writes the package record against the build and closes the
 * modal, while any exception is shown in an error box above the form.
 */
using System;
using System.Linq;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Packages;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.SecureResources;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.PageFree;
using Privobex.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.UPack;
using Privobex.UPack.Net;
using Privobex.BuildMaster.Packages;
using Privobex.Extensibility.Credentials;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.WebApplication.Pages.Builds
{
    [CanonicalUrl("/builds/add-package")]
    [ModalPage]
    [PageTitle("Attach Package")]
    internal sealed class AddPackagePage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// Produces this page's URL with BuildId as a query argument, which the QueryStringArgument
        /// property below reads back when the page loads.
        /// </summary>
        public static string BuildUrl(int buildId)
        {
            return BuildUrlBase<AddPackagePage>(Arg("BuildId", buildId));
        }

        [QueryStringArgument]
        public int BuildId { get; set; }

        protected override void CreateChildControls()
        {
            // The build is loaded first because its Application_Id is needed three times: for the
            // rights check, for the secure resources link and for credential resolution when a
            // ProGet feed is queried.
            var build = new DataModels.BuildModel(this.BuildId);
            // Same rights check as the container page: without EditApplicationSources on the
            // build's application the modal just closes.
            if (!UserContext.Current.CanPerformTask(BuildMasterSecuredTask.EditApplicationSources, null, build.Build.Application_Id))
            {
                this.CloseModalWindow();
                return;
            }
            var ctlSource = new PackageSourcePicker(null);

            // An empty picker means no package source is available, so the error replaces the
            // whole form and the early return skips building the pickers and button.
            if (ctlSource.Items.Count == 0)
            {
                this.MainContent.Add(
                    InfoBox.Error(new object[] {
                        "To attach a package to a build, you must first create a package ",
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

            // The name picker depends on the chosen source and the version picker on both source
            // and name, so they are built in this order.
            var ctlName = new PackageNamePicker(ctlSource);
            var ctlVersion = new PackageVersionPicker(ctlSource, ctlName);
            var txtHash = new SimpleInput { DefaultText = "automatically compute on save" };
            // Starts hidden and is only made visible by the click handler's catch block.
            var ctlError = new InfoBox { BoxType = InfoBoxType.Error, Visible = false };

            var btnAttach = new PostBackButtonLink
            {
                InnerText = "Add Package",
                ClickAsync = async () => {
                    try
                    {
                        // The source is looked up again by id at click time; if none matches, the
                        // null result fails below and is reported through the error box.
                        var selectedSource = SDK.GetPackageSources().FirstOrDefault(s => s.ResourceInfo.Id == ctlSource.PackageSourceId);
                        // For sources that are not ProGet, the name and version taken from the
                        // pickers here are stored unchanged.
                        var packageName = ctlName.PackageName;
                        var packageVersion = ctlVersion.PackageVersion;
                        // The hash stays null for sources that are not ProGet; the hash text box
                        // value is never read here.
                        byte[] sha1Bytes = null;

                        // For ProGet sources the server's package info replaces the picked name
                        // and version, so the stored values match the feed's own FullName, Version
                        // and SHA1.
                        if (selectedSource.PackageType == Privobex.Extensibility.Operations.AttachedPackageType.ProGet)
                        {
                            // Credentials for the feed are resolved in the scope of the build's
                            // application, with no environment.
                            var client = new ProGetClient(selectedSource, new CredentialResolutionContext(build.Build.Application_Id, null));
                            // The request uses the client-disconnected token, so it is cancelled
                            // if the browser drops the connection while waiting on the feed.
                            var info = await client.GetRompPackInfoAsync(ctlName.PackageName, ctlVersion.PackageVersion, Context.Response.SafeGetClientDisconnectedToken());

                            packageName = info.Package.FullName.ToString();
                            packageVersion = info.Package.Version.ToString();
                            // SHA1 is nullable, so when the feed reports no hash the
                            // null-conditional leaves sha1Bytes null and the record is stored
                            // without one.
                            HexString? sha1 = info.Package.SHA1;
                            sha1Bytes = sha1?.ToByteArray();
                        }

                        var context = new Context(false);
                        // The source is stored by its qualified name rather than its id, and the
                        // package type code is derived from the source's AttachedPackageType.
                        await context.Packages_CreatePackageAsync(
                            Package_Name: packageName,
                            PackageSource_Name: selectedSource.ResourceInfo.QualifiedName,
                            Version_Text: packageVersion,
                            Build_Id: this.BuildId,
                            InitialMetadata_SHA1_Bytes: sha1Bytes,
                            PackageType_Code: Data.Domains.PackageTypes.FromAttachedPackageType(selectedSource.PackageType)
                        );

                        this.CloseModalWindow();
                    }
                    catch (Exception ex)
                    {
                        ctlError.Controls.Add(new P("There was an error adding the package: " + ex.Message));
                        ctlError.Visible = true;
                    }
                }
            };

            // The error box is added first so that messages from a failed attempt appear above the
            // info text and the form fields.
            this.MainContent.Add(
                ctlError,
                InfoBox.Info(new object[] { "Packages should be attached to builds during a deployment execution, but you can manually attach if needed. ", "See our ", PrivobexDocsLink.ContainerAndPackageSources("Container & Package Sources Documentation"), " to learn more " }),
                new SlimFormField("Package source:", ctlSource),
                new SlimFormField("Package Name:", ctlName),
                new SlimFormField("Package Version:", ctlVersion),
                new SlimFormField("Package Hash (SHA1):", txtHash),
                new ActionButtonContainer(btnAttach, new CloseModalButtonLink())
            );
        }

        void IPrivilegesValidator.ValidatePrivileges()
        {
        }
    }
}
