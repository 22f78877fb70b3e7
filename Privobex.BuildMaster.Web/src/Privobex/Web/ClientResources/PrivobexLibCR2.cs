/*
 * Declares shared client resources, each a script or stylesheet path plus the resources it depends
 * on, so including one resource also brings in its prerequisites, with jquery at the root of most
 * chains. Most entries are property getters that build a new resource object on every read.
 * knockout_mapping, dp_formfield and dp_filter are static fields instead, created once when the
 * class initializes.
 */
using Privobex.Web.ClientResources;

namespace Privobex.Web.ClientResources
{
    public static class PrivobexLibCR2
    {
        /// <summary>
        /// Needs both jquery and jqui, and jqui itself depends on jquery, so the same base script
        /// is reached along two paths.
        /// </summary>
        public static IClientResource inedojq_frameddialog { get { return new JavascriptResource("jQuery/inedojq/inedojq_frameddialog.js", jquery, jqui); } }
        public static IClientResource inedojq_defaulter { get { return new JavascriptResource("jQuery/inedojq/inedojq_defaulter.js", jquery); } }
        public static IClientResource inedojq_comboselect { get { return new JavascriptResource("jQuery/inedojq/inedojq_comboselect.js", jquery, select2); } }
        public static IClientResource inedojq_actionhyperlink { get { return new JavascriptResource("jQuery/inedojq/inedojq_actionhyperlink.js", jquery); } }
        public static IClientResource inedojq_codeeditor { get { return new JavascriptResource("jQuery/inedojq/inedojq_codeeditor.js", jquery, ace); } }
        public static IClientResource inedojq_formfield { get { return new JavascriptResource("jQuery/inedojq/inedojq_formfield.js", jquery, jqui); } }
        public static IClientResource inedojq_initmodal { get { return new JavascriptResource("jQuery/inedojq/inedojq_initmodal.js", jquery); } }

        /// <summary>
        /// Has no dependencies, and most other entries here lead back to it.
        /// </summary>
        public static IClientResource jquery { get { return new JavascriptResource("jQuery/jquery-1.10.2.min.js"); } }
        /// <summary>
        /// The stylesheet is listed as a dependency of the script, so the timepicker CSS comes
        /// along whenever the script is included.
        /// </summary>
        public static IClientResource jquery_timepicker { get { return new JavascriptResource("jQuery/jquery.timepicker/1.2.7/jquery.timepicker.min.js", jquery, new StylesheetResource("jQuery/jquery.timepicker/1.2.7/jquery.timepicker.css")); } }
        public static IClientResource jquery_cookie { get { return new JavascriptResource("jQuery/jquery.cookie/1.3.1/jquery.cookie.js", jquery); } }
        /// <summary>
        /// Besides jquery, pulls in the three jQuery UI stylesheets, so any resource that depends
        /// on jqui gets the UI styling as well.
        /// </summary>
        public static IClientResource jqui { get { return new JavascriptResource("JQuery/jquery-ui-1.11.4/jquery-ui.min.js", jquery, new StylesheetResource("JQuery/jquery-ui-1.11.4/jquery-ui.min.css"), new StylesheetResource("JQuery/jquery-ui-1.11.4/jquery-ui.structure.min.css"), new StylesheetResource("JQuery/jquery-ui-1.11.4/jquery-ui.theme.min.css")); } }
        public static IClientResource select2 { get { return new JavascriptResource("jQuery/select2/select2.min.js", jquery, new StylesheetResource("jQuery/select2/select2.css")); } }
        /// <summary>
        /// Has no dependencies and sets CharSet to utf-8 on the script resource; inedojq_codeeditor
        /// above depends on it.
        /// </summary>
        public static IClientResource ace { get { return new JavascriptResource("ace/ace.js") { CharSet = "utf-8" }; } }

        public static IClientResource knockout { get { return new JavascriptResource("knockout/knockout-3.3.0.min.js"); } }
        /// <summary>
        /// As a static field it is built once. It must come before dp_formfield below, because
        /// static initializers run in textual order and dp_formfield's initializer reads DPC, then
        /// DP, which reads this field.
        /// </summary>
        public static IClientResource knockout_mapping = new JavascriptResource("/resources/scripts/knockout.mapping-2.4.1.js", knockout);
        /// <summary>
        /// DP needs jqui, which brings jquery and its stylesheets, and knockout_mapping, which
        /// brings knockout.
        /// </summary>
        public static IClientResource DP { get { return new JavascriptResource("/resources/scripts/DP.js", jqui, knockout_mapping); } }
        public static IClientResource DPC { get { return new JavascriptResource("/resources/scripts/DP.Component.js", DP); } }
        public static IClientResource dp_tagtextbox { get { return new JavascriptResource("/resources/scripts/dp-tagtextbox.js", DPC, select2); } }
        public static IClientResource dp_statusimg { get { return new JavascriptResource("/resources/scripts/dp-statusimg.js", DPC); } }
        public static IClientResource dp_formfield = new JavascriptResource("/resources/scripts/dp-formfield.js", DPC);
        public static IClientResource dp_filter = new JavascriptResource("/resources/scripts/dp-filter.js", DPC);
    }
}
