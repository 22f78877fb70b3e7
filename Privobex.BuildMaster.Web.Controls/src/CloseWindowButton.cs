/*
 * Provides a Cancel button that either closes the current dialog or window or reloads the parent
 * page, chosen on the client by the script set in OnInit.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls.ClientScripting;

namespace Privobex.BuildMaster.Web.Controls
{
    public class CloseWindowButton : Button
    {
        private bool _RefreshPage;

        public bool RefreshPage
        {
            get { return _RefreshPage; }
            set { _RefreshPage = value; }
        }

        protected override void OnInit( EventArgs e )
        {
            // RefreshPage must be set before OnInit runs, since the click script is chosen here;
            // the close branch ends with return false so that click causes no postback.
            if( _RefreshPage )
                this.OnClientClick = "parent.location.reload();";
            else
                this.OnClientClick = "if (parent.jQuery) {    if (parent.jQuery.fn.inedobm_frameddialog) {     parent.jQuery('iframe[name=\"' + window.name + '\"]').dialog('close').remove();  }} else { window.close(); } return false;";

            base.OnInit( e );
        }
        public CloseWindowButton()
        {
            this.Text = "Cancel";
            this.CssClass = "buttonMinor";
            this.Click += CloseWindowButton_Click;
        }

        private void CloseWindowButton_Click( object sender, EventArgs e )
        {
            // If a click does post back, the page output is replaced with a plain message and the
            // request ends.
            this.Page.Response.Clear();
            this.Page.Response.Write( "Action Complete. Please close this window." );
            this.Page.Response.End();
        }
    }
}
