// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.ClientResources
{
    /// <summary>The library's catalogue of its own scripts and styles, each with its dependencies.</summary>
    public static class PrivobexLibWebCR
    {
        public static ClientResource jquery => PrivobexLibCR.jquery;
        public static ClientResource jqui_core => new JavascriptResource("jQuery/jquery-ui/jquery-ui.core.js", jquery);
        public static ClientResource jqui => PrivobexLibCR.jqui.jquery_ui;
        public static ClientResource knockout => PrivobexLibCR.knockout.knockout_js;
        public static ClientResource select2 => PrivobexLibCR.select2.select2_js;
        public static ClientResource ace => new JavascriptResource("ace/ace.js") { CharSet = "utf-8" };
        public static ClientResource AH => new JavascriptResource("PrivobexLib/scripts/ah.js", jquery);
        public static ClientResource CommonStyles => new StylesheetResource("styles/common.css");
        public static ClientResource ModalStyle => new StylesheetResource("styles/modal.css", CommonStyles);
        public static ClientResource NonmodalStyle => new StylesheetResource("styles/nonmodal.css", CommonStyles);
        public static ClientResource ah_koautocomplete => new JavascriptResource("scripts/ah-koautocomplete.js", knockout, jqui);
        public static ClientResource ah_kodragdrop => new JavascriptResource("scripts/ah-kodragdrop.js", knockout, jqui);
        public static ClientResource knockout_modal => new JavascriptResource("scripts/knockout-modal.js", knockout, inedojq_frameddialog);
        public static ClientResource dp_otterscripteditor => new JavascriptResource("scripts/dp-otterscripteditor.js", knockout, ace);
        public static ClientResource inedojq_actionhyperlink => new JavascriptResource("jQuery/inedojq/inedojq_actionhyperlink.js", jquery);
        public static ClientResource inedojq_frameddialog => PrivobexLibCR.inedojq.inedojq_frameddialog;
        public static ClientResource inedojq_initmodal => new JavascriptResource("jQuery/inedojq/inedojq_initmodal.js", jquery);
    }
}
