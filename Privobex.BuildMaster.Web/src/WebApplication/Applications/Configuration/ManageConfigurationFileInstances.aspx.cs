/*
 * Builds a page listing the instances and templates of one configuration file, plus a static
 * handler that deletes or undeletes a single instance. On load it reads the includeInactive query
 * value, fetches the file and its instances in one data set, and sorts each row into the instances
 * table or the templates table with edit, delete and undelete links. The delete and undelete links
 * point at SetInstanceActiveIndicator through a dynamic handler URL. That handler checks the edit
 * task itself, updates only the active flag, and redirects back to the listing. It redirects only
 * when the return URL passes the IsLocalUrl check; otherwise it goes to the application root.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Handlers;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Security;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Configuration
{
    [Tag("configuration-files")]
    public class ManageConfigurationFileInstances : HereticalConfigFilePopUpPageBase
    {
        /// <summary>
        /// Points to EditConfigurationFile.aspx for the same configurationFileId; the URL is set on
        /// each load.
        /// </summary>
        protected HyperLink lnkEditFile;
        /// <summary>
        /// Flips between showing and hiding deleted rows by rewriting the includeInactive value in
        /// the current URL.
        /// </summary>
        protected HyperLink lnkToggleActive;
        protected BuildMasterStyledTable tblInstances;
        /// <summary>
        /// Hidden together with the template table when the license flag for configuration file
        /// templates is not true.
        /// </summary>
        protected PlaceHolder phTemplates;
        protected BuildMasterStyledTable tblTemplateInstances;
        /// <summary>
        /// Made visible in place of phTemplates when templates are not licensed; the page never
        /// hides it.
        /// </summary>
        protected InfoBox ctlLicensing;

        /// <summary>
        /// The page requires only the instance edit task; each per-row link also carries its own
        /// task and environment for a separate check.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new SecuredTask[]
                {
                    SecuredTask.ConfigurationFileInstance_Edit
                };
            }
        }
        
        /// <summary>
        /// Wires the Load handler in code, so all table building happens on Load and not in markup
        /// events.
        /// </summary>
        public ManageConfigurationFileInstances()
        {
            this.Load += new EventHandler(ManageConfigurationFileInstances_Load);
        }

        /// <summary>
        /// Fills both tables on every load. Rows are appended in a fixed order: data rows, then an
        /// empty-state row if needed, then the create button row.
        /// </summary>
        private void ManageConfigurationFileInstances_Load(object sender, EventArgs e)
        {
            // Build the show/hide deleted instances link
            string includeInactive = Util.CoalesceStr(Request.QueryString["includeInactive"], YN.No);
            // Any value other than YN.Yes, including a missing parameter (which falls back to
            // YN.No), is treated as hiding deleted rows.
            if (includeInactive.Equals(YN.Yes))
            {
                lnkToggleActive.Text = "Hide Deleted";
                lnkToggleActive.NavigateUrl = HereticalPageBase.AddOrReplaceQueryStringParameter(Request.RawUrl, "includeInactive", YN.No);
            }
            else
            {
                lnkToggleActive.Text = "Show Deleted";
                lnkToggleActive.NavigateUrl = HereticalPageBase.AddOrReplaceQueryStringParameter(Request.RawUrl, "includeInactive", YN.Yes);
            }

            // Build the edit file link
            lnkEditFile.NavigateUrl = String.Concat("EditConfigurationFile.aspx?configurationFileId=", this.ConfigurationFileId);
            
            // Fetch the data and create page title
            var ds = StoredProcs
                .ConfigurationFiles_GetConfigurationFile(this.ConfigurationFileId, YNIndicator.TryParse(includeInactive))
                .ExecuteDataSet("ConfigurationFiles_Extended", "ConfigurationFileInstances_Extended");
            // Row 0 must exist. If the configuration file id matches nothing, this indexing throws
            // rather than rendering an empty page.
            DataRow configFileRow = ds.Tables["ConfigurationFiles_Extended"].Rows[0];
            DataTable configFileInstances = ds.Tables["ConfigurationFileInstances_Extended"];

            // FilePath_Text is converted with ToString, so a DBNull value would give an empty path
            // in the title rather than an error.
            this.Title = "Manage " + configFileRow["FilePath_Text"].ToString() + " Instances and Templates";

            //now add the rows
            DataRow[] rowsToShow = configFileInstances.Select(string.Format(
                "{0} = '{1}' OR '{2}' = '{3}'",
                new object[] { "Active_Indicator", YN.Yes, includeInactive.Replace("'", "''"), YN.Yes }));

            // The filter above keeps active rows, or every row when includeInactive is Y. For
            // example, with N the second clause becomes 'N' = 'Y' and is false, so only
            // Active_Indicator = 'Y' rows pass. Doubling single quotes stops a quote in the query
            // value from ending the literal in the filter expression.
            for (int i = 0; i < rowsToShow.Length; i++)
            {
                // Rows with Template_Indicator "N" go to the instances table; all other rows go to
                // the templates table. The templates table shows Template_Instance_Count where the
                // instances table shows environment and template name.
                DataRow row = rowsToShow[i];

                // DBNull does not convert to DateTime?, so the as-cast yields null and the row
                // shows "(no versions)" instead of throwing.
                DateTime? lastVersionedOnDate = row["LatestVersion_CreatedOn_Date"] as DateTime?;
                string lastVersionTimestampDisplay;

                // The text reads like "<date> by <user>". The date uses the server's default
                // DateTime formatting because no format string is given.
                if (lastVersionedOnDate.HasValue)
                {
                    lastVersionTimestampDisplay = string.Format(
                        "{0} by {1}",
                        lastVersionedOnDate,
                        row["LatestVersion_CreatedByUser_Name"]
                    );
                }
                else
                {
                    lastVersionTimestampDisplay = "(no versions)";
                }

                //create instance
                if (row["Template_Indicator"].Equals("N"))
                {

                    // The name is a download link only when a latest version number exists.
                    // DownloadInstance.ashx receives the file id, the URL-encoded name, and the
                    // version and release numbers, and the link is secured by DownloadAssetVersion
                    // for the row's environment.
                    Control instanceNameControl;
                    if (row["LatestVersion_Version_Number"] != DBNull.Value)
                    {
                        instanceNameControl = new SecuredLink
                        {
                            NavigateUrl = string.Concat(
                                "DownloadInstance.ashx?configurationFileId=", this.ConfigurationFileId,
                                "&instanceName=", HttpUtility.UrlEncode((string)row["Instance_Name"]),
                                "&version=", row["LatestVersion_Version_Number"].ToString(),
                                "&release=", row["LatestVersion_Release_Number"].ToString()
                            ),
                            Text = (string)row["Instance_Name"],
                            EnvironmentId = (int)row["Environment_Id"],
                            Tasks = new SecuredTask[] { SecuredTask.DownloadAssetVersion }
                        };
                    }
                    else
                    {
                        // With no version there is nothing to download, so the name is plain
                        // HTML-encoded text.
                        instanceNameControl = new HtmlEncodedLiteral((string)row["Instance_Name"]);
                    }

                    // Five cells: status icon plus name, environment, template name or "-", last
                    // version, and actions. The status icon shows only when deleted rows are
                    // listed, green for active and not-applicable otherwise. Delete appears only
                    // on active rows and Undelete only on inactive ones. Both send activeIndicator
                    // and the current raw URL as returnUrl to the handler.
                    this.tblInstances.AddRow()
                        .AddCell(
                            new StatusImg { 
                                Visible = string.Equals(includeInactive, YN.Yes),
                                Status = Util.Decode(
                                    row["Active_Indicator"],
                                    YN.Yes, StatusType.Success,
                                    StatusType.NotApplicable
                                )
                            },
                            instanceNameControl
                        )
                        .AddCell(
                            new HtmlEncodedLiteral((string)row["Environment_Name"])
                        )
                        .AddCell(
                            new HtmlEncodedLiteral(row["Template_Instance_Name"] as string ?? "-")
                        )
                        .AddCell(
                            new HtmlEncodedLiteral(lastVersionTimestampDisplay)
                        )
                        .AddCell(
                            new ActionButtonContainer(
                                new SecuredLink
                                {
                                    NavigateUrl = String.Concat(
                                        "EditConfigurationFileInstance.aspx?configurationFileId=", ConfigurationFileId,
                                        "&instanceName=", HttpUtility.UrlEncode((string)row["Instance_Name"])
                                    ),
                                    ImageUrl = "~/Resources/Images/Icons/smallediticon.svg",
                                    EnvironmentId = (int)row["Environment_Id"],
                                    AlternateText = "Edit",
                                    Tasks = new SecuredTask[] { SecuredTask.ConfigurationFileInstance_Edit }
                                },
                                new SecuredLink
                                {
                                    NavigateUrl = String.Concat(
                                        DynamicHttpHandling.GetProcessRequestDelegateUrl(SetInstanceActiveIndicator),
                                        "?configurationFileId=", ConfigurationFileId,
                                        "&instanceName=", HttpUtility.UrlEncode((string)row["Instance_Name"]),
                                        "&activeIndicator=", YN.No,
                                        "&returnUrl=", HttpUtility.UrlEncode(Request.RawUrl)
                                    ),
                                    ImageUrl = "~/Resources/Images/Icons/smalldeleteicon.svg",
                                    EnvironmentId = (int)row["Environment_Id"],
                                    AlternateText = "Delete",
                                    Visible = row["Active_Indicator"].Equals(YN.Yes),
                                    Tasks = new SecuredTask[] { SecuredTask.ConfigurationFileInstance_Edit }
                                },
                                new SecuredLink
                                {
                                    NavigateUrl = String.Concat(
                                        DynamicHttpHandling.GetProcessRequestDelegateUrl(SetInstanceActiveIndicator),
                                        "?configurationFileId=", ConfigurationFileId,
                                        "&instanceName=", HttpUtility.UrlEncode((string)row["Instance_Name"]),
                                        "&activeIndicator=", YN.Yes,
                                        "&returnUrl=", HttpUtility.UrlEncode(Request.RawUrl)
                                    ),
                                    ImageUrl = "~/Resources/Images/Icons/arrow_redo.png",
                                    EnvironmentId = (int)row["Environment_Id"],
                                    AlternateText = "Undelete",
                                    Visible = row["Active_Indicator"].Equals(YN.No),
                                    Tasks = new SecuredTask[] { SecuredTask.ConfigurationFileInstance_Edit }
                                }
                            )
                        );
                }
                else
                {
                    //create template
                    this.tblTemplateInstances.AddRow().AddCell(
                        new StatusImg
                        {
                            Visible = string.Equals(includeInactive, YN.Yes),
                            Status = Util.Decode(
                                row["Active_Indicator"],
                                YN.Yes, StatusType.Success,
                                StatusType.NotApplicable
                            )
                        },
                            new HtmlEncodedLiteral((string)row["Instance_Name"])
                        )
                        .AddCell(
                            new HtmlEncodedLiteral(row["Template_Instance_Count"].ToString())
                        )
                        .WidthLastCell(85)
                        .AddCell(
                            new HtmlEncodedLiteral(lastVersionTimestampDisplay)
                        )
                        .AddCell(
                            new ActionButtonContainer(
                                new SecuredLink
                                {
                                    NavigateUrl = String.Concat(
                                        "EditConfigurationFileInstance.aspx?configurationFileId=", ConfigurationFileId,
                                        "&instanceName=", HttpUtility.UrlEncode((string)row["Instance_Name"])
                                    ),
                                    ImageUrl = "~/Resources/Images/Icons/smallediticon.svg",
                                    EnvironmentId = (int)row["Environment_Id"],
                                    AlternateText = "Edit",
                                    Tasks = new SecuredTask[] { SecuredTask.ConfigurationFileInstance_Edit }
                                },
                                new SecuredLink
                                {
                                    NavigateUrl = String.Concat(
                                        DynamicHttpHandling.GetProcessRequestDelegateUrl(SetInstanceActiveIndicator),
                                        "?configurationFileId=", ConfigurationFileId,
                                        "&instanceName=", HttpUtility.UrlEncode((string)row["Instance_Name"]),
                                        "&activeIndicator=", YN.No,
                                        "&returnUrl=", HttpUtility.UrlEncode(Request.RawUrl)
                                    ),
                                    ImageUrl = "~/Resources/Images/Icons/smalldeleteicon.svg",
                                    EnvironmentId = (int)row["Environment_Id"],
                                    AlternateText = "Delete",
                                    Visible = row["Active_Indicator"].Equals(YN.Yes),
                                    Tasks = new SecuredTask[] { SecuredTask.ConfigurationFileInstance_Edit }
                                },
                                new SecuredLink
                                {
                                    NavigateUrl = String.Concat(
                                        DynamicHttpHandling.GetProcessRequestDelegateUrl(SetInstanceActiveIndicator),
                                        "?configurationFileId=", ConfigurationFileId,
                                        "&instanceName=", HttpUtility.UrlEncode((string)row["Instance_Name"]),
                                        "&activeIndicator=", YN.Yes,
                                        "&returnUrl=", HttpUtility.UrlEncode(Request.RawUrl)
                                    ),
                                    ImageUrl = "~/Resources/Images/Icons/arrow_redo.png",
                                    EnvironmentId = (int)row["Environment_Id"],
                                    AlternateText = "Undelete",
                                    Visible = row["Active_Indicator"].Equals(YN.No),
                                    Tasks = new SecuredTask[] { SecuredTask.ConfigurationFileInstance_Edit }
                                }
                            )
                        );
                }
            }

            //empty check
            if (this.tblInstances.Rows.Count < 2)
            {
                // A count below two is treated as no data rows having been added. The message
                // spans the five instance columns so it lines up with the data rows.
                this.tblInstances.AddRow()
                    .AddCell(new LiteralControl("There are no active instances of this configuration file."))
                    .LastCell.ColumnSpan = 5;
            }
            // The same check for templates. The span is 4 because template rows have four cells:
            // name, count, last version and actions.
            if (this.tblTemplateInstances.Rows.Count < 2)
            {
                this.tblTemplateInstances.AddRow()
                    .AddCell(new LiteralControl("There are no templates for this configuration file."))
                    .LastCell.ColumnSpan = 4;
            }

            // Always appended last, after data or the empty message. template=false tells the edit
            // page to create a normal instance.
            this.tblInstances.AddRow()
                .AddCell(
                    new HyperLinkButton
                    {
                        Text = "Create New Instance",
                        NavigateUrl
                            = "EditConfigurationFileInstance.aspx?template=false&configurationFileId="
                            + this.ConfigurationFileId
                    }
                )
                .ColSpanLastCell(5)
                .PadLastCell();

            // template=true makes the same edit page create a template instead of an instance.
            this.tblTemplateInstances.AddRow()
                .AddCell(
                    new HyperLinkButton
                    {
                        Text = "Create New Template",
                        NavigateUrl
                            = "EditConfigurationFileInstance.aspx?template=true&configurationFileId="
                            + this.ConfigurationFileId
                    }
                )
                .ColSpanLastCell(4)
                .PadLastCell();

            //configuration file templates
            if (!Licensing.LicensingInformation.Instance.ConfigFileTemplates ?? true)
            {
                // `!flag ?? true` parses as `(!flag) ?? true`. So a null flag gives null and then
                // true, and false gives true; both hide templates. Only a flag of true keeps them
                // shown.
                this.ctlLicensing.Visible = true;
                this.phTemplates.Visible = false;
            }
        }


        /// <summary>
        /// Runs from the handler URL with query values configurationFileId, instanceName,
        /// activeIndicator and returnUrl. A missing or non-numeric configurationFileId makes
        /// Int32.Parse throw. The lookup passes YNIndicator.Yes so inactive instances are included,
        /// which Undelete needs. First throws when no instance has the given name.
        /// </summary>
        private static void SetInstanceActiveIndicator(HttpContext ctx)
        {
            // The handler URL can be requested without the page, so the edit task is checked here
            // in the instance's application and environment, as the page's links are.
            var instance = StoredProcs.ConfigurationFiles_GetConfigurationFile(Int32.Parse(ctx.Request.QueryString["configurationFileId"]), YNIndicator.Yes).Execute()
                .ConfigurationFileInstances_Extended.First(i => i.Instance_Name == ctx.Request.QueryString["instanceName"]);
            // Any caller without the edit task for this application and environment gets a
            // SecurityException before anything is written.
            if (!WebUserContext.Current.IsAuthorizedForTask(SecuredTask.ConfigurationFileInstance_Edit, instance.Application_Id, instance.Environment_Id.NullIf(0)))
                throw new System.Security.SecurityException();

            // The call writes back the instance's stored environment, template name and transform
            // type from the fetched row. Only the active indicator comes from the query string, so
            // the rest of the instance stays as it was.
            StoredProcs.ConfigurationFiles_UpdateConfigurationFileInstance(
                Int32.Parse(ctx.Request.QueryString["configurationFileId"]),
                ctx.Request.QueryString["instanceName"],
                instance.Environment_Id.NullIf(0),
                YNIndicator.TryParse(ctx.Request.QueryString["activeIndicator"]),
                instance.Template_Instance_Name,
                instance.TransformType_Code,
                null)
            .ExecuteNonQuery();
            // returnUrl arrives already decoded from the query string, as the links encoded it
            // with UrlEncode.
            var returnUrl = ctx.Request.QueryString["returnUrl"];
            // Redirect only to a path on this site; anything else falls back to the application
            // root.
            ctx.Response.Redirect(IsLocalUrl(returnUrl) ? returnUrl : ctx.Request.ApplicationPath);
        }

        private static bool IsLocalUrl(string url)
        {
            // The second-character test rejects "//" and "/\" prefixes, which browsers can read as
            // pointing to another host.
            return !string.IsNullOrEmpty(url)
                && url[0] == '/'
                && (url.Length == 1 || (url[1] != '/' && url[1] != '\\'));
        }
    }
}
