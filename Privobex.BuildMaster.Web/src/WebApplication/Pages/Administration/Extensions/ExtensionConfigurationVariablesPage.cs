/*
 * Lists the configuration variables an extension declares and every stored value for each, and
 * lets an administrator edit or delete them. The extension is resolved by case-insensitive name.
 * Each declared definition is paired with its stored variable rows, and each row is wrapped in a
 * BuildMasterVariable. The page then renders one table row per non-empty value, plus a placeholder
 * Global row when no global value exists. ExpandScopes turns a row's scope ids into links, and
 * DeleteVariable is the Ajax target of each row's delete button.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Variables;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Deployables;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.RequestState;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions
{
	[CanonicalUrl("/administration/extensions/extension/variables")]
	internal sealed class ExtensionConfigurationVariablesPage : BuildMasterSimplePage
	{
		[QueryStringArgument]
		public string ExtensionName { get; set; }

		public static string BuildUrl(string extensionName) => HttpArgumentProvider.BuildUrl<ExtensionConfigurationVariablesPage>(Arg("ExtensionName", extensionName));

		protected override void CreateChildControls()
		{
			this.Title = this.ExtensionName + " Extension Configuration Variables";

			// An unknown name throws instead of rendering, since the tabs below need the extension
			// object.
			var extension = ExtensionsManager.GetExtensions().FirstOrDefault(e => string.Equals(e.Name, this.ExtensionName, StringComparison.OrdinalIgnoreCase));
			if (extension == null) throw new InvalidOperationException("Invalid extension name.");

			// Each entry keeps the definition's name and default beside its stored variables.
			// ToList materializes the query, so each definition's variables are fetched once
			// rather than on every enumeration in the loop.
			var configVars = (from ecv in ExtensionConfigurationVariable.GetExtensionVariables(this.ExtensionName)
							 select new
							 {
								 Definition = new
								 {
									 Name = ecv.Name,
									 DefaultValue = ecv.DefaultValue
								 },
								 ConfigVariables = (from cv in ecv.GetConfigurationVariables()
												   select new
												   {
													   Variable = new BuildMasterVariable(cv),
													   Data = cv
												   }).ToList()
							 }).ToList();

			var table = new StyledTable(new StyledTableHeaderRow("Name", "Value", "Scope", ""))
			{
				ID = "tblVariables"
			};

			foreach (var cvs in configVars)
			{
				// When no global-scope variable has a non-empty raw value, a row shows the
				// definition's default, or "not set" if it is null. That row links to the edit
				// page without a variable id, so a global value can be created. For example, a
				// definition with only an environment-scoped value gets this Global row plus its
				// environment row.
				if (string.IsNullOrEmpty(cvs.ConfigVariables.FirstOrDefault(v => v.Variable.Scope == BuildMasterVariableScope.Global)?.Variable.UnprocessedValue))
				{
					table.Rows.Add(new StyledTableRow(
						new ModalHyperLink(EditExtensionConfigurationVariablePage.BuildUrl(cvs.Definition.Name), "$" + cvs.Definition.Name) { UpdateOnClose = table },
						new I(cvs.Definition.DefaultValue ?? "not set"),
						new InlineButtonContainer("Global"),
						""
					));
				}
				// Ordering by variable name and then scope keeps rows for one name together.
				foreach (var cv in from v in cvs.ConfigVariables
								   orderby v.Variable.Name.ToString(), v.Variable.Scope
								   select v)
				{

					// Empty values get no row, and sensitive values display "(hidden)" instead of
					// their text.
					if (!string.IsNullOrEmpty(cv.Variable.UnprocessedValue))
					{
						// The edit link carries the variable id so the edit page opens that stored
						// row. The delete button posts the same id to DeleteVariable, and
						// UpdateOnClose refreshes the table afterward.
						table.Rows.Add(
							new StyledTableRow(
								new ModalHyperLink(EditExtensionConfigurationVariablePage.BuildUrl(cvs.Definition.Name, cv.Data.Variable_Id), "$" + cvs.Definition.Name) { UpdateOnClose = table },
								cv.Variable.Sensitive ? new I("(hidden)") : (object)cv.Variable.UnprocessedValue,
								new InlineButtonContainer(ExpandScopes(cv.Data)) { Small = true },
								new ActionButtonContainer(new SmallDeleteActionButton(ActionHandlerDirective.Create<int>(DeleteVariable, cv.Data.Variable_Id), "Deleting a variable may affect plan executions. Are you sure you want to delete this variable?") { UpdateOnClose = table })
							)
						);
					}
				}
			}

			string offers = "offers";

			this.MainContent.Add(
				new Banner(
					new BannerSection(
						new Breadcrumb
						{
							{ "Administration", AdministrationOverviewPage.BuildUrl() },
							{ "Extensions", ExtensionsOverviewPage.BuildUrl() }
						},
						new H1(this.Title)
					)
				),
				new ContentContainer(
					new ExtensionDetailsPage.ExtensionDetailsTabs(extension, ExtensionDetailsPage.ExtensionDetailsTabs.SelectedTab.Configuration),
					InfoBox.Info(
						new P(
							"The " + this.ExtensionName + " extension " + offers + " configuration through variables. Editing the values on this page will simply ",
							"create or update ",
							new A(SystemVariablesOverviewPage.BuildUrl(), "configuration variables"),
							"."
						)
					),
					table
				)
			);
		}

		/// <summary>
		/// Yields one link per scope id set on the variable, in the order server, environment,
		/// server role, application group, deployable. A "Global" span is yielded only when none of
		/// them is set. Being an iterator, its database lookups run only when the button container
		/// enumerates it. For example, a variable with Server_Id and Environment_Id set yields a
		/// server link, then an environment link, and no Global span.
		/// </summary>
		private static System.Collections.Generic.IEnumerable<object> ExpandScopes(Data.Tables.Variables v)
		{
			bool global = true;

			if (v.Server_Id.HasValue)
			{
				global = false;

				var serverData = DB.Servers_GetServer(v.Server_Id).Servers.First();

				yield return new ServerButtonLink(serverData);
			}

			if (v.Environment_Id.HasValue)
			{
				global = false;

				var envData = DB.Environments_GetEnvironment(v.Environment_Id).Environments_Extended.First();

				yield return new EnvironmentButtonLink(envData);
			}

			if (v.ServerRole_Id.HasValue)
			{
				global = false;

				var srData = DB.ServerRoles_GetServerRole(v.ServerRole_Id);

				yield return new ServerRoleButtonLink(srData);
			}

			if (v.ApplicationGroup_Id.HasValue)
			{
				global = false;

				var data = DB.ApplicationGroups_GetApplicationGroup(v.ApplicationGroup_Id);
				yield return new ModalHyperLink(EditGroupPage.BuildUrl(data.ApplicationGroup_Id), "Group: " + data.ApplicationGroup_Name);
			}

			if (v.Deployable_Id.HasValue)
			{
				global = false;

				var deployableData = DB.Applications_GetDeployable(v.Deployable_Id).First();

				// A deployable scope links to the deployables page of the deployable's
				// application, labelled with that application's name from ApplicationCache.
				yield return new A(DeployablesOverviewPage.BuildUrl(deployableData.Application_Id), "Dep: " + ApplicationCache.GetApplication(deployableData.Application_Id).Application_Name);
			}

			if (global)
			{
				yield return new Span("Global");
			}
		}

		/// <summary>
		/// Ajax endpoint behind each row's delete button; it removes the stored variable row with
		/// the given id.
		/// </summary>
		[AjaxMethod]
		private static void DeleteVariable(int id)
		{
			DB.Variables_DeleteVariable(id);
		}
	}
}
