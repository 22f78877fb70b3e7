/*
 * Serves a pop-up page for editing one configuration file across all of its instances. Init loads
 * the file and its instances and builds one tab and one editor panel per instance, with a textbox
 * only where the user may edit that instance's environment; it also fills the release list. Load
 * fills the textboxes from the latest stored version or from a temp-folder file named in the query
 * string. On postback it records in changedVersions which instances differ from their stored text.
 * Preview hides the editors and renders a line diff per changed instance; save packs the changed
 * texts into XML for one stored procedure call, deletes the temp file and closes the window. Tabs,
 * editors and diff panels are tied together only by their index N, used as the "#iN" anchor and in
 * the CSS class.
 */
using System;
using System.Linq;
using System.Data;
using System.IO;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using Privobex.Web.Controls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Resourcing;
using Privobex.BuildMaster.Files;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Instances;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Menees.DiffUtils;
using Privobex.BuildMaster.Web.WebApplication.Applications.Configuration;
using System.Collections.Generic;
using Privobex.Data;
using Privobex.Linq;
using System.Xml;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using SimpleTabStrip = Privobex.BuildMaster.Web.Controls.SimpleTabStrip;
using ImageTextHyperLink = Privobex.BuildMaster.Web.Controls.ImageTextHyperlink;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.ApplicationManagement.ConfigurationFiles
{
    [Tag("configuration-files")]
    public class EditConfigurationFile : HereticalConfigFilePopUpPageBase
    {
        protected InfoBox ctlSaved;
        protected SimpleTabStrip ctlInstanceTabs;
        protected PlaceHolder phEditors;
        protected PlaceHolder phDiffs;
        protected PlaceHolder phDiffContent;
        protected FormFieldGroup ctlSaveOptionGroup;
        protected InfoBox ctlNewerReleases;
        protected DropDownList ddlReleaseNumber;
        protected TextBox txtComments;
        protected Button btnPreviewChanges;
        protected Button btnCancelPreview;
        protected Button btnSaveChanges;
        protected HiddenField hdnTabIdx;

        private DataRow configFile { get; set; }
        private DataTable allInstances { get; set; }

        /// <summary>
        /// Instances whose editor text will be saved and diffed, keyed by instance name; rebuilt on
        /// every request in Load, and always a subset of allVersions.
        /// </summary>
        private Dictionary<string, TextBox> changedVersions = new Dictionary<string, TextBox>();
        /// <summary>
        /// Editor textbox per instance name, holding only instances the user may edit; instances
        /// without rights never get an entry.
        /// </summary>
        private Dictionary<string, TextBox> allVersions = new Dictionary<string, TextBox>();
        /// <summary>
        /// Tab per instance name, kept so PopulateDiffs can mark changed instances.
        /// </summary>
        private Dictionary<string, HyperLink> instanceTabs = new Dictionary<string, HyperLink>();

        public EditConfigurationFile()
        {
            this.Init += new EventHandler(EditConfigurationFile_Init);
            this.Load += new EventHandler(EditConfigurationFile_Load);
        }

        /// <summary>
        /// Builds all dynamic controls on every request, so ASP.NET can restore posted textbox
        /// values and the dropdown selection into them before Load runs; the row order of
        /// allInstances fixes each instance's index N.
        /// </summary>
        private void EditConfigurationFile_Init(object sender, EventArgs e)
        {
            this.ctlNewerReleases.Attributes["style"] = "width: 95%; margin: auto;";

            var dsResult = StoredProcs
                .ConfigurationFiles_GetConfigurationFile(ConfigurationFileId, YNIndicator.No)
                .ExecuteDataSet("ConfigurationFiles_Extended", "ConfigurationFileInstances_Extended");

            // Requires the first table to hold at least one row.
            this.configFile = dsResult.Tables["ConfigurationFiles_Extended"].Rows[0];
            this.allInstances = dsResult.Tables["ConfigurationFileInstances_Extended"];

            // With no instances there is nothing to edit, so the user is sent to the instance
            // management page with the current query string kept.
            if (allInstances.Rows.Count == 0) Response.Redirect("ManageConfigurationFileInstances.aspx" + Request.Url.Query);

            for (int idx = 0; idx < allInstances.Rows.Count; idx++)
            {
                var row = allInstances.Rows[idx];
                var name = row["Instance_Name"].ToString();

                // The tab links to anchor "#iN" and the editor panel below gets class "editor iN";
                // for example, the third instance gets "#i2" and "editor i2".
                var tab = new ImageTextHyperLink
                {
                    Text = name,
                    NavigateUrl = "#i" + idx.ToString(),
                    CssClass = "tabLink",
                    ToolTip = name
                };

                // Template instances, and instances based on a template, get an icon after the
                // name and a tooltip saying which; other tabs stay plain text.
                if (row["Template_Indicator"].Equals(Domains.YN.Yes))
                {
                    tab.ImageUrl = "~/Resources/Images/Icons/receipt-text.png";
                    tab.ImageLocation = ImageTextHyperLink.ImageLocations.After;
                    tab.AlternateText = tab.ToolTip = name + " (Template Instance)";
                }
                else if (!Convert.IsDBNull(row["Template_Instance_Name"]))
                {
                    tab.ImageUrl = "~/Resources/Images/Icons/receipt-invoice.png";
                    tab.ImageLocation = ImageTextHyperLink.ImageLocations.After;
                    tab.AlternateText = tab.ToolTip = name + " (uses template \"" + row["Template_Instance_Name"].ToString() + "\")";
                }

                this.ctlInstanceTabs.Tabs.Add(tab);
                this.instanceTabs.Add(name, tab);

                var editorpnl = new HtmlGenericControl("div");
                editorpnl.Attributes["class"] = "editor i" + idx.ToString();
                this.phEditors.Controls.Add(editorpnl);

                // Rights are checked per instance environment; without them a warning replaces the
                // textbox, so that instance can never be changed or saved from this page.
                if (WebUserContext.Current.IsAuthorizedForTask(SecuredTask.ConfigurationFiles_EditConfigurationFile, (int)row["Environment_Id"]))
                {
                    var txtEditor = new TextBox
                    {
                        CssClass = "editor i" + idx.ToString(),
                        TextMode = TextBoxMode.MultiLine,
                        Wrap = false,
                    };

                    this.allVersions.Add(name, txtEditor);

                    CUtil.Add(editorpnl, txtEditor);
                }
                else 
                {
                    var box = new InfoBox { BoxType = InfoBox.InfoBoxTypes.Warning };
                    CUtil.Add(box, "You do not have access to edit this instance.");
                    CUtil.Add(editorpnl, box);
                }
            }

            // Lists every release of the application, with the name as text and the release number
            // as value; the selected value goes with each saved version.
            foreach (System.Data.DataRow row in StoredProcs.Releases_GetReleases(ApplicationId, null, null).ExecuteDataTable().Rows)
            {
                this.ddlReleaseNumber.Items.Add(
                    new ListItem
                    {
                        Text = row["Release_Name"].ToString(),
                        Value = row["Release_Number"].ToString(),
                    }
                );
            }

            this.Title = "Edit " + configFile["FilePath_Text"].ToString();
        }

        /// <summary>
        /// Fills the editors on the first request and, on a postback, works out which instances
        /// changed; Init must already have created the textboxes.
        /// </summary>
        private void EditConfigurationFile_Load(object sender, EventArgs e)
        {
            // First request only: the file named by the load parameter is read from the temp
            // folder, with GetFileName keeping just its final name. Its text is placed into every
            // instance named in the instances parameter.
            if (!IsPostBack && !string.IsNullOrEmpty(Request.QueryString["load"]))
            {
                string fileName = Path.Combine(Path.GetTempPath(), Path.GetFileName(Request.QueryString["load"]));

                if (File.Exists(fileName))
                {
                    string loadedfile = Request.ContentEncoding.GetString(File.ReadAllBytes(fileName));

                    foreach (string name in Util.Persistence.DeserializeToStringArray(Request.QueryString["instances"]))
                    {
                        // Each listed name must be an editable instance, since the indexer throws
                        // for a name missing from allVersions; a name listed twice makes the Add
                        // below throw.
                        var v = this.allVersions[name];
                        v.Text = loadedfile;

                        this.changedVersions.Add(name, v);

                        // Clears inedobm_originalval on the textbox and fires keyup once the
                        // document is ready, so the client-side handlers run with that property
                        // cleared.
                        AddClientOnLoadScript("$('#" + v.ClientID + "').each(function(){this.inedobm_originalval = null;}).keyup();");
                    }
                }
            }

            foreach (DataRow instance in allInstances.Rows)
            {
                var name = instance["Instance_Name"].ToString();

                // A null LatestVersion_File_Bytes becomes an empty byte array, so an instance with
                // no stored version compares against the empty string.
                var orig = Response.ContentEncoding.GetString(Util.Coalesce(instance["LatestVersion_File_Bytes"], new byte[] { }));

                if (allVersions.ContainsKey(name))
                {
                    var box = allVersions[name];

                    // On postback the textbox holds the posted text, so comparing it with the
                    // stored version decides which instances count as changed; an unedited box
                    // equals orig and is left out.
                    if (IsPostBack)
                    {
                        if (orig != box.Text)
                        {
                            changedVersions.Add(name, box);

                            AddClientOnLoadScript("$('#" + box.ClientID + "').each(function(){this.inedobm_originalval = null;}).keyup();");
                        }
                    }
                    else if (string.IsNullOrEmpty(box.Text))
                    {
                        // First request: fill the box with the stored text, unless the temp-file
                        // load above already filled it.
                        box.Text = orig;
                    }
                }
            }
        }

        /// <summary>
        /// Re-enters preview so the newer-release warning is worked out again for the newly chosen
        /// release.
        /// </summary>
        protected void ddlReleaseNumber_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.setPreview(true);
        }

        /// <summary>
        /// Only instances in changedVersions are written. For example, two changed instances give a
        /// ConfigFiles element with two Version elements, each holding the instance name, the
        /// selected release number, the comments and the text as Base64 of its
        /// Request.ContentEncoding bytes.
        /// </summary>
        protected void btnSaveChanges_Click(object sender, EventArgs e)
        {
            #region create xml

            string xml = null;

            XmlDocument xDoc = new XmlDocument();
            XmlElement xFiles = xDoc.CreateElement("ConfigFiles");
            xDoc.AppendChild(xFiles);

            foreach (string name in changedVersions.Keys)
            {
                XmlElement xFile = xDoc.CreateElement("Version");
                xFiles.AppendChild(xFile);

                xFile.SetAttribute("Instance_Name", name);
                xFile.SetAttribute("Release_Number", ddlReleaseNumber.SelectedValue);
                xFile.SetAttribute("VersionNotes_Text", txtComments.Text.NullIf(string.Empty));
                xFile.SetAttribute(
                    "File_Bytes",
                    Convert.ToBase64String(Request.ContentEncoding.GetBytes(changedVersions[name].Text))
                );
            }

            xml = xDoc.OuterXml;
            #endregion

            // All versions go to the database in a single stored procedure call, with the release
            // number also passed on its own.
            StoredProcs.ConfigurationFiles_CreateConfigurationFileVersions(ConfigurationFileId, xml, ddlReleaseNumber.SelectedValue).ExecuteNonQuery();

            #region delete file

            // The temp file named by the load parameter is removed only after the save call
            // returns.
            if (!string.IsNullOrEmpty(Request.QueryString["load"]))
            {
                string fileName = Path.Combine(Path.GetTempPath(), Path.GetFileName(Request.QueryString["load"]));

                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            #endregion

            // Reloads the opening window, if any, and closes this pop-up once the response loads
            // in the browser.
            AddClientOnLoadScript("if (window.opener != null) { window.opener.location.reload(); }window.close();");
        }

        /// <summary>
        /// Each script gets a new Guid key so that several calls in one request all register, since
        /// a repeated type and key pair keeps only the first block; the script is wrapped in a
        /// jQuery ready handler.
        /// </summary>
        private void AddClientOnLoadScript(string script)
        {
            Page.ClientScript.RegisterClientScriptBlock(GetType(), Guid.NewGuid().ToString(), "$(function() {" + script + "});", true);
        }

        /// <summary>
        /// Switches between the editor view and the preview view. The newer-release warning is
        /// hidden first and only WarnIfMultipleReleases can show it again, so that call must come
        /// after.
        /// </summary>
        private void setPreview(bool preview)
        {
            this.phEditors.Visible = !preview;
            this.phDiffs.Visible = preview;
            
            this.btnPreviewChanges.Visible = !preview;
            this.ctlSaveOptionGroup.Visible = preview;
            this.btnSaveChanges.Visible = preview;
            this.btnCancelPreview.Visible = preview;

            this.ctlNewerReleases.Visible = false;

            if (preview)
            {
                this.PopulateDiffs();
                this.WarnIfMultipleReleases();
            }
        }

        /// <summary>
        /// Shows the warning when any version of this file belongs to a release with a higher
        /// Release_Sequence than the chosen one; for example, chosen sequence 5 and a version in
        /// sequence 7 show it. Index 0 of the list is skipped, as is no selection.
        /// </summary>
        private void WarnIfMultipleReleases()
        {
            if (ddlReleaseNumber.SelectedIndex > 0)
            {
                string ownSequence = StoredProcs.Releases_GetRelease(ApplicationId, ddlReleaseNumber.SelectedValue)
                    .ExecuteDataRow()["Release_Sequence"].ToString();

                DataTable ct = StoredProcs.ConfigurationFiles_GetConfigurationFileVersions(ConfigurationFileId, ApplicationId, null, null, null, null)
                    .ExecuteDataTable();

                // The sequence is put into a DataTable filter string, giving for example
                // "Release_Sequence > 5".
                DataRow[] rows = ct.Select(string.Format("{0} > {1}", "Release_Sequence", ownSequence));

                this.ctlNewerReleases.Visible = rows.Length > 0;
            }
        }

        protected void btnCancelPreview_Click(object sender, EventArgs e)
        {
            setPreview(false);
        }

        protected void btnPreviewChanges_Click(object sender, EventArgs e)
        {
            setPreview(true);
        }

        /// <summary>
        /// On each call, clears earlier output and rebuilds one diff panel per instance, with class
        /// "diff iN" matching that instance's tab anchor.
        /// </summary>
        private void PopulateDiffs()
        {
            this.phEditors.Visible = false;
            this.phDiffs.Visible = true;
            this.phDiffContent.Controls.Clear();

            for (int idx = 0; idx < allInstances.Rows.Count; idx++)
            {
                var row = allInstances.Rows[idx];

                var name = (string)row["Instance_Name"];

                var orig = Response.ContentEncoding.GetString(Util.Coalesce(row["LatestVersion_File_Bytes"], new byte[] { }));

                var pnl = new HtmlGenericControl("div");
                pnl.Attributes["class"] = "diff i" + idx.ToString();
                this.phDiffContent.Controls.Add(pnl);

                if (!WebUserContext.Current.IsAuthorizedForTask(SecuredTask.ConfigurationFiles_EditConfigurationFile, (int)row["Environment_Id"]))
                {
                    var box = new InfoBox { BoxType = InfoBox.InfoBoxTypes.Warning };
                    CUtil.Add(box, "You do not have access to edit this instance.");
                    CUtil.Add(pnl, box);
                }
                else
                {
                    var code = new HtmlGenericControl("pre");
                    pnl.Controls.Add(code);

                    // An unchanged instance shows its stored text HTML-encoded, with no markup.
                    if (!changedVersions.ContainsKey(name))
                    {
                        CUtil.Add(code, WUtil.HtmlEncode(orig));
                    }
                    else
                    {
                        // Appends a red asterisk to the tab of each changed instance.
                        CUtil.Add(instanceTabs[name], instanceTabs[name].Text + "<span style=\"color:#AA0000\">*</span>");

                        // Both texts are split on Environment.NewLine, so lines with any other
                        // ending stay joined into one line.
                        var left = orig.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                        var right = changedVersions[name].Text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

                        // Edits are keyed by their start line in the new text, StartB, so the walk
                        // below over the new lines can find the edit that begins at each line.
                        Dictionary<int, Menees.DiffUtils.Edit> edits = new Dictionary<int, Edit>();

                        try
                        {
                            foreach (Edit edit in new TextDiff(HashType.Unique, false, true).Execute(left, right))
                            {
                                edits.Add(edit.StartB, edit);
                            }
                        }
                        catch { }

                        // Walks the new text line by line; a line with no edit starting there is
                        // shown plain.
                        for (int i = 0; i < right.Length; i++)
                        {
                            var span = new HtmlGenericControl("span");
                            code.Controls.Add(span);

                            if (!edits.ContainsKey(i))
                            {
                                CUtil.Add(span, WUtil.HtmlEncode(right[i]) + Environment.NewLine);
                                continue;
                            }

                            var edit = edits[i];

                            switch (edit.Type)
                            {
                                case EditType.Change:
                                    {
                                        span.Attributes["class"] = "change";

                                        for (int j = 0; j < edit.Length; j++)
                                        {
                                            CUtil.Add(span, WUtil.HtmlEncode(right[i + j]) + Environment.NewLine);
                                        }

                                        i += edit.Length - 1;
                                        break;
                                    }
                                // A deletion has no lines in the new text, so it shows edit.Length
                                // old lines from StartA. It then removes the edit and steps i back
                                // so line i is shown on the next pass. For example, old a,b,c and
                                // new a,c give a delete with StartA = 1 and StartB = 1, so b is
                                // shown just before c.
                                case EditType.Delete:
                                    {
                                        span.Attributes["class"] = "delete";

                                        for (int j = 0; j < edit.Length; j++)
                                        {
                                            CUtil.Add(span, WUtil.HtmlEncode(left[edit.StartA + j]) + Environment.NewLine);
                                        }

                                        edits.Remove(i);
                                        i--;
                                        break;
                                    }
                                // An insertion is shown like a change: the new lines from i go
                                // into one span and i moves past them.
                                case EditType.Insert:
                                    {
                                        span.Attributes["class"] = "insert";

                                        for (int j = 0; j < edit.Length; j++)
                                        {
                                            CUtil.Add(span, WUtil.HtmlEncode(right[i + j]) + Environment.NewLine);
                                        }

                                        i += edit.Length - 1;
                                        break;
                                    }
                                default:
                                    break;
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Declares to the base page the single secured task this page performs.
        /// </summary>
        protected override SecuredTask[] TasksPerformed
        {
            get
            {
                return new SecuredTask[] { SecuredTask.ConfigurationFiles_EditConfigurationFile };
            }
        }
    }
}
