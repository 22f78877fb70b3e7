/*
 * Builds a reference listing of the loaded variable functions and operations, either as a page
 * whose index links open each item's documentation in a jQuery UI dialog, or, when the request
 * path ends in .zip, as a zip archive of static HTML files. Both routes start from
 * GetAllExtensibleItems, which passes the component types to the subclass's
 * EnumerateExtensibleItems. BuildAllItemsIndexElement then groups the resulting items by
 * UrlCategory and sorts them by Name. ExtensibleItem reads a type's attributes once in its
 * constructor, and its Tags, Name and TypeCategory produce the category headings and relative
 * paths used by the zip entries and the index anchors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.ExecutionEngine.Mapping;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.VariableFunctions;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Reference
{
    internal abstract class ExtensibleReferencePageBase : BuildMasterSimplePage, IPrivilegesValidator
    {
        public void ValidatePrivileges()
        {
        }
        /// <summary>
        /// Null when the concrete page class has no TagAttribute; the zip headers then write an
        /// empty keyword in its place.
        /// </summary>
        protected virtual string PrimaryTag => this.GetType().GetCustomAttribute<TagAttribute>()?.Tag;
        public override Task ProcessRequestAsync(HttpContext context)
        {
            // The zip branch returns without calling the base pipeline, so no page controls are
            // created for it.
            if (context.Request.Path.EndsWith(".zip"))
            {
                context.Response.ContentType = "application/zip";
                // The archive is built in memory first; WriteZip opens the ZipArchive with
                // leaveOpen true, so the stream is still usable and can be rewound to 0 before it
                // is copied to the response.
                using (var ms = new MemoryStream())
                {
                    this.WriteZip(ms);
                    ms.Position = 0;
                    ms.CopyTo(context.Response.OutputStream);
                }

                // Everything above runs synchronously, so an already completed task is returned.
                return Task.FromResult<object>(null);
            }

            return base.ProcessRequestAsync(context);
        }
        private void WriteZip(Stream outputStream)
        {
            // Only items whose defining assembly has one of these names, compared
            // case-insensitively, go into the zip, so components from any other assembly are left
            // out.
            var builtInPackages = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "BuildMasterExtensions", "Windows", "Linux", "PrivobexCore", "WindowsSDK", "SqlServer" };

            var items = this.GetAllExtensibleItems().Where(c => builtInPackages.Contains(c.Type.Assembly.GetName().Name)).ToList();

            using (var za = new ZipArchive(outputStream, ZipArchiveMode.Create, true))
            {
                // The "#.htm" index entry lists the items without their content, because each item
                // gets its own entry below.
                using (var entryStream = za.CreateEntry("#.htm").Open())
                {
                    using (var sw = new StreamWriter(entryStream))
                    using (var hw = new SlimHtmlTextWriter(sw))
                    {
                        this.WriteHtmlIndexFileHeader(hw);
                        this.BuildAllItemsIndexElement(items, includeItemContent: false).WriteHtml(hw);
                        this.WriteHtmlFileFooter(hw);
                        // Flush pushes buffered text into the entry stream before the writers and
                        // the entry are disposed.
                        hw.Flush();
                    }
                }

                foreach (var item in items)
                {
                    // An entry is named RelativeUrl plus ".htm". For example, the tag
                    // "source-control" and the name "Get Latest" give
                    // "source-control/get-latest.htm".
                    using (var entryStream = za.CreateEntry(item.RelativeUrl + ".htm").Open())
                    using (var hw = new SlimHtmlTextWriter(new StreamWriter(entryStream)))
                    {
                        this.WriteHtmlItemFileHeader(hw, item);
                        // The renderer receives the full filtered item list, not just this item.
                        item.GetHtmRenderer(items).WriteHtml(hw);
                        this.WriteHtmlFileFooter(hw);
                        hw.Flush();
                    }
                }
            }
        }

        protected virtual Element BuildItemReferenceElement()
        {
            return new Div();
        }
        /// <summary>
        /// Groups are keyed and ordered by UrlCategory, so tags that normalise to the same URL
        /// segment share one section, and the heading text comes from the first item in each group.
        /// When includeItemContent is true, each li also holds a .doc-item-content div, which the
        /// page script turns into a dialog.
        /// </summary>
        protected virtual ISimpleControl BuildAllItemsIndexElement(IList<ExtensibleItem> allDocItems, bool includeItemContent)
        {
            var categories = from d in allDocItems
                             group d by d.UrlCategory into g
                             orderby g.Key
                             select new { Category = g.First().Category, Items = g.OrderBy(i => i.Name) };

            var container = new Div { Class = "extensible-items-container" };

            foreach (var category in categories)
            {
                var ul = new Ul();
                foreach (var item in category.Items)
                {
                    var li = new Li(item.GetIndexHtmRenderer());
                    if (includeItemContent)
                        li.Controls.Add(new Div(item.GetHtmRenderer(allDocItems)) { Class = "doc-item-content" });

                    ul.Controls.Add(li);
                }

                // The heading's ID is the display category, for example "Source Control", not the
                // URL form.
                container.Controls.Add(
                    new H2(category.Category) { ID = category.Category },
                    ul
                );
            }

            return container;
        }
        /// <summary>
        /// VariableFunction component types come before Operation ones in the sequence handed to
        /// the subclass. The result is materialised so callers can enumerate it more than once.
        /// </summary>
        private IList<ExtensibleItem> GetAllExtensibleItems()
        {
            var vfTypes = ExtensionsManager.GetComponentsByBaseClass<VariableFunction>().Select(c => c.ComponentType);
            var opTypes = ExtensionsManager.GetComponentsByBaseClass<Operation>().Select(c => c.ComponentType);

            return this.EnumerateExtensibleItems(vfTypes.Concat(opTypes)).ToList();
        }
        protected abstract IEnumerable<ExtensibleItem> EnumerateExtensibleItems(IEnumerable<Type> types);

        /// <summary>
        /// On the interactive page, each .doc-item-link's sibling .doc-item-content becomes a modal
        /// dialog 100 pixels smaller than the window in each direction, and the dialog's title is
        /// the link's title attribute. The style block hides that content, and its h1, until the
        /// dialog opens.
        /// </summary>
        protected override void CreateChildControls()
        {
            this.IncludeClientResource(PrivobexLibWebCR.jqui);

            this.HeadContent.Add(
                new RenderJQueryDocReadyDelegator(
                    w => w.WriteLine(@"
$('.doc-item-link').each(function(idx, el){ 
  var $li = $(el).parent();
  var $content = $('.doc-item-content', $li);
  var $dialog = $content.dialog({autoOpen: false,minWidth: $(window).width() - 100, height:$(window).height() - 100, modal: true, resizable:true, title: this.title });
  $(el).click(function(){ $dialog.dialog('open'); return false; })
});
$(window).resize(function () {
   $('.ui-dialog').css({
        'width': $(window).width() - 100,
        'height': $(window).height() - 100,
        'left': '0px',
        'top':'0px'
   });
}).resize();
                    ")
                ),
                new StyleBlock(".doc-item-content { display: none; } .doc-item-content h1 { display:none; }")
            );

            // The Operations tab is chosen only when PathAndQuery exactly equals
            // OperationsListingPage's URL; any other URL, including one with extra query
            // arguments, selects Functions.
            var tab = Context.Request.Url.PathAndQuery == Operations.OperationsListingPage.BuildUrl() ? ReferenceTabs.SelectedTab.Operations : ReferenceTabs.SelectedTab.Functions;

            this.MainContent.Add(
                new ReferenceBanner(tab == ReferenceTabs.SelectedTab.Operations ? "Operations" : "Functions"),
                new ContentContainer(
                    new ReferenceTabs(tab),
                    this.BuildAllItemsIndexElement(this.GetAllExtensibleItems(), true)
                )
            );
        }

        /// <summary>
        /// The title is "Category - Name". The keywords are "buildmaster", PrimaryTag and the
        /// item's tags, lower-cased and comma-joined. The notice shows the first three parts of
        /// this assembly's version, for example 6.1.0.
        /// </summary>
        protected virtual void WriteHtmlItemFileHeader(SlimHtmlTextWriter writer, ExtensibleItem item)
        {
            writer.Write(@"<!DOCTYPE html>
<html lang=""en"" xmlns=""http://www.w3.org/1999/xhtml"">
<head>
  <title>" + item.Category + " - " + item.Name + @"</title>
  <meta name=""keywords"" content=""buildmaster, " + this.PrimaryTag + ", " + string.Join(",", item.Tags.Select(t => t.ToLowerInvariant())) + @""" />
</head>
<body>
    <p class=""info"">
        This is generated from the built-in components of BuildMaster " + typeof(ExtensibleReferencePageBase).Assembly.GetName().Version.ToString(3) + @", and may be different than what you have installed (especially if you have extensions);
        go to [User Icon] &gt; Documentation within your BuildMaster instance to see exactly what operations are available.
    </p>
");

        }
        /// <summary>
        /// This uses the same version notice as the item header; here the title is the HTML-encoded
        /// page Title and display-child-topics is set to false.
        /// </summary>
        protected virtual void WriteHtmlIndexFileHeader(SlimHtmlTextWriter writer)
        {
            writer.Write(@"<!DOCTYPE html>
<html lang=""en"" xmlns=""http://www.w3.org/1999/xhtml"">
<head>
  <title>" + HttpUtility.HtmlEncode(this.Title) + @"</title>
  <meta name=""display-child-topics"" content=""false"" />
  <meta name=""keywords"" content=""buildmaster, " + this.PrimaryTag + @""" />
</head>
<body>
    <p class=""info"">
        This is generated from the built-in components of BuildMaster " + typeof(ExtensibleReferencePageBase).Assembly.GetName().Version.ToString(3) + @", and may be different than what you have installed (especially if you have extensions);
        go to [User Icon] &gt; Documentation within your BuildMaster instance to see exactly what operations are available.
    </p>
");
        }
        /// <summary>
        /// Closes the body and html elements opened by either header method.
        /// </summary>
        protected virtual void WriteHtmlFileFooter(SlimHtmlTextWriter writer)
        {
            writer.Write(@"
</body>
</html>");
        }

        /// <summary>
        /// Describes one component type for documentation, with every value read from the type's
        /// attributes in the constructor.
        /// </summary>
        protected abstract class ExtensibleItem
        {
            /// <summary>
            /// Matches a hyphen followed by a lowercase letter; TagTransform replaces each match
            /// with a space and that letter upper-cased.
            /// </summary>
            private static readonly LazyRegex TagTransformRegex = new LazyRegex("-(?<1>[a-z])", RegexOptions.ExplicitCapture | RegexOptions.Compiled);
            
            /// <summary>
            /// Set when the type has neither a non-empty display name nor an alias, or carries
            /// UndisclosedAttribute. In that case the constructor returns early, so every other
            /// property, including Tags and Type, stays null.
            /// </summary>
            protected bool Uninclused { get; }
            
            public string Name { get; }
            public string Description { get; }
            public string Namespace { get; }
            public IList<string> Aliases { get; }
            public string DefaultProperty { get; }
            public Version Deprecated { get; }
            public string ExampleText { get; }
            public IList<NoteAttribute> Notes { get; }
            public IList<SeeAlsoAttribute> SeeAlso { get; }
            public IList<string> Tags { get; }
            public bool CustomArgumentMapper { get; }
            public Type Type { get; }

            protected ExtensibleItem(Type type)
            {
                this.Name = type.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName;
                // The first ScriptAlias is tried only when there is no DisplayName attribute at
                // all. An empty DisplayName is kept, and it then marks the item Uninclused.
                if (this.Name == null)
                    this.Name = type.GetCustomAttribute<ScriptAliasAttribute>()?.Alias;
                if (string.IsNullOrEmpty(this.Name) || type.GetCustomAttribute<UndisclosedAttribute>() != null)
                {
                    this.Uninclused = true;
                    return;
                }
                this.Description = type?.GetCustomAttribute<DescriptionAttribute>()?.Description;
                this.Namespace = ScriptNamespaceAttribute.GetScriptNamespace(type, withDefault: true);
                this.Aliases = type.GetCustomAttributes<ScriptAliasAttribute>().Select(a => a.Alias).ToList();
                this.Deprecated = type.GetCustomAttribute<DeprecatedInVersionAttribute>()?.DeprecatedVersion;
                this.ExampleText = type.GetCustomAttribute<ExampleAttribute>()?.Text;
                this.Notes = type.GetCustomAttributes<NoteAttribute>().ToList();
                this.SeeAlso = type.GetCustomAttributes<SeeAlsoAttribute>().ToList();
                this.Tags = type.GetCustomAttributes<TagAttribute>().Select(t => t.Tag).ToList();
                this.DefaultProperty = type.GetCustomAttribute<DefaultPropertyAttribute>()?.Name;
                // True when the type implements ICustomArgumentMapper.
                this.CustomArgumentMapper = type.ImplementsInterface(typeof(ICustomArgumentMapper));
                this.Type = type;
            }

            public abstract ISimpleControl GetHtmRenderer(IList<ExtensibleItem> allItems);
            public virtual ISimpleControl GetIndexHtmRenderer()
            {
                // The link target is TypeCategory, then "/", then RelativeUrl. The title attribute
                // carries Name, which the page script uses as the dialog title.
                return new SimpleVirtualCompositeControl(
                    new A(this.TypeCategory + "/" + this.RelativeUrl, this.Name)
                    {
                        Class = "doc-item-link",
                        Attributes =
                        {
                            ["title"] = this.Name
                        }
                    },
                    " - ",
                    new Span(this.Description ?? "(no description)")
                );
            }

            /// <summary>
            /// Lower-cases the name, turns spaces into hyphens, then URI-escapes it, so "Get
            /// Latest" becomes "get-latest".
            /// </summary>
            public string UrlName => Uri.EscapeUriString(this.Name.ToLowerInvariant().Replace(" ", "-"));
            /// <summary>
            /// Only the first tag, after TagTransform, decides the category; an item without tags
            /// falls under "General".
            /// </summary>
            public string Category => this.Tags.Select(TagTransform).FirstOrDefault() ?? "General";
            public string UrlCategory => Uri.EscapeUriString(this.Category.ToLowerInvariant().Replace(" ", "-"));
            public abstract string TypeCategory { get; }

            public string RelativeUrl => this.UrlCategory + "/" + this.UrlName;

            /// <summary>
            /// Examples: "source-control" becomes "source Control", which is then capitalised to
            /// "Source Control". "buildmaster" matches the special case and becomes "BuildMaster",
            /// and "http" becomes "HTTP". Null and one-character strings are returned unchanged.
            /// </summary>
            private static string TagTransform(string arg)
            {
                if (arg == null || arg.Length < 2)
                    return arg;

                var s = TagTransformRegex.Replace(arg, m => " " + m.Groups[1].Value.ToUpperInvariant());
                if (string.Equals(s, "BuildMaster", StringComparison.OrdinalIgnoreCase))
                    return "BuildMaster";
                if (string.Equals(s, "Http", StringComparison.OrdinalIgnoreCase))
                    return "HTTP";

                return char.ToUpperInvariant(s[0]) + s.Substring(1);
            }
        }
        /// <summary>
        /// Adds an argument list and a sub-type. The constructor fills both through the subclass's
        /// abstract methods after the base constructor has run, including when the base marked the
        /// item Uninclused.
        /// </summary>
        protected abstract class ExtensibleItem<TArgs, TSubType> : ExtensibleItem where TArgs : ExtensibleItemArgument
        {
            protected ExtensibleItem(Type type) : base(type)
            {
                this.Arguments = this.EnumerateArguments(type).ToList();
                this.SubType = this.GetSubType(type);
            }

            protected abstract IEnumerable<TArgs> EnumerateArguments(Type type);
            protected abstract TSubType GetSubType(Type type);

            public IList<TArgs> Arguments { get; }
            public TSubType SubType { get; }
        }
        protected abstract class ExtensibleItemArgument
        {
            protected ExtensibleItemArgument()
            {
            }
            /// <summary>
            /// A property with no custom attributes at all is marked Uninclused, and every other
            /// member stays null or false.
            /// </summary>
            protected ExtensibleItemArgument(PropertyInfo prop)
            {
                var attrs = prop.GetCustomAttributes().ToList();

                if (!attrs.Any())
                {
                    this.Uninclused = true;
                    return;
                }

                this.Attributes = attrs;

                this.Persistent = attrs.OfType<PersistentAttribute>().FirstOrDefault() != null;
                this.Required = attrs.OfType<RequiredAttribute>().FirstOrDefault() != null;
                this.OutputVariable = attrs.OfType<OutputAttribute>().FirstOrDefault() != null;

                // When no ScriptAlias attribute is present, the property's own name is used.
                this.ScriptAlias = attrs.OfType<ScriptAliasAttribute>().FirstOrDefault()?.Alias ?? prop.Name;
                this.DisplayName = attrs.OfType<DisplayNameAttribute>().FirstOrDefault()?.DisplayName;
                this.Description = attrs.OfType<DescriptionAttribute>().FirstOrDefault()?.Description;
                this.SeeAlso = attrs.OfType<SeeAlsoAttribute>().ToList();

                this.Info = prop;
            }

            protected bool Uninclused { get; }

            public abstract Tr AsTableRow(ExtensibleItem item);
            protected IList<Attribute> Attributes { get; }

            public string DisplayName { get; }
            public string Description { get; }
            public PropertyInfo Info { get; }
            public bool Persistent { get; }
            public bool Required { get; }
            public string ScriptAlias { get; }
            public bool OutputVariable { get; }
            public IList<SeeAlsoAttribute> SeeAlso { get; }
        }
    }
}
