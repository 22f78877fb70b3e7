/*
 * Declares two hidden, editor-invisible controls. SourceControlBrowser is a hidden field with no
 * members but the DisplayModes enum. SourceControlFileFolderPicker is marked obsolete as an error,
 * so any reference fails to compile; from one text box it renders either the source-control
 * browser script or the file-browser script. IsActuallyScmBrowser picks the branch in PostRender,
 * and the same test picks the client resource in GetClientResources, so the two stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Web.Configuration;
using Privobex.BuildMaster.Web.Controls.UserSettings;
using Privobex.BuildMaster.Web.Handlers;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ExtJs;

namespace Privobex.BuildMaster.Web.Controls
{
	[Undisclosed]
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class SourceControlBrowser : System.Web.UI.WebControls.HiddenField
	{
		public enum DisplayModes
		{
			FoldersAndFiles,	
			Folders
		}
	}

	[Undisclosed]
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	[Obsolete("This will be removed in BuildMaster 5.5. Use FileBrowserTextBox or ScmBrowserTextBox instead.", true)]
	public class SourceControlFileFolderPicker : Privobex.Web.Controls.ValidatingTextBox
	{
        [System.ComponentModel.Browsable(false)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public int ServerId { get; set; }
        public int? SourceControlProviderId { get; set; }
		public bool BindToActionSourceControlProvider { get; set; }

        /// <summary>
        /// True when bound to the action's provider picker or given a provider id; for example,
        /// BindToActionSourceControlProvider false with SourceControlProviderId 3 still takes the
        /// source-control branch.
        /// </summary>
        private bool IsActuallyScmBrowser => this.BindToActionSourceControlProvider ? true : this.SourceControlProviderId != null;

        public System.Web.UI.Control ControlWithServerId { get; set; }

		public SourceControlBrowser.DisplayModes DisplayMode { get; set; }

		public override IEnumerable<Privobex.Web.ClientResources.ClientResource> GetClientResources()
		{
			Privobex.Web.ClientResources.ClientResource resource = this.IsActuallyScmBrowser ? ControlResources.ScmBrowserTextBox : ControlResources.FileBrowserTextBox;
			return base.GetClientResources().Concat(new[] { resource });
		}

        protected override void PostRender(SlimHtmlTextWriter writer)
        {

			base.PostRender(writer);

			if (this.IsActuallyScmBrowser)
			{
				writer.Write("<script type=\"text/javascript\">");
				writer.Write("ScmBrowserTextBox.Initialize({");

				if (this.SourceControlProviderId != null)
				{
					writer.Write(string.Format("providerId: '{0}',", this.SourceControlProviderId));
				}
				if (this.BindToActionSourceControlProvider)
				{
					writer.Write("bindToElementId: 'bm-action-provider-picker',");
				}

				writer.Write(string.Format("elementId: '{0}'", ClientID));
				writer.Write("});");
				writer.Write("</script>");
			}
			else
			{
				writer.Write("<script type=\"text/javascript\">");
				writer.Write("FileBrowserTextBox.Initialize({");

				// An explicit ServerId is used only when it is positive and no ControlWithServerId
				// is set. Otherwise the given control's ClientID is bound, and with neither the
				// fixed bm-action-server-id element is bound, so ServerId 0 falls to that default.
				if (this.ServerId > 0 && this.ControlWithServerId == null)
				{
					writer.Write(string.Format("serverId: '{0}',", this.ServerId));
				}
				else if (this.ControlWithServerId != null)
				{
					writer.Write(string.Format("bindToElementId: '{0}',", this.ControlWithServerId.ClientID));
				}
				else
				{
					writer.Write("bindToElementId: 'bm-action-server-id',");
				}

				// FoldersAndFiles is the enum's first member and so the default, meaning
				// includeFiles is written unless DisplayMode is set to Folders.
				if (this.DisplayMode == SourceControlBrowser.DisplayModes.FoldersAndFiles)
				{
					writer.Write("includeFiles: true,");
				}

				writer.Write(string.Format("elementId: '{0}'", ClientID));
				writer.Write("});");
				writer.Write("</script>");
			}
        }
	}
}
