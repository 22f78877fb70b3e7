/*
 * Shows a 13×13 status icon chosen from a status name at pre-render, unless an ImageUrl was set
 * explicitly.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Privobex.BuildMaster.Web.Controls
{
    public class ExecutionStatusImage : Image
    {
        #region Enums

        public enum ExecutionStatuses
        {
            Pending,
            Executing,
            Succeeded,
            Failed
        }

        #endregion

        #region Construction

        public ExecutionStatusImage()
        {
            this.Height = 13;
            this.Width = 13;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Defaults to Pending, the enum's zero value, so an unset Status shows the pending icon.
        /// </summary>
        private ExecutionStatuses _Status;

        #endregion

        #region Properties

        public string Status
        {
            get { return this._Status.ToString(); }
            // Enum.Parse is case-sensitive and throws for null or an unknown name; a numeric
            // string such as "7" parses to an undefined value.
            set { this._Status = (ExecutionStatuses)Enum.Parse(typeof(ExecutionStatuses), value); }
        }

        #endregion

        #region Methods

        protected override void OnPreRender(EventArgs e)
        {
            // An explicit ImageUrl always wins over the status-based choice.
            if (string.IsNullOrEmpty(this.ImageUrl))
            {
                this.ImageUrl = (this._Status == ExecutionStatuses.Pending)
                    ? "/Resources/Images/Status/blueMisc.gif"
                    : (this._Status == ExecutionStatuses.Executing)
                    ? "/Resources/Images/Status/loadingIndicator.gif"
                    : (this._Status == ExecutionStatuses.Succeeded)
                    ? "/Resources/Images/Status/greenCheck.gif"
                    : (this._Status == ExecutionStatuses.Failed)
                    ? "/Resources/Images/Status/redX.gif"
                    : "";
            }

            base.OnPreRender(e);
        }

        #endregion
    }
}
