/*
 * Provides a modal page for editing a plan action group. Its nested DeployablePicker hidden field
 * stores a deployable choice as four URL-escaped parts joined by '&': deployable name, application
 * id, application name, and a Yes/No iterate flag. When ApplicationId is set, the picker lazily
 * loads that application's own and imported deployables. If there is exactly one own deployable
 * and no imported ones, that name becomes a default that overrides the stored choice and blanks
 * the application and iterate values. At render it writes the hidden input, then a script that
 * starts BmDeployablePicker with the sorted lists and an AJAX URL bound to FindDeployables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB.Outputs;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Documentation;
using static Privobex.PrivobexLib.Util;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [CanonicalUrl("/plans/edit-action-group")]
    [ModalPage(Width = 650)]
    [Tag("deployment-plans")]
    [Tag("actions")]
    internal sealed class EditActionGroupPage : PlanActionGroupPageBase
    {
        /// <summary>
        /// The id travels as the PlanActionGroupId argument of the page's base URL.
        /// </summary>
        public static string BuildUrl(int planActionGroupId)
        {
            return BuildMasterPage.BuildBaseUrl<EditActionGroupPage>(Arg("PlanActionGroupId", planActionGroupId));
        }

        /// <summary>
        /// The whole selection lives in the hidden field's Value, so it survives postback without
        /// extra controls.
        /// </summary>
        private sealed class DeployablePicker : HiddenField
        {
            private readonly Lazy<Applications_Extended> getApplicationInfo;
            private readonly Lazy<Applications_Extended> getApplication;
            private readonly Lazy<List<Deployables>> getDeployables;
            private readonly Lazy<List<DeployablesImported_Extended>> getImportedDeployables;
            private readonly Lazy<string> getDefaultDeployableName;
            /// <summary>
            /// Filled only by CreateChildControls when ApplicationId has a value; otherwise it
            /// stays null until Render serializes it.
            /// </summary>
            private List<string> deployables;
            private List<object> importedDeployables;

            public DeployablePicker()
            {
                // Each Lazy runs its query once and caches the result, so ApplicationId must be
                // set before any of these values is first read; a later change is not seen.
                this.getApplicationInfo = new Lazy<Applications_Extended>(() => !this.ApplicationId.HasValue ? null : DB.Applications_GetApplication(this.ApplicationId));
                this.getApplication = new Lazy<Applications_Extended>(() => getApplicationInfo.Value);
                this.getDeployables = new Lazy<List<Deployables>>(() => !this.ApplicationId.HasValue ? null : DB.Applications_GetDeployables(this.ApplicationId).ToList());
                this.getImportedDeployables = new Lazy<List<DeployablesImported_Extended>>(() => !this.ApplicationId.HasValue ? null : DB.Applications_GetImportedDeployables(this.ApplicationId).ToList());
                // Example: one own deployable "Web" and zero imported gives "Web"; two own
                // deployables, or any imported one, gives null. The HasValue check comes first so
                // the null lists from the other lazies are never dereferenced.
                this.getDefaultDeployableName = new Lazy<string>(() =>
                {
                    if (ApplicationId.HasValue
                        && getDeployables.Value.Count == 1
                        && getImportedDeployables.Value.Count == 0)
                    {
                        return getDeployables.Value[0].Deployable_Name;
                    }
                    else
                    {
                        return null;
                    }
                });
            }

            public int? ApplicationId { get; set; }
            public string SelectedDeployableName
            {
                get
                {
                    // A default name wins over the stored part; an empty stored part reads back as
                    // null.
                    return this.getDefaultDeployableName.Value ?? Util.NullIf(this.GetValueParts()[0], string.Empty);
                }
                set
                {
                    var p = this.GetValueParts();
                    // Null is stored as an empty string, so the part count and positions stay
                    // fixed.
                    p[0] = value ?? string.Empty;
                    this.SetValueParts(p);
                }
            }

            public int? SelectedApplicationId
            {
                get
                {
                    // With a default deployable there is nothing to choose, so no application is
                    // reported.
                    if (getDefaultDeployableName.Value != null)
                    {
                        return null;
                    }

                    return AH.ParseInt(this.GetValueParts()[1]);
                }
                set
                {
                    var p = this.GetValueParts();
                    p[1] = value.HasValue ? value.ToString() : string.Empty;
                    // Part 2 keeps the application name in step with the id written to part 1.
                    p[2] = GetApplicationName(value);
                    this.SetValueParts(p);
                }
            }
            public bool IterateDeployables
            {
                get
                {
                    if (getDefaultDeployableName.Value != null)
                    {
                        return false;
                    }

                    // Only "Yes" in any letter case counts as true; an empty or other part is
                    // false.
                    return string.Equals(this.GetValueParts()[3], Privobex.BuildMaster.Data.Domains.YN.Yes, StringComparison.OrdinalIgnoreCase);
                }
                set
                {
                    var p = this.GetValueParts();
                    p[3] = (string)(Privobex.Data.YNIndicator)value;
                    this.SetValueParts(p);
                }
            }

            /// <summary>
            /// Hidden only when a default name exists and the legacy deployables setting is off.
            /// </summary>
            public bool ShouldHide => this.getDefaultDeployableName.Value != null && !BuildMasterConfig.Legacy.Deployables;

            protected override void CreateChildControls()
            {
                if (ApplicationId.HasValue)
                {
                    this.deployables = this.getDeployables.Value.OrderBy(d => d.Deployable_Name)
                        .Select(d => d.Deployable_Name)
                        .ToList();
                    // Imported deployables are grouped by their source application name; each
                    // group takes its application id from its first entry.
                    this.importedDeployables = this.getImportedDeployables.Value.GroupBy(d => d.ImportedFrom_Application_Name)
                        .OrderBy(a => a.Key)
                        .Select(a => new
                        {
                            group = a.Key,
                            applicationId = a.First().ImportedFrom_Application_Id,
                            deployables = a.OrderBy(d => d.Deployable_Name).Select(d => d.Deployable_Name)
                        })
                        .Cast<object>()
                        .ToList();
                }

                base.CreateChildControls();
            }
            protected override void OnPreRender(EventArgs e)
            {
                this.IncludeClientResourceInPage(WebResources.buildmaster.deployablepicker_js);

                base.OnPreRender(e);
            }
            protected override void Render(HtmlTextWriter writer)
            {
                // The base renders the hidden input first, so the script can find it through the
                // "#" + ClientID selector.
                base.Render(writer);

                writer.Write("<script type=\"text/javascript\">");
                writer.Write("$(function(){");
                writer.Write("BmDeployablePicker(");
                JavaScript.WriteJson(writer, new
                {
                    usePopupContainer = true,
                    allowAnyDeployable = true,
                    selector = "#" + this.ClientID,
                    deployables = this.deployables,
                    applications = this.importedDeployables,
                    ajaxUrl = Privobex.Web.Handlers.DynamicHttpHandling.GetJavascriptDataUrl((Func<string, object>)FindDeployables)
                });
                writer.Write(");");
                writer.Write("});");
                writer.Write("</script>");
            }

            private string[] GetValueParts()
            {
                // Value is always read as exactly four parts. Resize pads with nulls or drops
                // extras. An empty Value becomes [""], which is padded to four entries that the
                // loop turns into four empty strings.
                var parts = (this.Value ?? string.Empty).Split('&');
                if (parts.Length != 4)
                {
                    Array.Resize(ref parts, 4);
                }

                for (int i = 0; i < parts.Length; i++)
                {
                    if (parts[i] == null)
                        parts[i] = string.Empty;
                    else
                        parts[i] = Uri.UnescapeDataString(parts[i]);
                }

                return parts;
            }

            private void SetValueParts(string[] parts)
            {
                // Escaping each part turns any '&' inside a name into %26, so a name cannot add
                // parts when GetValueParts splits the value again.
                this.Value = string.Join("&", parts.Select(Uri.EscapeDataString));
            }
            /// <summary>
            /// Looks in the cached imported list first, matching on Application_Id, and falls back
            /// to a database lookup. It returns an empty string for a null id or when neither finds
            /// the application.
            /// </summary>
            private string GetApplicationName(int? applicationId)
            {
                if (!applicationId.HasValue)
                    return string.Empty;

                if (this.getImportedDeployables.Value != null)
                {
                    var app = this.getImportedDeployables.Value.FirstOrDefault(d => d.Application_Id == applicationId);
                    if (app != null)
                        return app.Application_Name;
                }

                var deployableApp = DB.Applications_GetApplication(applicationId);
                if (deployableApp != null)
                    return deployableApp.Application_Name;

                return string.Empty;
            }

            /// <summary>
            /// Runs as an AJAX call that is not tied to a page instance, so it cannot use
            /// ApplicationId or the cached lists.
            /// </summary>
            [AjaxMethod]
            [ForceManualTaskValidation]
            private static object FindDeployables(string term)
            {
                // Collects the ids of every application where the current user may include
                // deployables in a pipeline.
                var applications = DB.Applications_GetApplications(null, null)
                    .Select(a => a.Application_Id)
                    .Where(a => WebUserContext.CanPerformTask(BuildMasterSecuredTask.PipelineConfigure_IncludeDeployable, null, applicationId: a))
                    .ToHashSet();

                // 50 is passed to the database search, and results from applications outside the
                // allowed set are removed.
                var matches = DB.Applications_FindDeployables(term, 50).Where(d => applications.Contains(d.Application_Id)).ToList();

                // Two prefix matches are applied to the same results. Example: with term "we", a
                // deployable named "WebApp" appears in the flat, case-insensitively distinct,
                // sorted name list. An application named "Website" appears as a group listing its
                // sorted deployable names.
                return new
                {
                    deployables = matches.Where(d => d.Deployable_Name.StartsWith(term, StringComparison.OrdinalIgnoreCase))
                        .Select(d => d.Deployable_Name)
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .OrderBy(d => d),
                    applications = matches.Where(d => d.Application_Name.StartsWith(term, StringComparison.OrdinalIgnoreCase))
                        .GroupBy(d => d.Application_Name, StringComparer.OrdinalIgnoreCase)
                        .OrderBy(a => a.Key)
                        .Select(a => new
                        {
                            group = a.Key,
                            applicationId = a.First().Application_Id,
                            deployables = a.OrderBy(d => d.Deployable_Name).Select(d => d.Deployable_Name)
                        })
                };
            }
        }
    }
}
