/*
 * Builds descriptors for the site's client-side script and stylesheet files, each naming the
 * resources that must load before it. Every getter constructs a new JavascriptResource on each
 * access, passing the file path first and then its dependencies, which may be shared library
 * resources or other members here. Several file and source-control browser scripts depend on
 * jstree, which in turn pulls in jQuery UI and its theme stylesheet, so requesting any of them
 * brings the whole chain into the page.
 */
using System.Runtime.CompilerServices;
using Privobex.Web;
using Privobex.Web.ClientResources;

namespace Privobex.BuildMaster.Web.Controls
{
    [Undisclosed]
    public static class ControlResources
    {
        public static ClientResource inedobm_modalize
        {
            get
            {
                // Needs jQuery and the jQuery UI core; SmallDeleteConfirmationButton includes this
                // resource before its inline script calls .dialog().
                return new JavascriptResource("/Resources/jQuery/inedobm/inedobm_modalize.js", PrivobexLibCR.jquery, PrivobexLibWebCR.jqui_core);
            }
        }
        public static ClientResource inedobm_jqbusy
        {
            get
            {
                // A stylesheet can be a dependency too: the busy indicator's CSS is wrapped in its
                // own StylesheetResource so it loads with the script.
                return new JavascriptResource("/Resources/jQuery/inedobm/inedobm_jqbusy.js", PrivobexLibCR.jquery, new StylesheetResource("/Resources/jQuery/inedobm/inedobm_jqbusy.css"));
            }
        }
        public static ClientResource inedobm_filetree
        {
            get
            {
                return new JavascriptResource("/Resources/jQuery/inedobm/inedobm_filetree.js", PrivobexLibCR.jquery, PrivobexLibWebCR.jqui_core, new StylesheetResource("/Resources/jQuery/inedobm/inedobm_filetree.css"));
            }
        }
        public static ClientResource inedobm_dirbrowse
        {
            get
            {
                return new JavascriptResource("/Resources/jQuery/inedobm/inedobm_dirbrowse.js", PrivobexLibCR.jquery, PrivobexLibWebCR.inedojq_frameddialog, new StylesheetResource("/Resources/jQuery/inedobm/inedobm_dirbrowse.css"));
            }
        }
        public static ClientResource inedobm_sortableex
        {
            get
            {
                return new JavascriptResource("/Resources/jQuery/inedobm/inedobm_sortableex.js", PrivobexLibCR.jquery, PrivobexLibWebCR.jqui_core);
            }
        }
        public static ClientResource inedobm_url
        {
            get
            {
                return new JavascriptResource("/Resources/jQuery/inedobm/inedobm_url.js", PrivobexLibCR.jquery);
            }
        }
        public static ClientResource DbProviderTypePicker
        {
            get
            {
                return new JavascriptResource("/Resources/jQuery/DbProviderTypePicker.js", PrivobexLibWebCR.select2);
            }
        }
        public static ClientResource jstree
        {
            get
            {
                // The library's folder appears only in this path; scmbrowser, filebrowser and the
                // three browser text-box and button scripts below all depend on this property, so
                // moving the library means changing only this path.
                return new JavascriptResource("/Resources/jstree-3.3.1/jstree.min.js", PrivobexLibWebCR.jqui, new StylesheetResource("/Resources/jstree-3.3.1/themes/default/style.min.css"));
            }
        }
        public static ClientResource scmbrowser
        {
            get
            {
                return new JavascriptResource("/Resources/AH/ko/scmbrowser.js", jstree);
            }
        }
        public static ClientResource ScmBrowserTextBox
        {
            get
            {
                return new JavascriptResource("/Resources/jQuery/ScmBrowserTextBox.js", jstree);
            }
        }
        public static ClientResource filebrowser
        {
            get
            {
                return new JavascriptResource("/Resources/AH/ko/filebrowser.js", jstree);
            }
        }
        public static ClientResource FileBrowserTextBox
        {
            get
            {
                return new JavascriptResource("/Resources/jQuery/FileBrowserTextBox.js", jstree);
            }
        }
        public static ClientResource ArtifactFileBrowserButton
        {
            get
            {
                return new JavascriptResource("/Resources/jQuery/ArtifactFileBrowserButton.js", jstree);
            }
        }
        public static ClientResource ko_select2
        {
            get
            {
                // Needs both Knockout and select2, unlike DbProviderTypePicker, which depends only
                // on select2.
                return new JavascriptResource("/Resources/AH/ko/select2.js", PrivobexLibWebCR.knockout, PrivobexLibWebCR.select2);
            }
        }
    }
}
