/*
 * Builds, entirely in static field initializers, a catalogue of script and stylesheet resources,
 * each with an application-relative path, the ClientScriptVersion values it is marked compatible
 * with and, for DependentClientResource entries, the resources it needs. Three nested classes each
 * hold one per-version graph rooted at its own jquery entry, and a fourth groups a separate script
 * set under one entry that has only dependencies. Outer VersionMappedClientResource fields pair
 * one name with a concrete per-version entry for each listed version. C# runs static initializers
 * in textual order within each class, so a resource must sit above every field that lists it.
 */
using System.Web;
using System.Web.UI;

using Privobex.Web.ClientResources;

namespace Privobex.BuildMaster.Web.Controls.ClientScripting
{
    /// <summary>
    /// Being static, this class is never instantiated. Each nested class is a separate type whose
    /// static fields are initialized on their own. When an outer initializer reads a nested field,
    /// such as jq123.jqmodal in the version maps below, that nested graph is built no later than
    /// that read.
    /// </summary>
    public static class ClientScripts
    {
        /// <summary>
        /// Resource graph for ClientScriptVersion.jq123. Every entry here lists only jq123 in
        /// CompatibleVersions, and every path sits under ~/Resources/Scripts/jQuery/. Unlike the
        /// two later groups, it has no shared theme or dialog stylesheet fields; each plugin
        /// carries its own stylesheet inline.
        /// </summary>
        public static class jq123
        {
            /// <summary>
            /// Root of this group. It has no dependencies, and every DependentClientResource in
            /// jq123 lists it first. CompatibleVersions = { ... } does not assign a new collection:
            /// it calls Add on the collection the property already returns, so that property must
            /// be non-null before this initializer runs. If this field is moved below a field that
            /// lists it, that field would add null, because initializers run top to bottom.
            /// </summary>
            public static ClientResource jquery = new JavaScriptResource
            {
                ResourcePath = "~/Resources/Scripts/jQuery/jquery-1.2.3.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq123 }
            };
            /// <summary>
            /// Four dependencies: the group root plus three resources created inline (one
            /// stylesheet, two scripts). Those inline objects are reachable only through this list,
            /// so no other field can share them. The outer inedobm_modalize and
            /// inedobm_frameddialog both map jq123 to this same instance.
            /// </summary>
            public static ClientResource jqmodal = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/Scripts/jQuery/jqModal/jqModal.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq123 },
                Dependencies =
                {
                    jquery,
                    new StylesheetResource
                    {
                        ResourcePath = "~/Resources/Scripts/jQuery/jqModal/jqModal.css",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq123 }
                    },
                    new JavaScriptResource
                    {
                        ResourcePath = "~/Resources/Scripts/jQuery/jqModal/jqmframe.js",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq123 }
                    },
                    new JavaScriptResource
                    {
                        ResourcePath = "~/Resources/Scripts/jQuery/jqModal/jqmodalize.js",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq123 }
                    },
                },
            };
            /// <summary>
            /// Carries its own stylesheet inline. The jq152 and jq161 date pickers instead share
            /// their group's jquery_theme. The outer jquery_ui_datepicker maps jq123 to this field
            /// even though the name differs from the jquery_ui_datepicker fields in the other
            /// groups.
            /// </summary>
            public static ClientResource ui_datepicker = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/Scripts/jQuery/ui/ui.datepicker.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq123 },
                Dependencies =
                {
                    jquery,
                    new StylesheetResource
                    {
                        ResourcePath = "~/Resources/Scripts/jQuery/ui/ui.datepicker.css",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq123 }
                    },
                },
            };
            /// <summary>
            /// Same file name as the jq152 and jq161 defaulter entries, but read from
            /// ~/Resources/Scripts/jQuery/inedobm/ rather than ~/Resources/jQuery/inedobm/. Its
            /// only dependency is the jq123 root.
            /// </summary>
            public static ClientResource inedobm_defaulter = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/Scripts/jQuery/inedobm/inedobm_defaulter.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq123 },
                Dependencies = { jquery },
            };
            /// <summary>
            /// Besides the root, lists three inline resources: two helper scripts and the plugin
            /// stylesheet. The jq161 cluetip entry uses a different, versioned file and lists only
            /// its stylesheet besides jquery.
            /// </summary>
            public static ClientResource cluetip = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/Scripts/jQuery/cluetip/jquery.cluetip.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq123 },
                Dependencies =
                {
                    jquery,
                    new JavaScriptResource
                    {
                        ResourcePath = "~/Resources/Scripts/jQuery/jquery.dimensions.js",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq123 }
                    },
                    new JavaScriptResource
                    {
                        ResourcePath = "~/Resources/Scripts/jQuery/cluetip/jquery.hoverIntent.js",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq123 }
                    },
                    new StylesheetResource
                    {
                        ResourcePath = "~/Resources/Scripts/jQuery/cluetip/jquery.cluetip.css",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq123 }
                    },
                },
            };
            /// <summary>
            /// jq161.scrollTo points at this exact path but is a separate instance, tagged jq161
            /// and depending on jq161.jquery. Changing the path here does not change that entry.
            /// </summary>
            public static ClientResource scrollTo = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/Scripts/jQuery/scrollTo/jquery.scrollTo.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq123 },
                Dependencies = { jquery },
            };
            /// <summary>
            /// The outer inedobm_jqbusy maps jq123 to this entry, whose name differs. The other two
            /// versions use inedobm_jqbusy.js with a matching inedobm_jqbusy.css instead.
            /// </summary>
            public static ClientResource jqbusy = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/Scripts/jQuery/jqbusy/jqbusy.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq123 },
                Dependencies =
                {
                    jquery,
                    new StylesheetResource
                    {
                        ResourcePath = "~/Resources/Scripts/jQuery/jqbusy/jqbusy.css",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq123 }
                    },
                },
            };
        }
        /// <summary>
        /// Resource graph for ClientScriptVersion.jq152, with paths under ~/Resources/jQuery/. The
        /// UI library is split into per-module files under jquery.ui-1.8.11 and wired together by
        /// Dependencies. The shared stylesheets jquery_theme and jquery_dialog_fix are fields
        /// rather than inline objects, so several modules reference one instance of each.
        /// </summary>
        public static class jq152
        {
            /// <summary>
            /// Root of this group with no dependencies. Every DependentClientResource in jq152
            /// lists it first, so it must stay the first field of the class.
            /// </summary>
            public static ClientResource jquery = new JavaScriptResource
            {
                ResourcePath = "~/Resources/jQuery/jquery-1.5.2.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 }
            };
            /// <summary>
            /// A stylesheet with no dependencies. It is listed directly by resizable, selectable,
            /// accordion, autocomplete, button, dialog, slider, tabs, datepicker and progressbar,
            /// so any of them brings in this single theme instance. draggable, droppable, mouse and
            /// sortable do not list it.
            /// </summary>
            public static ClientResource jquery_theme = new StylesheetResource
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/css/jquery-ui-1.8.11.custom.css",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 }
            };
            /// <summary>
            /// Listed only by inedobm_frameddialog in this group, not by jquery_ui_dialog. A page
            /// that asks only for jquery_ui_dialog does not receive this stylesheet through that
            /// entry.
            /// </summary>
            public static ClientResource jquery_dialog_fix = new StylesheetResource
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11.dialog-fix.css",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 }
            };
            /// <summary>
            /// The base UI module, depending only on the root. jquery_ui_widget below has the same
            /// single dependency, and most modules after them list both.
            /// </summary>
            public static ClientResource jquery_ui_core = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.core.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery },
            };
            public static ClientResource jquery_ui_widget = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.widget.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery },
            };
            /// <summary>
            /// Reads jquery_ui_core and jquery_ui_widget, so it has to be declared after both.
            /// Example: draggable lists jquery, core, widget and mouse, and mouse in turn lists
            /// jquery, core and widget. The graph therefore holds repeated references to the same
            /// three instances, not copies.
            /// </summary>
            public static ClientResource jquery_ui_mouse = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.mouse.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget },
            };
            /// <summary>
            /// Needs only the root. In this group only autocomplete and dialog list it.
            /// </summary>
            public static ClientResource jquery_ui_position = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.position.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery },
            };
            /// <summary>
            /// Lists the whole chain it needs (jquery, core, widget, mouse) explicitly instead of
            /// relying on mouse's own list. Droppable, dialog and the deployment-plan entry in the
            /// jq161 group build on it.
            /// </summary>
            public static ClientResource jquery_ui_draggable = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.draggable.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_ui_mouse },
            };
            /// <summary>
            /// The largest list among the interaction modules, with five entries. It adds draggable
            /// on top of the four entries draggable itself lists, so it must be declared after
            /// draggable.
            /// </summary>
            public static ClientResource jquery_ui_droppable = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.droppable.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_ui_mouse, jquery_ui_draggable },
            };
            /// <summary>
            /// Unlike draggable and sortable, resizable also lists jquery_theme. Dialog lists both
            /// resizable and the theme, so the theme is reached directly and again through
            /// resizable.
            /// </summary>
            public static ClientResource jquery_ui_resizable = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.resizable.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_ui_mouse, jquery_theme },
            };
            public static ClientResource jquery_ui_selectable = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.selectable.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_ui_mouse, jquery_theme },
            };
            /// <summary>
            /// Four dependencies and no theme. The inedobm_sortableex entry at the end of this
            /// group builds on it, and the outer jquery_ui_sortable maps jq152 here.
            /// </summary>
            public static ClientResource jquery_ui_sortable = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.sortable.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_ui_mouse },
            };
            /// <summary>
            /// Lists theme but not mouse: jquery, core, widget and jquery_theme. Button, tabs and
            /// progressbar use the same four.
            /// </summary>
            public static ClientResource jquery_ui_accordion = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.accordion.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_theme },
            };
            /// <summary>
            /// Adds jquery_ui_position to the core, widget and theme set. It is the only module
            /// besides dialog that needs position here.
            /// </summary>
            public static ClientResource jquery_ui_autocomplete = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.autocomplete.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_ui_position, jquery_theme },
            };
            public static ClientResource jquery_ui_button = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.button.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_theme },
            };
            /// <summary>
            /// Eight direct entries, the largest list in this group. Everything that draggable,
            /// resizable and mouse need is already among these eight, so the reachable set is
            /// exactly these eight plus dialog. It must follow all of them, and
            /// inedobm_frameddialog, inedobm_modalize and inedobm_filetree, declared later, all
            /// depend on it.
            /// </summary>
            public static ClientResource jquery_ui_dialog = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.dialog.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies =
                {
                    jquery,
                    jquery_ui_core,
                    jquery_ui_widget,
                    jquery_ui_mouse,
                    jquery_ui_draggable,
                    jquery_ui_position,
                    jquery_ui_resizable,
                    jquery_theme
                },
            };
            /// <summary>
            /// Same five dependencies as selectable: jquery, core, widget, mouse and the theme.
            /// </summary>
            public static ClientResource jquery_ui_slider = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.slider.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_ui_mouse, jquery_theme },
            };
            /// <summary>
            /// In jq152, tabs lists no cookie script. The jq161 tabs entry adds jquery_cookie to
            /// the same four dependencies.
            /// </summary>
            public static ClientResource jquery_ui_tabs = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.tabs.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_theme },
            };
            /// <summary>
            /// Lists only jquery, core and theme, with no widget or mouse. It is the target of the
            /// outer jquery_ui_datepicker for this version.
            /// </summary>
            public static ClientResource jquery_ui_datepicker = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.datepicker.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_ui_core, jquery_theme },
            };
            public static ClientResource jquery_ui_progressbar = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.progressbar.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_theme },
            };
            /// <summary>
            /// Root of the effects family, depending only on jquery. Each jquery_effects_* entry
            /// below lists jquery and this field, so it must be declared before all of them.
            /// </summary>
            public static ClientResource jquery_effects_core = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.core.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery },
            };
            /// <summary>
            /// The outer jquery_effects_blind maps jq152 here. Through that outer field,
            /// wijmo_wijinputcore reaches this entry and, by way of it, effects_core and the jq152
            /// root.
            /// </summary>
            public static ClientResource jquery_effects_blind = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.blind.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_bounce = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.bounce.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_clip = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.clip.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_drop = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.drop.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_explode = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.explode.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_fade = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.fade.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_fold = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.fold.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_highlight = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.highlight.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_pulsate = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.pulsate.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_scale = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.scale.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_shake = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.shake.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_slide = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.slide.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_transfer = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.transfer.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_effects_core },
            };
            /// <summary>
            /// Its stylesheet is created inline here. jq161.jqueryfiletree creates a second,
            /// separate StylesheetResource for the same css path.
            /// </summary>
            public static ClientResource jqueryfiletree = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jqueryFileTree-1.01/jqueryFileTree.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies =
                {
                    jquery,
                    new StylesheetResource
                    {
                        ResourcePath = "~/Resources/jQuery/jqueryFileTree-1.01/jqueryFileTree.css",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 }
                    },
                },
            };
            /// <summary>
            /// Same path as jq161.inedobm_defaulter but a separate instance, tagged jq152 and
            /// depending on jq152.jquery.
            /// </summary>
            public static ClientResource inedobm_defaulter = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/inedobm/inedobm_defaulter.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery },
            };
            /// <summary>
            /// The script and its own inline stylesheet. The outer inedobm_jqbusy maps jq152 here.
            /// </summary>
            public static ClientResource inedobm_jqbusy = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/inedobm/inedobm_jqbusy.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies =
                {
                    jquery,
                    new StylesheetResource
                    {
                        ResourcePath = "~/Resources/jQuery/inedobm/inedobm_jqbusy.css",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 }
                    },
                },
            };
            /// <summary>
            /// Depends on dialog plus jquery_dialog_fix, so it is the entry in this group that
            /// brings in the dialog fix stylesheet. Through dialog, it reaches core, widget, mouse,
            /// draggable, position, resizable and the theme, for ten reachable resources in all.
            /// </summary>
            public static ClientResource inedobm_frameddialog = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/inedobm/inedobm_frameddialog.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_ui_dialog, jquery_dialog_fix },
            };
            /// <summary>
            /// Needs dialog but, unlike inedobm_frameddialog, not jquery_dialog_fix. For jq123 the
            /// outer inedobm_modalize maps to jqmodal instead.
            /// </summary>
            public static ClientResource inedobm_modalize = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/inedobm/inedobm_modalize.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_ui_dialog },
            };
            /// <summary>
            /// Lists dialog and its own inline stylesheet. It is declared after dialog because its
            /// initializer reads that field.
            /// </summary>
            public static ClientResource inedobm_filetree = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/inedobm/inedobm_filetree.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies =
                {
                    jquery,
                    jquery_ui_dialog,
                    new StylesheetResource
                    {
                        ResourcePath = "~/Resources/jQuery/inedobm/inedobm_filetree.css",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 }
                    },
                },
            };
            /// <summary>
            /// The script plus an inline stylesheet. It must stay above inedobm_dirbrowse, which
            /// lists it.
            /// </summary>
            public static ClientResource inedobm_inlineselect = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/inedobm/inedobm_inlineselect.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies =
                {
                    jquery,
                    new StylesheetResource
                    {
                        ResourcePath = "~/Resources/jQuery/inedobm/inedobm_inlineselect.css",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 }
                    },
                },
            };
            /// <summary>
            /// Worked count of what it reaches: jquery, inlineselect and its css, frameddialog,
            /// dialog, dialog_fix, core, widget, mouse, draggable, position, resizable, theme, and
            /// its own css. That is 14 distinct resources besides itself.
            /// </summary>
            public static ClientResource inedobm_dirbrowse = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/inedobm/inedobm_dirbrowse.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies =
                {
                    jquery,
                    inedobm_inlineselect,
                    inedobm_frameddialog,
                    new StylesheetResource
                    {
                        ResourcePath = "~/Resources/jQuery/inedobm/inedobm_dirbrowse.css",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 }
                    },
                },
            };
            /// <summary>
            /// Depends on sortable, which brings core, widget and mouse along. The outer
            /// inedobm_sortableex maps jq152 here.
            /// </summary>
            public static ClientResource inedobm_sortableex = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/inedobm/inedobm_sortableex.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq152 },
                Dependencies = { jquery, jquery_ui_sortable },
            };
        }
        /// <summary>
        /// Resource graph for ClientScriptVersion.jq161. It mirrors jq152 entry for entry, with the
        /// same jquery.ui-1.8.11 and inedobm paths but its own instances tagged jq161. It differs
        /// in the root script, an added jquery_cookie, the cookie dependency on tabs, and further
        /// entries at the end. Each group holds its own path strings, so editing a path in one
        /// group leaves the other untouched.
        /// </summary>
        public static class jq161
        {
            /// <summary>
            /// Root of this group, with no dependencies. Every DependentClientResource in jq161
            /// lists it first.
            /// </summary>
            public static ClientResource jquery = new JavaScriptResource
            {
                ResourcePath = "~/Resources/jQuery/jquery-1.6.1.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 }
            };
            /// <summary>
            /// Same stylesheet path as jq152.jquery_theme, but a distinct instance tagged jq161.
            /// The same modules as in jq152 list it, with tabs differing only by its extra cookie
            /// dependency.
            /// </summary>
            public static ClientResource jquery_theme = new StylesheetResource
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/css/jquery-ui-1.8.11.custom.css",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 }
            };
            /// <summary>
            /// As in jq152, only inedobm_frameddialog in this group lists this stylesheet.
            /// </summary>
            public static ClientResource jquery_dialog_fix = new StylesheetResource
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11.dialog-fix.css",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 }
            };
            /// <summary>
            /// A plain script with no dependencies, stored under the jquery.ui-1.8.11 directory.
            /// Within this group, only jquery_ui_tabs lists it directly. It must stay above tabs.
            /// </summary>
            public static ClientResource jquery_cookie = new JavaScriptResource
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.cookie.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 }
            };
            /// <summary>
            /// Base UI module for jq161, depending only on the root. The outer jquery_ui_core maps
            /// jq161 here.
            /// </summary>
            public static ClientResource jquery_ui_core = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.core.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery },
            };
            public static ClientResource jquery_ui_widget = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.widget.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery },
            };
            /// <summary>
            /// Declared after core and widget because it reads both. Draggable, droppable,
            /// resizable, selectable, sortable and slider list it.
            /// </summary>
            public static ClientResource jquery_ui_mouse = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.mouse.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget },
            };
            public static ClientResource jquery_ui_position = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.position.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery },
            };
            public static ClientResource jquery_ui_draggable = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.draggable.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_ui_mouse },
            };
            public static ClientResource jquery_ui_droppable = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.droppable.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_ui_mouse, jquery_ui_draggable },
            };
            /// <summary>
            /// Also lists the theme, so dialog reaches jquery_theme both directly and through this
            /// entry.
            /// </summary>
            public static ClientResource jquery_ui_resizable = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.resizable.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_ui_mouse, jquery_theme },
            };
            public static ClientResource jquery_ui_selectable = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.selectable.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_ui_mouse, jquery_theme },
            };
            public static ClientResource jquery_ui_sortable = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.sortable.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_ui_mouse },
            };
            public static ClientResource jquery_ui_accordion = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.accordion.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_theme },
            };
            public static ClientResource jquery_ui_autocomplete = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.autocomplete.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_ui_position, jquery_theme },
            };
            public static ClientResource jquery_ui_button = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.button.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_theme },
            };
            /// <summary>
            /// Same eight direct dependencies as the jq152 dialog. inedobm_frameddialog,
            /// inedobm_modalize and inedobm_filetree below depend on it.
            /// </summary>
            public static ClientResource jquery_ui_dialog = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.dialog.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies =
                {
                    jquery,
                    jquery_ui_core,
                    jquery_ui_widget,
                    jquery_ui_mouse,
                    jquery_ui_draggable,
                    jquery_ui_position,
                    jquery_ui_resizable,
                    jquery_theme
                },
            };
            public static ClientResource jquery_ui_slider = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.slider.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_ui_mouse, jquery_theme },
            };
            /// <summary>
            /// Five dependencies, with jquery_cookie between core and widget. It is the one module
            /// whose list differs from its jq152 counterpart. Through
            /// inedobm_tabbeddeploymentplans, the cookie script also reaches that entry.
            /// </summary>
            public static ClientResource jquery_ui_tabs = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.tabs.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_ui_core, jquery_cookie, jquery_ui_widget, jquery_theme },
            };
            /// <summary>
            /// Like the jq152 date picker, it lists only jquery, core and the theme.
            /// </summary>
            public static ClientResource jquery_ui_datepicker = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.datepicker.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_ui_core, jquery_theme },
            };
            public static ClientResource jquery_ui_progressbar = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.ui.progressbar.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_ui_core, jquery_ui_widget, jquery_theme },
            };
            /// <summary>
            /// Effects root for jq161, depending only on the root. Each jquery_effects_* entry
            /// after it lists jquery and this field.
            /// </summary>
            public static ClientResource jquery_effects_core = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.core.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery },
            };
            /// <summary>
            /// The outer jquery_effects_blind maps jq161 here, which is how wijmo_wijinputcore
            /// reaches a jq161 effect.
            /// </summary>
            public static ClientResource jquery_effects_blind = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.blind.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_bounce = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.bounce.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_clip = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.clip.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_drop = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.drop.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_explode = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.explode.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_fade = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.fade.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_fold = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.fold.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_highlight = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.highlight.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_pulsate = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.pulsate.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_scale = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.scale.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_shake = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.shake.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_slide = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.slide.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_effects_core },
            };
            public static ClientResource jquery_effects_transfer = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jquery.ui-1.8.11/jquery.effects.transfer.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_effects_core },
            };
            /// <summary>
            /// A second inline instance of the jqueryFileTree stylesheet, independent of the one in
            /// jq152.
            /// </summary>
            public static ClientResource jqueryfiletree = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/jqueryFileTree-1.01/jqueryFileTree.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies =
                {
                    jquery,
                    new StylesheetResource
                    {
                        ResourcePath = "~/Resources/jQuery/jqueryFileTree-1.01/jqueryFileTree.css",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 }
                    },
                },
            };
            public static ClientResource inedobm_defaulter = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/inedobm/inedobm_defaulter.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery },
            };
            /// <summary>
            /// The script plus an inline stylesheet at the same path as the jq152 entry. The outer
            /// inedobm_jqbusy maps jq161 here.
            /// </summary>
            public static ClientResource inedobm_jqbusy = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/inedobm/inedobm_jqbusy.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies =
                {
                    jquery,
                    new StylesheetResource
                    {
                        ResourcePath = "~/Resources/jQuery/inedobm/inedobm_jqbusy.css",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 }
                    },
                },
            };
            /// <summary>
            /// Dialog plus jquery_dialog_fix, giving the same ten reachable resources as the jq152
            /// counterpart. inedobm_dirbrowse below lists it.
            /// </summary>
            public static ClientResource inedobm_frameddialog = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/inedobm/inedobm_frameddialog.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_ui_dialog, jquery_dialog_fix },
            };
            public static ClientResource inedobm_modalize = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/inedobm/inedobm_modalize.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_ui_dialog },
            };
            public static ClientResource inedobm_filetree = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/inedobm/inedobm_filetree.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies =
                {
                    jquery,
                    jquery_ui_dialog,
                    new StylesheetResource
                    {
                        ResourcePath = "~/Resources/jQuery/inedobm/inedobm_filetree.css",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 }
                    },
                },
            };
            /// <summary>
            /// Must stay above inedobm_dirbrowse, whose initializer reads this field.
            /// </summary>
            public static ClientResource inedobm_inlineselect = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/inedobm/inedobm_inlineselect.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies =
                {
                    jquery,
                    new StylesheetResource
                    {
                        ResourcePath = "~/Resources/jQuery/inedobm/inedobm_inlineselect.css",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 }
                    },
                },
            };
            /// <summary>
            /// Same shape as the jq152 entry. It reaches 14 distinct resources besides itself, all
            /// of them jq161 instances.
            /// </summary>
            public static ClientResource inedobm_dirbrowse = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/inedobm/inedobm_dirbrowse.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies =
                {
                    jquery,
                    inedobm_inlineselect,
                    inedobm_frameddialog,
                    new StylesheetResource
                    {
                        ResourcePath = "~/Resources/jQuery/inedobm/inedobm_dirbrowse.css",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 }
                    },
                },
            };
            /// <summary>
            /// Reaches core, widget and mouse through sortable. The outer inedobm_sortableex maps
            /// jq161 here.
            /// </summary>
            public static ClientResource inedobm_sortableex = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/inedobm/inedobm_sortableex.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery, jquery_ui_sortable },
            };
            /// <summary>
            /// Declared only in this group, and its only dependency is the jq161 root. The outer
            /// inedobm_actionhyperlink therefore has a single map entry.
            /// </summary>
            public static ClientResource inedobm_actionhyperlink = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/inedobm/inedobm_actionhyperlink.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies =
                {
                    jquery,
                },
            };
            /// <summary>
            /// Declared only in this group. Worked reach: tabs brings core, cookie, widget and
            /// theme; sortable adds mouse; droppable repeats draggable. The distinct set is jquery,
            /// tabs, sortable, draggable, droppable, core, cookie, widget, theme and mouse, which
            /// is 10 resources besides itself.
            /// </summary>
            public static ClientResource inedobm_tabbeddeploymentplans = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/inedobm/inedobm_tabbeddeploymentplans.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies =
                {
                    jquery,
                    jquery_ui_tabs,
                    jquery_ui_sortable,
                    jquery_ui_draggable,
                    jquery_ui_droppable,
                },
            };
            /// <summary>
            /// Depends on button, which brings core, widget and the theme. It exists only in this
            /// group, so the outer inedobm_splitbutton maps only jq161.
            /// </summary>
            public static ClientResource inedobm_splitbutton = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/jQuery/inedobm/inedobm_splitbutton.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies =
                {
                    jquery,
                    jquery_ui_button
                }
            };
            /// <summary>
            /// Same path as jq123.scrollTo under ~/Resources/Scripts/jQuery/, but a separate
            /// instance tagged jq161 and depending on this group's root.
            /// </summary>
            public static ClientResource scrollTo = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/Scripts/jQuery/scrollTo/jquery.scrollTo.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies = { jquery },
            };
            /// <summary>
            /// Uses the versioned 1.2.5 script and stylesheet. Unlike jq123.cluetip, it lists no
            /// extra helper scripts, only jquery and the stylesheet.
            /// </summary>
            public static ClientResource cluetip = new DependentClientResource<JavaScriptResource>
            {
                ResourcePath = "~/Resources/Scripts/jQuery/cluetip/jquery.cluetip-1.2.5.min.js",
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                Dependencies =
                {
                    jquery,
                    new StylesheetResource
                    {
                        ResourcePath = "~/Resources/Scripts/jQuery/cluetip/jquery.cluetip-1.2.5.css",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.jq161 },
                    },
                },
            };
        }
        /// <summary>
        /// Version-neutral entry. Each ResourceVersionMap pairs one ClientScriptVersion with one
        /// concrete resource from the nested groups. For jq123, the paired resource is jqmodal,
        /// whose name differs. Reading jq123.jqmodal, jq152.inedobm_modalize and
        /// jq161.inedobm_modalize here causes all three nested groups to be initialized first.
        /// </summary>
        public static ClientResource inedobm_modalize = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq123, jq123.jqmodal),
                new ResourceVersionMap(ClientScriptVersion.jq152, jq152.inedobm_modalize),
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.inedobm_modalize),
            },
        };
        /// <summary>
        /// All three versions map to same-named fields. Each target depends only on its own group's
        /// root.
        /// </summary>
        public static ClientResource inedobm_defaulter = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq123, jq123.inedobm_defaulter),
                new ResourceVersionMap(ClientScriptVersion.jq152, jq152.inedobm_defaulter),
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.inedobm_defaulter),
            },
        };
        /// <summary>
        /// For jq123, maps to jqbusy. The jq152 and jq161 pairs point at the inedobm_jqbusy
        /// entries, each with its own stylesheet.
        /// </summary>
        public static ClientResource inedobm_jqbusy = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq123, jq123.jqbusy),
                new ResourceVersionMap(ClientScriptVersion.jq152, jq152.inedobm_jqbusy),
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.inedobm_jqbusy),
            },
        };
        /// <summary>
        /// The jq123 pair reuses jqmodal, the same instance inedobm_modalize maps to. For that
        /// version, both outer names pair with one object.
        /// </summary>
        public static ClientResource inedobm_frameddialog = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq123, jq123.jqmodal),
                new ResourceVersionMap(ClientScriptVersion.jq152, jq152.inedobm_frameddialog),
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.inedobm_frameddialog),
            },
        };
        /// <summary>
        /// A single pair, because only the jq161 group declares this resource.
        /// </summary>
        public static ClientResource inedobm_actionhyperlink = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.inedobm_actionhyperlink),
            },
        };
        /// <summary>
        /// For jq123, pairs with ui_datepicker, which carries its own stylesheet. For the other two
        /// versions, it pairs with jquery_ui_datepicker, which uses the shared theme.
        /// </summary>
        public static ClientResource jquery_ui_datepicker = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq123, jq123.ui_datepicker),
                new ResourceVersionMap(ClientScriptVersion.jq152, jq152.jquery_ui_datepicker),
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.jquery_ui_datepicker),
            },
        };
        /// <summary>
        /// No jq123 pair, since the jq123 group declares no sortable. inedobm_sortableex further
        /// down covers the same two versions.
        /// </summary>
        public static ClientResource jquery_ui_sortable = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq152, jq152.jquery_ui_sortable),
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.jquery_ui_sortable),
            },
        };
        /// <summary>
        /// The version-neutral UI core. wijmo_wijinputcore lists this outer field, not the nested
        /// ones, so it must stay above that entry.
        /// </summary>
        public static ClientResource jquery_ui_core = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq152, jq152.jquery_ui_core),
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.jquery_ui_core),
            },
        };
        /// <summary>
        /// Pairs jq152 and jq161 with their widget modules. wijmo_wijinputcore depends on it.
        /// </summary>
        public static ClientResource jquery_ui_widget = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq152, jq152.jquery_ui_widget),
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.jquery_ui_widget),
            },
        };
        /// <summary>
        /// Pairs jq152 and jq161 with their position modules. Listed by wijmo_wijinputcore.
        /// </summary>
        public static ClientResource jquery_ui_position = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq152, jq152.jquery_ui_position),
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.jquery_ui_position),
            },
        };
        /// <summary>
        /// Pairs jq152 and jq161 with their effects roots. wijmo_wijinputcore lists it alongside
        /// jquery_effects_blind.
        /// </summary>
        public static ClientResource jquery_effects_core = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq152, jq152.jquery_effects_core),
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.jquery_effects_core),
            },
        };
        public static ClientResource jquery_effects_blind = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq152, jq152.jquery_effects_blind),
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.jquery_effects_blind),
            },
        };
        /// <summary>
        /// Pairs each of the three versions with that group's root script. It is the only outer
        /// field that covers all three roots.
        /// </summary>
        public static ClientResource jquery = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq123, jq123.jquery),
                new ResourceVersionMap(ClientScriptVersion.jq152, jq152.jquery),
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.jquery),
            },
        };
        /// <summary>
        /// Two pairs. Each target reaches its group's dialog and everything dialog needs.
        /// </summary>
        public static ClientResource inedobm_filetree = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq152, jq152.inedobm_filetree),
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.inedobm_filetree),
            },
        };
        public static ClientResource inedobm_inlineselect = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq152, jq152.inedobm_inlineselect),
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.inedobm_inlineselect),
            },
        };
        /// <summary>
        /// Each paired entry reaches 14 resources within its own group, as traced in the nested
        /// classes.
        /// </summary>
        public static ClientResource inedobm_dirbrowse = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq152, jq152.inedobm_dirbrowse),
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.inedobm_dirbrowse),
            },
        };
        public static ClientResource inedobm_sortableex = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq152, jq152.inedobm_sortableex),
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.inedobm_sortableex),
            },
        };
        public static ClientResource cluetip = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq123, jq123.cluetip),
                new ResourceVersionMap(ClientScriptVersion.jq152, jq123.cluetip),
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.cluetip),
            },
        };
        public static ClientResource scrollTo = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq123, jq123.scrollTo),
                new ResourceVersionMap(ClientScriptVersion.jq152, jq123.scrollTo),
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.scrollTo),
            },
        };
        /// <summary>
        /// Only jq161 is paired, since the deployment-plan entry is declared in that group alone.
        /// </summary>
        public static ClientResource inedobm_tabbeddeploymentplans = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.inedobm_tabbeddeploymentplans),
            },
        };
        public static ClientResource inedobm_splitbutton = new VersionMappedClientResource
        {
            VersionMaps =
            {
                new ResourceVersionMap(ClientScriptVersion.jq161, jq161.inedobm_splitbutton),
            },
        };
        /// <summary>
        /// Not version-mapped: one instance lists both jq161 and jq152 as compatible. It sets Name,
        /// as do the other non-nested resources that follow, except inedobm_multilevelddl.
        /// wijmo_wijchartcore lists it.
        /// </summary>
        public static ClientResource raphael = new JavaScriptResource
        {
            Name = "raphael",
            ResourcePath = "~/Resources/Scripts/raphael-min.js",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5

            }
        };
        /// <summary>
        /// Has no dependencies. globalize_cultures, declared just below, lists it, so it must stay
        /// above that field.
        /// </summary>
        public static ClientResource globalize = new JavaScriptResource
        {
            Name = "globalize",
            ResourcePath = "~/Resources/Scripts/globalize.min.js",
            CompatibleVersions = 
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            }
        };
        /// <summary>
        /// Its single dependency is globalize. wijmo_wijchartcore and wijmo_wijinputcore both list
        /// it and so reach globalize through it.
        /// </summary>
        public static ClientResource globalize_cultures = new DependentClientResource<JavaScriptResource>
        {
            Name = "globalize_cultures",
            ResourcePath = "~/Resources/Scripts/globalize.cultures.js",
            CompatibleVersions = 
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            },
            Dependencies =
            {
                globalize
            }

        };
        /// <summary>
        /// Declared as a DependentClientResource but adds nothing to Dependencies here.
        /// wijmo_wijinputcore and wijmo_wijtooltip list it.
        /// </summary>
        public static ClientResource jquery_mousewheel = new DependentClientResource<JavaScriptResource>
        {
            Name = "jquery_mousewheel",
            ResourcePath = "~/Resources/jQuery/wijmo/jquery.mousewheel.min.js",
            CompatibleVersions = 
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            }
        };
        /// <summary>
        /// Private, so only the entries here that list it can reach it: wijmo_wijchartcore and
        /// wijmo_wijinputcore.
        /// </summary>
        private static ClientResource wijmo_css = new StylesheetResource
        {
            Name = "wijmo-complete",
            ResourcePath = "~/Resources/jQuery/wijmo/jquery.wijmo-complete.1.5.0.css",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            }
        };
        /// <summary>
        /// Private. Of the resources here, only wijmo_wijinputcore lists it.
        /// </summary>
        private static ClientResource wijmo_open_css = new StylesheetResource
        {
            Name = "wijmo-open",
            ResourcePath = "~/Resources/jQuery/wijmo/open/jquery.wijmo-open.1.5.0.css",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            }
        };

        /// <summary>
        /// Base for the three chart entries. Its dependencies are raphael, globalize_cultures
        /// (which adds globalize) and wijmo_css, so it reaches four resources. It is declared above
        /// the charts because they read it.
        /// </summary>
        public static ClientResource wijmo_wijchartcore = new DependentClientResource<JavaScriptResource>
        {
            Name = "wijmo_wijchartcore",
            ResourcePath = "~/Resources/jQuery/wijmo/jquery.wijmo.wijchartcore.min.js",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            },
            Dependencies =
            {
		        raphael,
		        globalize_cultures,
                wijmo_css
            }
        };

        /// <summary>
        /// Lists only wijmo_wijchartcore. Through it, the line chart reaches chartcore, raphael,
        /// globalize_cultures, globalize and wijmo_css, five resources besides itself. The bar and
        /// pie charts below have the same single dependency.
        /// </summary>
        public static ClientResource wijmo_wijlinechart = new DependentClientResource<JavaScriptResource>
        {
            Name = "wijmo_wijlinechart",
            ResourcePath = "~/Resources/jQuery/wijmo/jquery.wijmo.wijlinechart.min.js",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            },
            Dependencies =
            {
                wijmo_wijchartcore
            }
        };

        public static ClientResource wijmo_wijbarchart = new DependentClientResource<JavaScriptResource>
        {
            Name = "wijmo_wijbarchart",
            ResourcePath = "~/Resources/jQuery/wijmo/jquery.wijmo.wijbarchart.min.js",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            },
            Dependencies =
            {
                wijmo_wijchartcore
            }
        };

        public static ClientResource wijmo_wijpiechart = new DependentClientResource<JavaScriptResource>
        {
            Name = "wijmo_wijpiechart",
            ResourcePath = "~/Resources/jQuery/wijmo/jquery.wijmo.wijpiechart.min.js",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            },
            Dependencies =
            {
                wijmo_wijchartcore
            }
        };

        /// <summary>
        /// Has no dependencies of its own. wijmo_wijinputcore is the entry that lists it.
        /// </summary>
        public static ClientResource jquery_plugin_wijtextselection = new DependentClientResource<JavaScriptResource>
        {
            Name = "jquery_plugin_wijtextselection",
            ResourcePath = "~/Resources/jQuery/wijmo/jquery.plugin.wijtextselection.min.js",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            }
        };

        /// <summary>
        /// Has no dependencies. The three input entries (date, number, mask) each list it together
        /// with wijmo_wijcalendar.
        /// </summary>
        public static ClientResource wijmo_wijpopup = new DependentClientResource<JavaScriptResource>
        {
            Name = "wijmo_wijpopup",
            ResourcePath = "~/Resources/jQuery/wijmo/open/jquery.wijmo.wijpopup.min.js",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            }
        };

        /// <summary>
        /// Has no dependencies. It is listed alongside wijmo_wijpopup by the date, number and mask
        /// inputs.
        /// </summary>
        public static ClientResource wijmo_wijcalendar = new DependentClientResource<JavaScriptResource>
        {
            Name = "wijmo_wijcalendar",
            ResourcePath = "~/Resources/jQuery/wijmo/open/jquery.wijmo.wijcalendar.min.js",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            }
        };

        /// <summary>
        /// Has no dependencies. It is listed by wijmo_wijinputcore, wijmo_wijtooltip,
        /// wijmo_wijprogressbar and inedobm_multilevelddl, so it must stay above all of them.
        /// </summary>
        public static ClientResource wijmo_wijutil = new DependentClientResource<JavaScriptResource>
        {
            Name = "wijmo_wijutil",
            ResourcePath = "~/Resources/jQuery/wijmo/open/jquery.wijmo.wijutil.min.js",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            }
        };

        /// <summary>
        /// Eleven direct dependencies that mix version-mapped outer fields with single-instance
        /// ones. The mapped ones are jquery_ui_core, jquery_ui_widget, jquery_ui_position,
        /// jquery_effects_core and jquery_effects_blind. Each of those lists pairs only for jq152
        /// and jq161, the same two versions this entry marks compatible. Every field it reads is
        /// declared above it, as textual initialization order requires.
        /// </summary>
        public static ClientResource wijmo_wijinputcore = new DependentClientResource<JavaScriptResource>
        {
            Name = "wijmo_wijinputcore",
            ResourcePath = "~/Resources/jQuery/wijmo/jquery.wijmo.wijinputcore.min.js",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            },
            Dependencies =
            {
                globalize_cultures,
                jquery_ui_core,
                jquery_ui_widget,
                jquery_ui_position,
                jquery_plugin_wijtextselection,
                jquery_effects_core,
                jquery_effects_blind,
                wijmo_wijutil,
                jquery_mousewheel,
                wijmo_css,
                wijmo_open_css
            }
        };

        /// <summary>
        /// Adds the calendar and popup to wijmo_wijinputcore. The number and mask entries below use
        /// the same three dependencies.
        /// </summary>
        public static ClientResource wijmo_wijinputdate = new DependentClientResource<JavaScriptResource>
        {
            Name = "wijmo_wijinputdate",
            ResourcePath = "~/Resources/jQuery/wijmo/jquery.wijmo.wijinputdate.min.js",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            },
            Dependencies =
            {
                wijmo_wijinputcore,
                wijmo_wijcalendar,
                wijmo_wijpopup
            }
        };

        public static ClientResource wijmo_wijinputnumber = new DependentClientResource<JavaScriptResource>
        {
            Name = "wijmo_wijinputnumber",
            ResourcePath = "~/Resources/jQuery/wijmo/jquery.wijmo.wijinputnumber.min.js",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            },
            Dependencies =
            {
                wijmo_wijinputcore,
                wijmo_wijcalendar,
                wijmo_wijpopup
            }
        };

        public static ClientResource wijmo_wijinputmask = new DependentClientResource<JavaScriptResource>
        {
            Name = "wijmo_wijinputmask",
            ResourcePath = "~/Resources/jQuery/wijmo/jquery.wijmo.wijinputmask.min.js",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            },
            Dependencies =
            {
                wijmo_wijinputcore,
                wijmo_wijcalendar,
                wijmo_wijpopup
            }
        };

        /// <summary>
        /// Builds only on wijmo_wijinputcore. wijmo_wijcombobox lists it.
        /// </summary>
        public static ClientResource wijmo_wijdatasource = new DependentClientResource<JavaScriptResource>
        {
            Name = "wijmo_wijdatasource",
            ResourcePath = "~/Resources/jQuery/wijmo/jquery.wijmo.wijdatasource.min.js",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            },
            Dependencies =
            {
                wijmo_wijinputcore
            }
        };

        /// <summary>
        /// Builds only on wijmo_wijinputcore. wijmo_wijlist lists it next to wijmo_wijinputcore, so
        /// wijinputcore is reached both directly and through this entry.
        /// </summary>
        public static ClientResource wijmo_wijsuperpanel = new DependentClientResource<JavaScriptResource>
        {
            Name = "wijmo_wijsuperpanel",
            ResourcePath = "~/Resources/jQuery/wijmo/open/jquery.wijmo.wijsuperpanel.min.js",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            },
            Dependencies =
            {
                wijmo_wijinputcore
            }
        };

        public static ClientResource wijmo_wijlist = new DependentClientResource<JavaScriptResource>
        {
            Name = "wijmo_wijlist",
            ResourcePath = "~/Resources/jQuery/wijmo/open/jquery.wijmo.wijlist.min.js",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            },
            Dependencies =
            {
                wijmo_wijinputcore,
                wijmo_wijsuperpanel
            }
        };

        /// <summary>
        /// Worked reach: wijmo_wijlist brings wijinputcore and superpanel, and wijmo_wijdatasource
        /// brings wijinputcore again. wijmo_wijinputcore is therefore reached three ways, always as
        /// the same instance. Both direct dependencies are declared above.
        /// </summary>
        public static ClientResource wijmo_wijcombobox = new DependentClientResource<JavaScriptResource>
        {
            Name = "wijmo_wijcombobox",
            ResourcePath = "~/Resources/jQuery/wijmo/jquery.wijmo.wijcombobox.min.js",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            },
            Dependencies =
            {
                wijmo_wijlist,
                wijmo_wijdatasource
            }
        };

        /// <summary>
        /// Lists wijmo_wijutil and jquery_mousewheel, neither of which has dependencies here.
        /// wijmo_wijprogressbar and inedobm_multilevelddl list it.
        /// </summary>
        public static ClientResource wijmo_wijtooltip = new DependentClientResource<JavaScriptResource>
        {
            Name = "wijmo_wijtooltip",
            ResourcePath = "~/Resources/jQuery/wijmo/open/jquery.wijmo.wijtooltip.min.js",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            },
            Dependencies =
            {
                wijmo_wijutil,
                jquery_mousewheel
            }
        };

        /// <summary>
        /// Lists wijmo_wijutil and wijmo_wijtooltip. The tooltip lists wijutil too, so that
        /// instance is reached both directly and through it.
        /// </summary>
        public static ClientResource wijmo_wijprogressbar = new DependentClientResource<JavaScriptResource>
        {
            Name = "wijmo_wijprogressbar",
            ResourcePath = "~/Resources/jQuery/wijmo/open/jquery.wijmo.wijprogressbar.min.js",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161,//jQuery 1.6
                ClientScriptVersion.jq152//jQuery 1.5
            },
            Dependencies =
            {
                wijmo_wijutil,
                wijmo_wijtooltip
            }
        };

        /// <summary>
        /// Lists only jq161 as compatible and sets no Name, unlike the other non-nested entries
        /// around it. Its dependencies match wijmo_wijprogressbar's, and both are declared above
        /// it.
        /// </summary>
        public static ClientResource inedobm_multilevelddl = new DependentClientResource<JavaScriptResource>
        {
            ResourcePath = "~/Resources/jQuery/inedobm/inedobm_multilevelddl.js",
            CompatibleVersions =
            {
                ClientScriptVersion.jq161
            },
            Dependencies =
            {
                wijmo_wijutil,
                wijmo_wijtooltip
            }
        };

        /// <summary>
        /// A separate group tagged ClientScriptVersion.prototype1601. No outer version map pairs
        /// anything from it, so it is reached through prototype1601.prototype.
        /// </summary>
        public static class prototype1601
        {
            /// <summary>
            /// Sets no ResourcePath of its own. The entry exists only to carry ten inline scripts
            /// as its Dependencies, each tagged with the same single version.
            /// </summary>
            public static ClientResource prototype = new DependentClientResource<JavaScriptResource>
            {
                CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.prototype1601 },
                Dependencies =
                {
                    new JavaScriptResource
                    {
                        // None of the ten inline scripts has dependencies of its own. The order of
                        // this one collection is the only place their relative sequence is
                        // recorded, and none of them can be referenced from elsewhere.
                        ResourcePath = "~/Resources/Scripts/prototype.js",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.prototype1601 }
                    },
                    new JavaScriptResource
                    {
                        ResourcePath = "~/Resources/Scripts/scriptaculous.js",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.prototype1601 }
                    },
                    new JavaScriptResource
                    {
                        ResourcePath = "~/Resources/Scripts/controls.js",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.prototype1601 }
                    },
                    new JavaScriptResource
                    {
                        ResourcePath = "~/Resources/Scripts/effects.js",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.prototype1601 }
                    },
                    new JavaScriptResource
                    {
                        ResourcePath = "~/Resources/Scripts/prototip.js",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.prototype1601 }
                    },
                    new JavaScriptResource
                    {
                        ResourcePath = "~/Resources/Scripts/object.event.js",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.prototype1601 }
                    },
                    new JavaScriptResource
                    {
                        ResourcePath = "~/Resources/Scripts/control.modal.js",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.prototype1601 }
                    },
                    new JavaScriptResource
                    {
                        ResourcePath = "~/Resources/Scripts/control.tabs.js",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.prototype1601 }
                    },
                    new JavaScriptResource
                    {
                        ResourcePath = "~/Resources/Scripts/busybox.js",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.prototype1601 }
                    },
                    new JavaScriptResource
                    {
                        ResourcePath = "~/Resources/Scripts/Master.Primary.js",
                        CompatibleVersions = { Privobex.BuildMaster.Web.ClientScriptVersion.prototype1601 }
                    },
                },
            };
        }
    }
}
