/*
 * Builds the read-only detail view of one script. It shows a summary table, the parameters, the
 * ambient variables and the latest version text. Edit, add and delete controls are hidden from
 * users who lack the manage-scripts task. The delete links call two static AJAX handlers, which
 * remove the item named in the query string and redirect back to this page. PartialRender writes
 * only the summary table.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Scripting;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Rendering;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using StyledTable = Privobex.Web.Controls.StyledTable;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Scripts
{
    using Security = Privobex.BuildMaster.Web.Security;
	[CanonicalUrl("/administration/legacy-scripts/script")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ScriptsView)]
    [Tag("script-repository")]
	internal sealed class ScriptDetailsPage : BuildMasterSimplePage
	{
        /// <summary>
        /// Kept in a field so that PartialRender can write the summary table on its own.
        /// </summary>
        private StyledTable tblDetails;

        [QueryStringArgument]
        public int ScriptId { get; set; }

        public static string BuildUrl(int scriptId) => HttpArgumentProvider.BuildUrl<ScriptDetailsPage>(Arg("ScriptId", scriptId));

		protected override void CreateChildControls()
		{
            // First() throws when the script has no extended row, so a bad id fails before
            // anything is rendered.
            var scriptInfo = DB.Scripts_GetScript(this.ScriptId);
            var script = scriptInfo.Scripts_Extended.First();
            // The registered script type whose code is this script's type code. If none matches,
            // the raw type code is shown.
            var scriptTypeComponentName = ExtensionsManager.GetComponentsByBaseClass<ScriptTypeBase>()
                .FirstOrDefault(s => s.ComponentType != null && string.Equals(ScriptTypeBase.GetScriptTypeCode(s.ComponentType), script.ScriptType_Code, StringComparison.OrdinalIgnoreCase));

			// The title is the script name followed by " Script".
			this.Title = script.Script_Name + " Script";

			// A null or empty description shows an italic "none". The cast to object lets both
			// branches of the conditional share one type. The Edit row is hidden from users who
			// cannot manage scripts.
			this.tblDetails = new StyledTable(
				new StyledTableHeaderRow(new StyledTableHeaderCell("Script Details") { ColumnSpan = 2 }),
				new StyledTableRow(new B("Name"), script.Script_Name),
				new StyledTableRow(new B("Type"), scriptTypeComponentName != null ? scriptTypeComponentName.Name : script.ScriptType_Code),
				new StyledTableRow(new B("Description"), string.IsNullOrEmpty(script.Description_Text) ? new I("none") : (object)script.Description_Text),
				new StyledTableRow(new B("Created"), WUtil.FormatFriendlyUserActionTime(script.CreatedBy_User_Name, script.CreatedOn_Date)),
				new StyledTableRow(new B("Modified"), WUtil.FormatFriendlyUserActionTime(script.ModifiedBy_User_Name, script.ModifiedOn_Date)),
				new StyledTableRow(new StyledTableCell(new ActionButtonContainer(new OpenModalButtonLink { InnerText = "Edit", UpdateOnClose = this.tblDetails, Href = CreateOrUpdateScriptPage.BuildUrl(this.ScriptId) })) { ColumnSpan = 2 }) { Visible = Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.ScriptsManage) }
			);

			// Four columns; the last, 50 wide, holds the edit and delete icons for each row.
			var tblParameters = new StyledTable(
				new StyledTableHeaderRow(
					"Name",
					"Description",
					"Default Value",
					new StyledTableHeaderCell { Width = 50 }
				)
			);
			// Each row's edit link hides itself for users without the manage task. The delete link
			// points to the DeleteParameter delegate URL and carries the script id and the escaped
			// parameter name as query values. Empty description or default value shows "none".
			foreach (var param in scriptInfo.ScriptParameters)
			{
				tblParameters.Rows.Add(
					new StyledTableRow(
						param.Parameter_Name,
						string.IsNullOrEmpty(param.Description_Text) ? new I("none") : (object)param.Description_Text,
						string.IsNullOrEmpty(param.DefaultValue_Text) ? new I("none") : (object)param.DefaultValue_Text,
						new StyledTableCell(
                            new SecuredModalHyperLink { Class = "SmallEditButton", Href = CreateOrUpdateParameterPage.BuildUrl(this.ScriptId, param.Parameter_Name), Tasks = new[] { BuildMasterSecuredTask.ScriptsManage }, HideIfUnauthorized = true},
							new A { Class = "SmallDeleteButton", Href = $"{DynamicHttpHandling.GetProcessRequestDelegateUrl(DeleteParameter)}?scriptId={this.ScriptId}&parameterName={Uri.EscapeDataString(param.Parameter_Name)}", Visible = Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.ScriptsManage) }
						)
					)
				);
			}

			// A count of 1 means only the header row exists, so there are no parameters. This
			// check must run before the Add Parameter row is appended, or the count would already
			// be 2 and "none" would never show.
			if (tblParameters.Rows.Count == 1)
				tblParameters.Rows.Add(new StyledTableRow(new StyledTableCell("none") { ColumnSpan = 4 }));

			// The add link passes a null parameter name, while the edit links above pass an
			// existing one.
			tblParameters.Rows.Add(
				new StyledTableRow(
					new StyledTableCell(
						new ActionButtonContainer(new OpenModalButtonLink { InnerText = "Add Parameter", Href = CreateOrUpdateParameterPage.BuildUrl(this.ScriptId, null) })
					)
					{ ColumnSpan = 4 }
				)
				{ Visible = Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.ScriptsManage) }
			);

			// Same layout as the parameter table, but with three columns, so the spans below are
			// 3.
			var tblVariables = new StyledTable(
				new StyledTableHeaderRow(
					"Script Variable",
					"Value",
					new StyledTableHeaderCell { Width = 50 }
				)
			);
			// Each variable row shows its value text as stored. Edit and delete links work as for
			// parameters, with the variable name in the query string.
			foreach (var variable in scriptInfo.ScriptVariables)
			{
				tblVariables.Rows.Add(
					new StyledTableRow(
						variable.ScriptVariable_Name,
						variable.Value_Text,
						new StyledTableCell(
                            new SecuredModalHyperLink { Class = "SmallEditButton", Href = CreateOrUpdateVariablePage.BuildUrl(this.ScriptId, variable.ScriptVariable_Name), Tasks = new[] { BuildMasterSecuredTask.ScriptsManage }, HideIfUnauthorized = true},
							new A { Class = "SmallDeleteButton", Href = $"{DynamicHttpHandling.GetProcessRequestDelegateUrl(DeleteVariable)}?scriptId={this.ScriptId}&variableName={Uri.EscapeDataString(variable.ScriptVariable_Name)}", Visible = Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.ScriptsManage) }
						)
					)
				);
			}

			// As with parameters, a count of 1 means only the header row exists, so the table
			// shows "none".
			if (tblVariables.Rows.Count == 1)
				tblVariables.Rows.Add(new StyledTableRow(new StyledTableCell("none") { ColumnSpan = 3 }));

			tblVariables.Rows.Add(
				new StyledTableRow(
					new StyledTableCell(
						new ActionButtonContainer(new OpenModalButtonLink { InnerText = "Add Ambient Variable", Href = CreateOrUpdateVariablePage.BuildUrl(this.ScriptId, null) })
					)
					{ ColumnSpan = 3 }
				)
				{ Visible = Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.ScriptsManage) }
			);

			// Shows an italic "none" when no version bytes are stored. Otherwise the bytes are
			// decoded as UTF-8 into a read-only editor. The Edit button opens the version editor
			// in an 800 by 550 modal and is hidden from users who cannot manage scripts.
			var tblLatestVersion = new StyledTable(
				new StyledTableHeaderRow("Latest Version"),
				new StyledTableRow(
					script.LatestVersion_Bytes == null 
                    ? (ISimpleControl)new I("none") 
                    : new SimpleCodeEditor
                    {
                        ReadOnly = true,
                        Text = PrivobexLib.UTF8Encoding.GetString(script.LatestVersion_Bytes),
                        Mode = script.ScriptType_Code,
                        Width = Unit.Percentage(100),
                        Height = 250
                    }),
                new StyledTableRow(
                    new ActionButtonContainer(
                        new OpenModalButtonLink
                        {
                            InnerText = "Edit",
                            Href = EditScriptVersionPage.BuildUrl(this.ScriptId),
                            ModalWidth = 800,
                            ModalHeight = 550
                        }
                    )
                ) { Visible = Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.ScriptsManage) }

			);

			// Lays out the breadcrumb, then the summary, parameter, variable and version sections
			// in that order. The delete-script box comes last and is shown only to users who can
			// manage scripts.
			this.MainContent.Add(
                new BreadcrumbBanner
                {
                    { "Admin", AdministrationOverviewPage.BuildUrl() },
                    { "Script Repository", ScriptsOverviewPage.BuildUrl() },
                    script.Script_Name
                },
                new ContentContainer(
                    this.tblDetails,
                    new PageHeading { Title = "Parameters", Description = "Parameters are script inputs that are displayed when this script is added to a deployment plan.", HeadingTag = PageHeading.HtmlHeading.H2 },
                    tblParameters,
                    new PageHeading { Title = "Ambient Variables", Description = "Ambient variables are always assigned before the script is executed and may contain any BuildMaster variables or expressions to expand.", HeadingTag = PageHeading.HtmlHeading.H2 },
                    tblVariables,
                    tblLatestVersion,

                    new InfoBox(
                        InfoBoxType.Information,
                        new P("If this script is no longer needed, it may be deleted."),
                        new ActionButtonContainer(new OpenModalButtonLink { InnerText = "Delete Script", Href = DeleteScriptPage.BuildUrl(this.ScriptId) })
                    ) { Visible = Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.ScriptsManage) }
                )
            );
		}

		/// <summary>
		/// Ignores the data argument and writes only the summary table.
		/// </summary>
		protected override void PartialRender(Privobex.Web.SlimHtmlTextWriter writer, string data)
		{
			this.tblDetails.WriteHtml(writer);
		}

		#region AJAX Methods

		/// <summary>
		/// Requires the manage task. int.Parse throws if scriptId is missing or not a number. After
		/// the delete, the browser is redirected back to this script's detail page.
		/// </summary>
		[Privobex.Web.Handlers.AjaxMethod, SecuredTaskRequired(BuildMasterSecuredTask.ScriptsManage)]
        private static void DeleteParameter(HttpContext context)
		{
            var scriptId = int.Parse(context.Request.QueryString["scriptId"]);
            var paramName = context.Request.QueryString["parameterName"];

            DB.Scripts_DeleteParameter(scriptId, paramName);

            context.Response.Redirect(BuildUrl(scriptId));
		}

		/// <summary>
		/// Same flow as DeleteParameter. The local paramName here holds the variable name read from
		/// the variableName query value.
		/// </summary>
		[Privobex.Web.Handlers.AjaxMethod, SecuredTaskRequired(BuildMasterSecuredTask.ScriptsManage)]
        private static void DeleteVariable(HttpContext context)
		{
            var scriptId = int.Parse(context.Request.QueryString["scriptId"]);
            var paramName = context.Request.QueryString["variableName"];

            DB.Scripts_DeleteVariable(scriptId, paramName);

            context.Response.Redirect(BuildUrl(scriptId));
		}

		#endregion
	}
}
