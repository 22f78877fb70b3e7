using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Data;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using static Privobex.PrivobexLib.Util;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.AdminEdit
{
    /// <summary>
    /// Base for the admin pickers. Each subclass is driven by its type name, which selects both the
    /// embedded HTML template and the client entry point, so renaming a subclass breaks both.
    /// </summary>
    internal abstract class GenericBuildMasterPicker : System.Web.UI.WebControls.CompositeControl
    {
        #region Input Args

        /// <summary>
        /// Gets the applications.
        /// </summary>
        protected IEnumerable<object> GetApplications()
        {
            // Grouped applications sort before ungrouped ones, then by display name. For example
            // "Web: Api" comes before "Tools" even though T sorts before W.
            return from a in DB.Applications_GetApplications(null).Select(
                        (a) =>
                        {
                            // The group name prefixes the display name only when the application
                            // belongs to a group, so the sort within each half goes by group first
                            // and then by name.
                            var applicationDisplayName = a.ApplicationGroup_Id.HasValue
                                                            ? a.ApplicationGroup_Name + ": " + a.Application_Name
                                                            : a.Application_Name;

                            // These property names are serialized to JSON for the client script,
                            // so renaming any of them changes the contract with the script.
                            return new
                            {
                                applicationDisplayName,
                                name = a.Application_Name,
                                id = a.Application_Id,
                                orderByKey =
                                            a.ApplicationGroup_Id.HasValue
                                                ? 0
                                                : 1 // put Apps with Groups above those without
                            };
                        })
                   orderby a.orderByKey, a.applicationDisplayName
                   select a;
        }

        #endregion

        /// <summary>
        /// Gets the input arguments.
        /// </summary>
        protected virtual object GetInputArguments()
        {
            // Every picker's script receives at least the application list and the service URLs.
            // Overrides that add fields should keep these two.
            return new
            {
                apps = GetApplications(),
                urls = AjaxMethods.Urls
            };
        }

        /// <summary>
        /// Gets the client resource.
        /// </summary>
        protected virtual ClientResource ClientResource
        {
            // With no client resource by default, a picker without an override relies on its entry
            // point function being supplied by a script already on the page.
            get { return null; }
        }

        /// <summary>
        /// Includes the client resource of the picker in the page.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            // This runs before base pre-render so the script is registered while the page can
            // still take includes.
            this.IncludeClientResourceInPage(this.ClientResource);
            base.OnPreRender(e);
        }

        /// <summary>
        /// The name of the bm plugin entry point.
        /// </summary>
        private string EntryPoint
        {
            // The entry point is the runtime type name, so the script must define a function named
            // "Bm" plus the class name, for example BmApplicationPicker.
            get { return this.GetType().Name; }
        }

        private string GetHtmlTemplate()
        {
            // The template is looked up in the base class's assembly as "<full type name>.html". A
            // missing resource gives a null stream, and the StreamReader then throws.
            using (var stream = typeof(GenericBuildMasterPicker).Assembly.GetManifestResourceStream(this.GetType().FullName + ".html"))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Overrides <see cref="CompositeControl.CreateChildControls"/> to allow dynamic control creation.
        /// </summary>
        protected override void CreateChildControls()
        {
            var template = this.GetHtmlTemplate();

            // The template markup is added before the script call, so the elements the script
            // binds to are in the page before the script runs on document ready.
            this.Controls.Add(
                    new LiteralControl(template),
                    new RenderJQueryDocReadyDelegator(
                        (w) =>
                        {
                            // This writes a call such as BmBuildStatusPicker({...}); with the
                            // input arguments passed as a single JSON object literal.
                            w.Write("Bm{0}(", this.EntryPoint);
                            JavaScript.WriteJson(w, this.GetInputArguments());
                            w.Write(");");
                        })
                );
        }
    }

    /// <summary>
    /// Renders the picker for an Application
    /// </summary>
    internal sealed class ApplicationPicker : GenericBuildMasterPicker
    {
    }

    /// <summary>
    /// Renders the picker for a Configuration File
    /// </summary>
    internal sealed class ConfigurationFilePicker : GenericBuildMasterPicker
    {
    }

    /// <summary>
    /// Renders the picker for a Configuration File Instance
    /// </summary>
    internal sealed class ConfigurationFileInstancePicker : GenericBuildMasterPicker
    {
    }

    /// <summary>
    /// Renders the picker for a Build status
    /// </summary>
    internal sealed class BuildStatusPicker : GenericBuildMasterPicker
    {
        /// <summary>
        /// Build status and promotion status pickers use their own scripts because these scripts
        /// also receive the status list.
        /// </summary>
        protected override ClientResource ClientResource
        {
            get { return WebResources.buildmaster.genericbuildmasterpicker.buildstatuspicker_js; }
        }

        protected override object GetInputArguments()
        {
            // The statuses are added between apps and urls. The script reads this object by key,
            // so the order of the properties doesn't matter.
            return new
            {
                apps = GetApplications(),
                statuses = BuildStatus.ToArray(),
                urls = AjaxMethods.Urls
            };
        }
    }

    /// <summary>
    /// Renders the picker for a Build to be used when purging using a matrix.
    /// </summary>
    internal sealed class PurgeBuildPicker : GenericBuildMasterPicker
    {
        protected override ClientResource ClientResource
        {
            get { return WebResources.buildmaster.genericbuildmasterpicker.purgebuildpicker_js; }
        }
    }

    /// <summary>
    /// Renders the picker for a Build Artifact to be used when purging using a matrix.
    /// </summary>
    internal sealed class PurgeBuildArtifactPicker : GenericBuildMasterPicker
    {
        protected override ClientResource ClientResource
        {
            get { return WebResources.buildmaster.genericbuildmasterpicker.purgebuildartifactpicker_js; }
        }
    }


    /// <summary>
    /// Renders the picker for a Release
    /// </summary>
    internal sealed class ReleasePicker : GenericBuildMasterPicker
    {
    }

    /// <summary>
    /// Renders the picker for a Build
    /// </summary>
    internal sealed class BuildPicker : GenericBuildMasterPicker
    {
    }

    internal sealed class UploadBuildArtifactPicker : GenericBuildMasterPicker
    {
        protected override ClientResource ClientResource
        {
            get { return WebResources.buildmaster.genericbuildmasterpicker.uploadbuildartifactpicker_js; }
        }
    }

    /// <summary>
    /// Renders the Promotion picker.
    /// </summary>
    internal sealed class PromotionPicker : GenericBuildMasterPicker
    {
    }

    /// <summary>
    /// Renders the Executions picker.
    /// </summary>
    internal sealed class ExecutionPicker : GenericBuildMasterPicker
    {
    }

    /// <summary>
    /// Renders the picker for a Release to be used when purging using a matrix.
    /// </summary>
    internal sealed class PurgeReleasePicker : GenericBuildMasterPicker
    {
        protected override ClientResource ClientResource
        {
            get { return WebResources.buildmaster.genericbuildmasterpicker.purgereleasepicker_js; }
        }
    }

    /// <summary>
    /// Renders the picker for a Configuration File to be used when purging using a matrix.
    /// </summary>
    internal sealed class PurgeConfigurationFilePicker : GenericBuildMasterPicker
    {
        protected override ClientResource ClientResource
        {
            get { return WebResources.buildmaster.genericbuildmasterpicker.purgeconfigurationfilepicker_js; }
        }
    }

    /// <summary>
    /// Renders the picker for a Configuration File Instance to be used when purging using a matrix.
    /// </summary>
    internal sealed class PurgeConfigurationFileInstancePicker : GenericBuildMasterPicker
    {
        protected override ClientResource ClientResource
        {
            get { return WebResources.buildmaster.genericbuildmasterpicker.purgeconfigurationfileinstancepicker_js; }
        }
    }




    /// <summary>
    /// Renders the picker for a Promotion Status
    /// </summary>
    internal sealed class PromotionStatusPicker : GenericBuildMasterPicker
    {
        protected override ClientResource ClientResource
        {
            get { return WebResources.buildmaster.genericbuildmasterpicker.promotionstatuspicker_js; }
        }

        protected override object GetInputArguments()
        {
            return new
            {
                apps = GetApplications(),
                statuses = PromotionStatus.ToArray(),
                urls = AjaxMethods.Urls
            };
        }
    }
}
