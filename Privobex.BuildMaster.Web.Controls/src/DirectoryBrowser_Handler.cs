/*
 * Answers an asynchronous request from the directory browser with an HTML list of matching users
 * and groups. ProcessRequest reads the provider ID and display mode from the query string and the
 * search text from the form, creates the directory provider, filters its users and group names by
 * case-insensitive substring and writes one clickable div per match that calls selectItem with 'U'
 * or 'G' and the name.
 */
using System;
using System.Text;
using System.Web;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web;
using Privobex.BuildMaster.Extensibility.Providers.Directory;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// Asynchronous handler for some of the grunt work for the directory browser control.
    /// </summary>
    public class DirectoryBrowser_Handler : IHttpHandler
    {
        private int providerId;
        private DirectoryBrowser.DisplayModes displayMode;
        private string searchQuery = "";
        public void ProcessRequest( HttpContext context )
        {
            // A missing or non-numeric providerId ends the request with ArgumentException.
            if( !int.TryParse( context.Request.QueryString[ "providerId" ], out providerId ) )
                throw new ArgumentException( "providerId" );

            searchQuery = context.Request.Form[ "txtSearchQuery" ].ToLower();
            // The mode must match a DisplayModes name exactly, case included, or Enum.Parse
            // throws.
            displayMode = (DirectoryBrowser.DisplayModes)Enum.Parse( typeof( DirectoryBrowser.DisplayModes ), context.Request.QueryString[ "displayMode" ] );

            // Browsing
            DirectoryProviderBase provider = (DirectoryProviderBase)Util.Providers.CreateProviderFromId( providerId );
            StringBuilder result = new StringBuilder();
            // Users are listed in every mode but Groups and groups in every mode but Users, so any
            // other mode lists both, users first.
            if( displayMode != DirectoryBrowser.DisplayModes.Groups )
            {
                // First list users
                UserInfo[] users = provider.GetAllUsers();
                foreach( UserInfo u in users )
                {
                    // An empty search string matches every entry, since any string contains the
                    // empty string.
                    if( u.UserName.ToLower().Contains( searchQuery )
                        || ( !String.IsNullOrEmpty( u.DisplayName ) && u.DisplayName.ToLower().Contains( searchQuery ) )
                        || ( !String.IsNullOrEmpty( u.EmailAddress ) && u.EmailAddress.ToLower().Contains( searchQuery ) )
                      )
                    {
                        StringBuilder display = new StringBuilder();
                        display.AppendFormat( "<b>{0}</b>", HttpUtility.HtmlEncode( u.UserName ) );
                        // The email is shown only when a display name is present too: an address
                        // with display name "Build" yields (&lt;address&gt; "Build"), an address
                        // alone adds nothing, and a display name alone adds ("Build").
                        if( !string.IsNullOrEmpty( u.EmailAddress ) )
                        {
                            if( !String.IsNullOrEmpty( u.DisplayName ) )
                                display.AppendFormat( " (&lt;{0}&gt; \"{1}\")", HttpUtility.HtmlEncode( u.EmailAddress ), HttpUtility.HtmlEncode( u.DisplayName ) );
                        }
                        else
                        {
                            if( !String.IsNullOrEmpty( u.DisplayName ) )
                                display.AppendFormat( " (\"{0}\")", HttpUtility.HtmlEncode( u.DisplayName ) );
                        }

                        // The name is JavaScript-escaped and then attribute-encoded for the
                        // onclick string, and only attribute-encoded for the id.
                        result.AppendFormat( "<div onclick=\"selectItem('U', '{0}');\" id=\"{1}\" style=\"cursor: pointer;\"><img src=\"{3}\" />&nbsp;{2}</div>", HttpUtility.HtmlAttributeEncode( CUtil.JavaScript.Escape( u.UserName ) ), HttpUtility.HtmlAttributeEncode( u.UserName ), display.ToString(), "/Resources/Images/Icons/principal-U.gif" );

                    }
                }
            }
            if( displayMode != DirectoryBrowser.DisplayModes.Users )
            {
                string[] groupNames = provider.GetAllGroupNames();
                foreach( string g in groupNames )
                {
                    if( g.ToLower().Contains( searchQuery ) )
                    {
                        result.AppendFormat( "<div onclick=\"selectItem('G', '{0}');\" id=\"{1}\" style=\"cursor: pointer;\"><img src=\"{2}\" />&nbsp;{1}</div>", HttpUtility.HtmlAttributeEncode( CUtil.JavaScript.Escape( g ) ), HttpUtility.HtmlEncode( g ), "/Resources/Images/Icons/principal-U.gif" ); 
                    }
                }
            }
            context.Response.Clear();
            context.Response.Write( result.ToString() );
            context.Response.End();
        }

        public bool IsReusable
        {
            // The fields hold state for a single request, so one instance must not serve more than
            // one request.
            get { return false; }
        }

    }
}
