/*
 * Lists the client-side scripts and stylesheets that the web pages load. Each one is a
 * ClientResource built from this assembly and a path, and any resources passed after the path are
 * its dependencies. Single resources are expression-bodied properties, grouped by area in nested
 * static classes, and each read builds a new object. The page bundles and the buildmaster
 * stylesheet are held in Lazy fields, so they are built on first read and shared after that. The
 * non-modal and modal bundles read Common inside their factories, so the Common array is built
 * before them and becomes the tail of each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.ClientResources;

// ReSharper disable InconsistentNaming

namespace Privobex.BuildMaster.Web.WebApplication.Resources
{
    /// <summary>
    /// Passes typeof(WebResources).Assembly to every constructor that takes an assembly, so each
    /// path here is tied to the assembly that holds this class.
    /// </summary>
    internal static class WebResources
    {
        /// <summary>
        /// Declares no dependency for its script, so reading it pulls in nothing else.
        /// </summary>
        public static class Uninclused
        {
            public static ClientResource jquery_cookie => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/jquery_cookie.js");
        }

        /// <summary>
        /// The stylesheets here declare no dependencies. Every script here depends on
        /// PrivobexLibCR.jquery, except actiongrouppicker_js, which depends on knockout.
        /// </summary>
        public static class buildmaster
        {
            /// <summary>
            /// layout_css, common_css and icons_css are read once inside the Common factory. The
            /// objects in that array are therefore distinct from the new ones that a later read of
            /// these properties returns.
            /// </summary>
            public static ClientResource layout_css => new StylesheetResource(typeof(WebResources).Assembly, "/Resources/StyleSheets/Layout.css");
            public static ClientResource common_css => new StylesheetResource(typeof(WebResources).Assembly, "/Resources/StyleSheets/Common.css");
            public static ClientResource modal_css => new StylesheetResource(typeof(WebResources).Assembly, "/Resources/StyleSheets/Modal.css");
            /// <summary>
            /// Declares jQuery as its dependency, so that dependency is attached to the resource
            /// whenever this script is requested.
            /// </summary>
            public static ClientResource primary_master_js => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/inedobm/primary_master.js", PrivobexLibCR.jquery);
            public static ClientResource icons_css => new StylesheetResource(typeof(WebResources).Assembly, "/Resources/StyleSheets/Icons.css");
            public static ClientResource deploymentplans_css => new StylesheetResource(typeof(WebResources).Assembly, "/Resources/StyleSheets/DeploymentPlans.css");
            public static ClientResource detectserver_js => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/inedobm/detectserver.js", PrivobexLibCR.jquery);
            public static ClientResource deployablepicker_js => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/inedobm/deployablepicker.js", PrivobexLibCR.jquery);
            /// <summary>
            /// Its dependency is PrivobexLibWebCR.knockout rather than jQuery, unlike the other
            /// pickers in this class.
            /// </summary>
            public static ClientResource actiongrouppicker_js => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/inedobm/actiongrouppicker.js", PrivobexLibWebCR.knockout);

            /// <summary>
            /// Both deployment plan scripts come from the DeploymentPlans resource folder and
            /// depend on PrivobexLibWebCR.knockout.
            /// </summary>
            public static class deploymentplans
            {
                public static ClientResource deploymentplans_global_js => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/DeploymentPlans/deploymentplans_global.js", PrivobexLibWebCR.knockout);
                public static ClientResource deploymentplans_applications_js => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/DeploymentPlans/deploymentplans_applications.js", PrivobexLibWebCR.knockout);
            }

            /// <summary>
            /// All ten picker scripts live in the genericbuildmasterpicker folder and depend only
            /// on PrivobexLibCR.jquery. A new picker needs a new property here, following the same
            /// path pattern.
            /// </summary>
            public static class genericbuildmasterpicker
            {
                public static ClientResource buildstatuspicker_js => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/inedobm/genericbuildmasterpicker/buildstatuspicker.js", PrivobexLibCR.jquery);
                public static ClientResource executionstatuspicker_js => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/inedobm/genericbuildmasterpicker/executionstatuspicker.js", PrivobexLibCR.jquery);
                public static ClientResource promotionstatuspicker_js => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/inedobm/genericbuildmasterpicker/promotionstatuspicker.js", PrivobexLibCR.jquery);
                public static ClientResource releasestatuspicker_js => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/inedobm/genericbuildmasterpicker/releasestatuspicker.js", PrivobexLibCR.jquery);
                public static ClientResource purgebuildpicker_js => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/inedobm/genericbuildmasterpicker/purgebuildpicker.js", PrivobexLibCR.jquery);
                public static ClientResource purgebuildartifactpicker_js => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/inedobm/genericbuildmasterpicker/purgebuildartifactpicker.js", PrivobexLibCR.jquery);
                public static ClientResource purgeconfigurationfilepicker_js => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/inedobm/genericbuildmasterpicker/purgeconfigurationfilepicker.js", PrivobexLibCR.jquery);
                public static ClientResource purgeconfigurationfileinstancepicker_js => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/inedobm/genericbuildmasterpicker/purgeconfigurationfileinstancepicker.js", PrivobexLibCR.jquery);
                public static ClientResource purgereleasepicker_js => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/inedobm/genericbuildmasterpicker/purgereleasepicker.js", PrivobexLibCR.jquery);
                public static ClientResource uploadbuildartifactpicker_js => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/inedobm/genericbuildmasterpicker/uploadbuildartifactpicker.js", PrivobexLibCR.jquery);
            }
        }

        /// <summary>
        /// Each read of an expression-bodied property like this one builds a new resource object.
        /// Cache the result if the same instance is needed.
        /// </summary>
        public static ClientResource PlanEditor => new JavascriptResource(typeof(WebResources).Assembly, "/resources/PlanEditor/PlanEditor.js",
            new StylesheetResource("/resources/PlanEditor/PlanEditor.css"),
            PrivobexLibWebCR.dp_otterscripteditor
        );
        /// <summary>
        /// These properties only read their Lazy fields. The factories run on first access, not at
        /// type initialization.
        /// </summary>
        public static IEnumerable<ClientResource> SimpleNonModalPage => SimpleNonModalPageLazy.Value;
        /// <summary>
        /// Reading this runs CommonLazy's factory on first access. Because the SimpleNonModalPage
        /// and SimpleModalPage factories read this property, any bundle read causes Common to be
        /// built.
        /// </summary>
        public static IEnumerable<ClientResource> Common => CommonLazy.Value;
        /// <summary>
        /// The returned sequence is a deferred Concat over the shared Common array. Enumerating it
        /// twice walks the same objects again and does not rebuild them.
        /// </summary>
        public static IEnumerable<ClientResource> SimpleModalPage => SimpleModalPageLazy.Value;
        /// <summary>
        /// Equals Common in content and instance, so changing the Common factory changes this
        /// bundle too.
        /// </summary>
        public static IEnumerable<ClientResource> BuildMasterDpPage => BuildMasterDpPageLazy.Value;

        /// <summary>
        /// Each read returns the one cached stylesheet instance once the factory has run.
        /// </summary>
        public static ClientResource buildmaster_css =>buildmaster_cssLazy.Value;
        /// <summary>
        /// Depends on select2 and ControlResources.inedobm_url. The Common array holds one
        /// instance, captured when CommonLazy ran; reading this property directly gives a separate
        /// new object.
        /// </summary>
        public static ClientResource inedobm_appnav2 => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/inedobm/inedobm_appnav2.js",
            PrivobexLibWebCR.select2,
            ControlResources.inedobm_url
        );
        /// <summary>
        /// Depends on jQuery only. It does not pull in the deployment plan scripts in
        /// buildmaster.deploymentplans.
        /// </summary>
        public static ClientResource inedobm_tabbeddeploymentplans => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/inedobm/inedobm_tabbeddeploymentplans.js", PrivobexLibCR.jquery);
        public static ClientResource inedobm_planpicker => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/inedobm/inedobm_planpicker.js", PrivobexLibCR.jquery);
        /// <summary>
        /// Declares no dependency, so it is requested alone.
        /// </summary>
        public static ClientResource diff_match_patch_js => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/diff_match_patch.js");
        /// <summary>
        /// Declares knockout as its dependency, so knockout is attached to it whenever it is
        /// requested.
        /// </summary>
        public static ClientResource knockout_sortable_js => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/knockout-sortable.js", PrivobexLibWebCR.knockout);
        /// <summary>
        /// Depends on knockout, although the script file is dp.js in the jQuery folder.
        /// </summary>
        public static ClientResource dp_util_js => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/dp.js",PrivobexLibWebCR.knockout);
        public static ClientResource stupidtable => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/jQuery/stupidtable.js", PrivobexLibCR.jquery);
        /// <summary>
        /// Depends on jQuery. It is a separate resource from PrivobexLibWebCR.AH, which is the
        /// first entry in Common.
        /// </summary>
        public static ClientResource AHWeb => new JavascriptResource(typeof(WebResources).Assembly, "/Resources/AH/AHWeb.js", PrivobexLibCR.jquery);
        /// <summary>
        /// Built once per AppDomain. With PublicationOnly, several threads may run the factory at
        /// the same time, and the first result to finish is the one every caller gets. A factory
        /// that throws is not cached, so the next access tries again.
        /// </summary>
        private static Lazy<IEnumerable<ClientResource>> CommonLazy =new Lazy<IEnumerable<ClientResource>>(
            () => new ClientResource[]
        {
            PrivobexLibWebCR.AH,
            WebResources.buildmaster.layout_css,
            WebResources.buildmaster.common_css,
            WebResources.buildmaster.icons_css,
            PrivobexLibWebCR.jqui,
            PrivobexLibWebCR.knockout_modal,
            new JavascriptResource(typeof(WebResources).Assembly, "/resources/Scripts/pageendpoints.js"),
            new JavascriptResource(typeof(WebResources).Assembly, "/resources/Scripts/urls.js"),
            inedobm_appnav2,

            new StylesheetResource(typeof(WebResources).Assembly, "/Controls/CoreLayout/HeaderApplicationTab.cs.css"),

            new StylesheetResource(typeof(WebResources).Assembly, "/resources/stylesheets/v5.css"),
        }, LazyThreadSafetyMode.PublicationOnly);
        /// <summary>
        /// Concat is deferred, so every enumeration walks the style entry first and then the Common
        /// array. Common itself is read when this factory runs, so it forces CommonLazy to build
        /// first.
        /// </summary>
        private static Lazy<IEnumerable<ClientResource>> SimpleNonModalPageLazy =new Lazy<IEnumerable<ClientResource>>(
            () => new ClientResource[]
        {
            PrivobexLibWebCR.NonmodalStyle,
        }.Concat(Common), LazyThreadSafetyMode.PublicationOnly);
        /// <summary>
        /// The modal style and the modal init script come before everything in Common in the
        /// sequence.
        /// </summary>
        private static Lazy<IEnumerable<ClientResource>> SimpleModalPageLazy =new Lazy<IEnumerable<ClientResource>>(
            () => new ClientResource[]
        {
            PrivobexLibWebCR.ModalStyle,
            PrivobexLibWebCR.inedojq_initmodal,
        }.Concat(Common), LazyThreadSafetyMode.PublicationOnly);
        /// <summary>
        /// Returns the same array instance as Common, not a copy, so both properties enumerate
        /// identical contents.
        /// </summary>
        private static Lazy<IEnumerable<ClientResource>> BuildMasterDpPageLazy =new Lazy<IEnumerable<ClientResource>>(
            () => Common, LazyThreadSafetyMode.PublicationOnly);

        /// <summary>
        /// Unlike the expression-bodied resources, this stylesheet is created only once and shared.
        /// It declares CommonStyles as its dependency.
        /// </summary>
        private static Lazy<ClientResource> buildmaster_cssLazy =new Lazy<ClientResource>(
            () => new StylesheetResource(typeof(WebResources).Assembly, "/resources/stylesheets/buildmaster.css",PrivobexLibWebCR.CommonStyles), LazyThreadSafetyMode.PublicationOnly);

    }
}
