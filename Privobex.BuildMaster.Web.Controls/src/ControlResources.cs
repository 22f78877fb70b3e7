/*
 * Declares the script and stylesheet resources that controls in this namespace register with a
 * page. Each property builds the resource on every read, together with the resources it depends
 * on, so including one resource also brings in its prerequisites.
 */
using Privobex.Web.ClientResources;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>
    /// Each property builds a new resource with its dependencies, so the page can include
    /// prerequisite scripts and styles along with it.
    /// </summary>
    [Undisclosed]
    public static class ControlResources
    {
        /// <summary>
        /// Depends on jQuery and the jQuery UI core.
        /// </summary>
        public static ClientResource inedobm_modalize
        {
            get
            {
                return new JavascriptResource("/Resources/jQuery/inedobm/inedobm_modalize.js",
                    PrivobexLibCR.jquery,
                    PrivobexLibWebCR.jqui_core);
            }
        }
        /// <summary>
        /// Unlike the other properties, this one returns the library's own timepicker resource
        /// rather than building a new JavascriptResource around it.
        /// </summary>
        public static ClientResource jquery_timepicker
        {
            get
            {
                return PrivobexLibCR.jquery_timepicker;
            }
        }
        /// <summary>
        /// The busy-indicator script carries its own stylesheet as a dependency, so the page gets
        /// both together.
        /// </summary>
        public static ClientResource inedobm_jqbusy
        {
            get
            {
                return new JavascriptResource("/Resources/jQuery/inedobm/inedobm_jqbusy.js",
                    PrivobexLibCR.jquery,
                    new StylesheetResource("/Resources/jQuery/inedobm/inedobm_jqbusy.css"));
            }
        }
        /// <summary>
        /// Needs jQuery, the jQuery UI core and its own stylesheet.
        /// </summary>
        public static ClientResource inedobm_filetree
        {
            get
            {
                return new JavascriptResource("/Resources/jQuery/inedobm/inedobm_filetree.js",
                    PrivobexLibCR.jquery,
                    PrivobexLibWebCR.jqui_core,
                    new StylesheetResource("/Resources/jQuery/inedobm/inedobm_filetree.css"));
            }
        }
        /// <summary>
        /// Depends on the library's framed-dialog resource rather than jQuery UI directly, plus its
        /// own stylesheet.
        /// </summary>
        public static ClientResource inedobm_dirbrowse
        {
            get
            {
                return new JavascriptResource("/Resources/jQuery/inedobm/inedobm_dirbrowse.js",
                    PrivobexLibCR.jquery,
                    PrivobexLibWebCR.inedojq_frameddialog,
                    new StylesheetResource("/Resources/jQuery/inedobm/inedobm_dirbrowse.css"));
            }
        }
        /// <summary>
        /// Depends on jQuery and the jQuery UI core.
        /// </summary>
        public static ClientResource inedobm_sortableex
        {
            get
            {
                return new JavascriptResource("/Resources/jQuery/inedobm/inedobm_sortableex.js",
                    PrivobexLibCR.jquery,
                    PrivobexLibWebCR.jqui_core);
            }
        }
        public static ClientResource inedobm_actionserverpicker
        {
            get
            {
                // The server picker script relies on Select2.
                return new JavascriptResource("/Resources/jQuery/inedobm/inedobm_actionserverpicker.js",
                    PrivobexLibWebCR.select2);
            }
        }
        /// <summary>
        /// Registered by ActionProviderPicker only when the picker is visible, and it needs Select2
        /// loaded first.
        /// </summary>
        public static ClientResource inedobm_actionproviderpicker
        {
            get
            {
                return new JavascriptResource("/Resources/jQuery/inedobm/inedobm_actionproviderpicker.js",
                    PrivobexLibWebCR.select2);
            }
        }
        /// <summary>
        /// Only jQuery is required.
        /// </summary>
        public static ClientResource inedobm_url
        {
            get
            {
                return new JavascriptResource("/Resources/jQuery/inedobm/inedobm_url.js",
                    PrivobexLibCR.jquery);
            }
        }

        /// <summary>
        /// Kept under the jQuery folder rather than the inedobm folder, and it depends only on
        /// Select2.
        /// </summary>
        public static ClientResource DbProviderTypePicker
        {
            get
            {
                return new JavascriptResource("/Resources/jQuery/DbProviderTypePicker.js",
                    PrivobexLibWebCR.select2);
            }
        }

        /// <summary>
        /// Shared base for the browser resources below. The folder path includes the library's
        /// version, so moving the files means changing both paths here.
        /// </summary>
        public static ClientResource jstree
        {
            get
            {
                // jsTree is loaded with jQuery UI and its default theme stylesheet.
                return new JavascriptResource("/Resources/jstree-3.3.1/jstree.min.js",
                    PrivobexLibWebCR.jqui,
                    new StylesheetResource("/Resources/jstree-3.3.1/themes/default/style.min.css"));
            }
        }

        public static ClientResource scmbrowser
        {
            get
            {
                // The browser scripts below all depend on the jstree resource and so pull in its
                // script and stylesheet.
                return new JavascriptResource("/Resources/AH/ko/scmbrowser.js",
                    jstree);
            }
        }
        public static ClientResource ScmBrowserTextBox
        {
            get
            {
                return new JavascriptResource("/Resources/jQuery/ScmBrowserTextBox.js",
                    jstree);
            }
        }
        public static ClientResource filebrowser
        {
            get
            {
                return new JavascriptResource("/Resources/AH/ko/filebrowser.js",
                    jstree);
            }
        }
        public static ClientResource FileBrowserTextBox
        {
            get
            {
                return new JavascriptResource("/Resources/jQuery/FileBrowserTextBox.js",
                    jstree);
            }
        }
        public static ClientResource ArtifactFileBrowserButton
        {
            get
            {
                return new JavascriptResource("/Resources/jQuery/ArtifactFileBrowserButton.js",
                    jstree);
            }
        }

        public static ClientResource ko_select2
        {
            get
            {
                // Knockout binding for Select2, so both libraries are included first.
                return new JavascriptResource("/Resources/AH/ko/select2.js",
                    PrivobexLibWebCR.knockout,
                    PrivobexLibWebCR.select2);
            }
        }
    }
}
