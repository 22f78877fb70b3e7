/*
 * Writes a release's name, or its number when no name can be found, optionally wrapped in a link
 * to the release overview page. The release record is either a DataRow or any object whose
 * Release_Number, Release_Name and Application_Id members are read through dynamic. Render reads
 * the application id and number lazily and shares them with the name lookup, which falls back to
 * the database when the record has no name. A link is written only when DisplayAsLink is true, the
 * application id is known, and the current user may manage releases for that application.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// Renders a release number as a link.
    /// </summary>
    public sealed class ReleaseNumber : Control
    {
        /// <summary>
        /// The record exactly as passed to the constructor; each accessor below checks for a
        /// DataRow first and otherwise uses dynamic member access.
        /// </summary>
        private object releaseInfo;

        public ReleaseNumber(object releaseTableRow)
        {
            if (releaseTableRow == null)
                throw new ArgumentNullException("releaseTableRow");

            this.releaseInfo = releaseTableRow;
            this.DisplayAsLink = true;
        }

        public bool DisplayAsLink { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            if (!this.Visible)
                return;

            var canLink = false;
            // Lazy makes each accessor run at most once, so the link check and the name lookup
            // share a single read of the record.
            var applicationId = new Lazy<int?>(this.GetApplicationId);
            var releaseNumber = new Lazy<string>(this.GetReleaseNumber);
            var releaseName = new Lazy<string>(() => this.GetReleaseName(releaseNumber.Value, applicationId.Value));

            if (this.DisplayAsLink)
            {
                if (applicationId.Value != null)
                {
                    if (WebUserContext.CanPerformTask(SecuredTask.Releases_Manage, null, applicationId.Value, null, null))
                        canLink = true;
                }
            }

            if (canLink)
            {
                // Building the link costs one more database call, which looks up the Release_Id
                // from the application id and release number.
                writer.AddAttribute(HtmlTextWriterAttribute.Href, Pages.Releases.ReleaseOverviewPage.BuildUrl(applicationId.Value.Value, DB.Context.Default.Releases_GetReleaseSlim(applicationId.Value.Value, releaseNumber.Value).Release_Id));
                writer.RenderBeginTag(HtmlTextWriterTag.A);
            }
            // A null or empty name falls back to the release number.
            writer.WriteEncodedText(!string.IsNullOrEmpty(releaseName.Value) ? releaseName.Value : releaseNumber.Value);
            if (canLink)
            {
                writer.RenderEndTag();
            }
        }
        private string GetReleaseNumber()
        {
            var row = this.releaseInfo as DataRow;
            if (row != null)
                return row["Release_Number"].ToString();

            // No catch here, so a record without a readable string Release_Number raises a runtime
            // binder error out of Render.
            dynamic info = this.releaseInfo;
            return (string)info.Release_Number;
        }
        private string GetReleaseName(string releaseNumber, int? applicationId = null)
        {
            var row = this.releaseInfo as DataRow;
            if (row != null)
            {
                try
                {
                    // The DataRow indexer throws ArgumentException when the column is absent; that
                    // case falls through to the database lookup. A DBNull value instead returns an
                    // empty string, and Render then shows the number.
                    return row["Release_Name"].ToString();
                }
                catch (ArgumentException)
                {
                }
            }
            else
            {
                dynamic info = this.releaseInfo;
                try
                {
                    // Any failure, such as a missing member or a non-string value, falls through
                    // to the database lookup.
                    return (string)info.Release_Name;
                }
                catch
                {
                }
            }

            // value not found within the record, so try fetching it from the database
            try
            {
                // Render passes its already-read id; a null argument triggers a fresh read from
                // the record.
                int? aid = applicationId ?? this.GetApplicationId();

                if (aid != null)
                {
                    // Only the first matching row is used, and any exception during the lookup
                    // leads to the empty-string result.
                    var release = StoredProcs.Releases_GetRelease(aid, releaseNumber).Execute().Releases_Extended.FirstOrDefault();
                    if (release != null)
                        return release.Release_Name;
                }
            }
            catch
            {
            }

            return string.Empty;
        }
        private int? GetApplicationId()
        {
            var row = this.releaseInfo as DataRow;
            if (row != null)
            {
                try
                {
                    // The "as int?" conversion yields null for DBNull or any non-int value, such
                    // as a long, and that disables the link.
                    return row["Application_Id"] as int?;
                }
                catch (ArgumentException)
                {
                    return null;
                }
            }

            dynamic info = this.releaseInfo;
            try
            {
                return info.Application_Id as int?;
            }
            catch
            {
                return null;
            }
        }
    }
}
