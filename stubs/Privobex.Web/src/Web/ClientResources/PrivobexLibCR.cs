// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.ClientResources
{
    /// <summary>The library's catalogue of third-party scripts (jQuery and its plugins), each with its dependencies.</summary>
    public static class PrivobexLibCR
    {
        public static ClientResource jquery => new JavascriptResource("jQuery/jquery.min.js");
        public static ClientResource jquery_timepicker => new JavascriptResource("jQuery/jquery.timepicker/jquery.timepicker.min.js", jquery, new StylesheetResource("jQuery/jquery.timepicker/jquery.timepicker.css"));
        public static ClientResource jquery_cookie => new JavascriptResource("jQuery/jquery.cookie/jquery.cookie.js", jquery);
        public static ClientResource inedojq_comboselect => new JavascriptResource("jQuery/inedojq/inedojq_comboselect.js", jquery, select2.select2_js);

        /// <summary>The script generations pages declare they target.</summary>
        public static class Versions
        {
            public static readonly ResourceVersion jq152 = new ResourceVersion("jq152");
            public static readonly ResourceVersion jq161 = new ResourceVersion("jq161");
            public static readonly ResourceVersion jq171 = new ResourceVersion("jq171");
        }

        public static class jqui
        {
            public static ClientResource jquery_ui => new JavascriptResource("jQuery/jquery-ui/jquery-ui.min.js", jquery, new StylesheetResource("jQuery/jquery-ui/jquery-ui.min.css"));
            public static ClientResource jquery_ui_tabs => new JavascriptResource("jQuery/jquery-ui/jquery-ui.tabs.js", jquery_ui);
            public static ClientResource jquery_ui_progressbar => new JavascriptResource("jQuery/jquery-ui/jquery-ui.progressbar.js", jquery_ui);
        }

        public static class inedojq
        {
            public static ClientResource inedojq_frameddialog => new JavascriptResource("PrivobexLib/jQuery/inedojq/inedojq_frameddialog.js", jquery, jqui.jquery_ui);
        }

        public static class knockout
        {
            public static ClientResource knockout_js => new JavascriptResource("knockout/knockout.js");
        }

        public static class select2
        {
            public static ClientResource select2_js => new JavascriptResource("jQuery/select2/select2.min.js", jquery, new StylesheetResource("jQuery/select2/select2.css"));
        }
    }
}
