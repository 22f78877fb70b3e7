/*
 * Builds the reference page that lists operation types together with their arguments.
 * EnumerateExtensibleItems receives a set of types and turns each one into a DocItem. Only
 * subclasses of Operation that are not marked Uninclused and have at least one alias are kept, and
 * these are sorted by item type and then by name. Each DocItem collects its arguments as
 * DocItemProperty objects through EnumerateArguments. GetHtmRenderer then renders one section per
 * operation with a usage synopsis, an argument table, notes, see-also links and an example, while
 * BuildItemReferenceElement supplies the legend for the markers used in the argument rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Configurations;
using Privobex.Extensibility.Operations;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Reference.Operations
{
    [CanonicalUrl("/reference/operations")]
    [AlternateUrl("/reference/operations.zip", RedirectType = RedirectType.Alternate)]
    [PageTitle("Built-in Operations")]
    internal sealed class OperationsListingPage : ExtensibleReferencePageBase
    {
        /// <summary>
        /// Builds this page's URL through the HTTP argument provider; the overview page and the
        /// reference tabs link here through this method.
        /// </summary>
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<OperationsListingPage>();

        /// <summary>
        /// Returns a lazy query. Types that DocItem.Create rejects with null are dropped, and the
        /// rest sort first by ItemType, which is always Default, so the effective order is by Name.
        /// </summary>
        protected override IEnumerable<ExtensibleItem> EnumerateExtensibleItems(IEnumerable<Type> types)
        {
            return from t in types
                   let i = DocItem.Create(t)
                   where i != null
                   orderby i.ItemType, i.Name
                   select i;
        }
        /// <summary>
        /// Legend for the ☆ and 🔑 markers that AsTableRow puts before argument names; the ⇒ output
        /// marker is not explained here.
        /// </summary>
        protected override Element BuildItemReferenceElement()
        {
            return new Div("☆ - indicates that an argument is required for the operation", new LiteralHtml("<br />"), "🔑 - indicates that an argument is a unique key for the operation");
        }

        /// <summary>
        /// One documented argument of an operation, built from a public instance property.
        /// </summary>
        private sealed class DocItemProperty : ExtensibleItemArgument
        {
            /// <summary>
            /// Maps common CLR types to the format names shown in the Format column. GetTypeName
            /// falls back to the CLR type name for any type not listed here, and enums reuse the
            /// int entry.
            /// </summary>
            private static readonly Dictionary<Type, string> Aliases = new Dictionary<Type, string>
            {
                [typeof(int)] = "integer",
                [typeof(bool)] = "true/false",
                [typeof(char)] = "text",
                [typeof(string)] = "text",
                [typeof(decimal)] = "decimal",
                [typeof(double)] = "double"
            };

            /// <summary>
            /// Private so that every instance is made through Create, which applies the alias
            /// filter. When the base marks the property Uninclused, the remaining properties stay
            /// at their defaults, because Create discards such objects anyway.
            /// </summary>
            private DocItemProperty(PropertyInfo prop)
                : base(prop)
            {
                if (this.Uninclused)
                    return;
                
                var attrs = this.Attributes;
                this.PropertyName = this.Info.Name;
                // A property carrying ConfigurationKeyAttribute is a unique key, which puts it
                // first in EnumerateProperties' order and adds the key marker and key note to its
                // row.
                this.UniqueKey = attrs.OfType<ConfigurationKeyAttribute>().FirstOrDefault() != null;
                this.DisableVariableExpansion = attrs.OfType<DisableVariableExpansionAttribute>().FirstOrDefault() != null;
                this.TypeName = GetTypeName(this.Info.PropertyType);
            }

            /// <summary>
            /// Returns null for properties that should be left out: those marked Uninclused, and
            /// those without a ScriptAliasAttribute unless they are named "Template" in any case.
            /// The Template exception lets EnumerateArguments recognise a template property and
            /// document its type's properties instead.
            /// </summary>
            public static DocItemProperty Create(PropertyInfo info)
            {
                var prop = new DocItemProperty(info);
                if (prop.Uninclused)
                    return null;

                if (!prop.Attributes.OfType<ScriptAliasAttribute>().Any() && !string.Equals(info.Name, "Template", StringComparison.OrdinalIgnoreCase))
                    return null;

                return prop;
            }

            public bool UniqueKey { get; }
            public bool DisableVariableExpansion { get; }
            public string PropertyName { get; }
            public string TypeName { get; }
            /// <summary>
            /// Builds one row whose cells follow the header order in GetHtmRenderer: name with
            /// markers, format, script alias and notes. The name cell shows DisplayName or falls
            /// back to ScriptAlias, and it gets "(default)" when the item's DefaultProperty matches
            /// PropertyName ignoring case. Description is inserted as raw HTML, and a null
            /// description becomes empty.
            /// </summary>
            public override Tr AsTableRow(ExtensibleItem item)
            {
                return new Tr(
                    new Td(
                        new Span("🔑 ") { Visible = this.UniqueKey },
                        new Span("☆ ") { Visible = this.Required },
                        new Span("⇒ ") { Visible = this.OutputVariable },
                        new Span(this.DisplayName ?? this.ScriptAlias),
                        new I(" (default)") { Visible = string.Equals(item.DefaultProperty, this.PropertyName, StringComparison.OrdinalIgnoreCase) }
                    ),
                    new Td(new Pre(this.TypeName)),
                    new Td(new Pre(this.ScriptAlias)),
                    new Td(
                        new Span(new LiteralHtml(this.Description ?? "")),
                        new Span(" Variables are not expanded within the contents of this property.") { Visible = this.DisableVariableExpansion },
                        new Span(" This argument is the unique key for this operation, which means it must uniquely identify the target of the operation.") { Visible = this.UniqueKey },
                        new Span(" This argument is required.") { Visible = this.Required }
                    )
                );
            }

            /// <summary>
            /// Produces the Format text by checking cases in a fixed order. Example: int?[] is not
            /// itself Nullable but is an array, so it becomes "@(" + GetTypeName(int?) + ")"; int?
            /// unwraps to int, which Aliases maps to "integer", giving "@(integer)". A
            /// List&lt;string&gt; misses the dictionary, array and alias checks, then matches as a
            /// generic IEnumerable and gives "@(text)".
            /// </summary>
            private static string GetTypeName(Type type)
            {
                var underType = Nullable.GetUnderlyingType(type);
                if (underType != null)
                    return GetTypeName(underType);

                // Enums are documented as integers.
                if (type.IsEnum)
                    return Aliases[typeof(int)];

                if (type.IsGenericType)
                {
                    var gtd = type.GetGenericTypeDefinition();
                    // Only these two interface definitions match here; any other generic type goes
                    // on to the later checks.
                    if (gtd == typeof(IReadOnlyDictionary<,>) || gtd == typeof(IDictionary<,>))
                        return "%(key1: value1, ...)";
                }

                if (type.IsArray)
                {
                    return "@(" + GetTypeName(type.GetElementType()) + ")";
                }

                string alias;
                if (Aliases.TryGetValue(type, out alias))
                    return alias;

                // A generic collection is shown as a list of its first type argument; a
                // non-generic collection, like any other unmatched type, falls through to its bare
                // type name.
                if (typeof(System.Collections.IEnumerable).IsAssignableFrom(type) && type.IsGenericType)
                {
                    return "@(" + GetTypeName(type.GetGenericArguments().First()) + ")";
                }

                return type.Name;
            }
        }
        /// <summary>
        /// Documentation model for one operation type. Its arguments come from EnumerateArguments,
        /// and its HTML section comes from GetHtmRenderer.
        /// </summary>
        private sealed class DocItem : ExtensibleItem<DocItemProperty, DocItemType>
        {
            private DocItem(Type type)
                : base(type)
            {
            }

            public IList<DocItemProperty> Properties => this.Arguments;
            public DocItemType ItemType => this.SubType;
            public override string TypeCategory => "operations";

            /// <summary>
            /// Accepts only strict subclasses of Operation (Operation itself fails IsSubclassOf)
            /// that are not Uninclused and have at least one alias. Any other type returns null,
            /// and EnumerateExtensibleItems filters those out.
            /// </summary>
            public static DocItem Create(Type type)
            {
                if (!type.IsSubclassOf(typeof(Operation)))
                    return null;

                var op = new DocItem(type);
                if (op.Uninclused || !op.Aliases.Any())
                    return null;

                return op;
            }
            /// <summary>
            /// The section is built in this order: heading, description or "(none)", usage
            /// synopsis, optional namespace note, argument table, notes, see-also links and
            /// example. Each optional part is added only when its source is non-empty, and allItems
            /// is used only to resolve the see-also links.
            /// </summary>
            public override ISimpleControl GetHtmRenderer(IList<ExtensibleItem> allItems)
            {
                var element = new Div(
                    new H2(this.Name),
                    new P(this.Description ?? "(none)"),
                    new H4("Script usage:"),
                    new Pre(new LiteralHtml(FormatAliases()))
                )
                {
                    IsIdRequired = false
                };

                // When there is no Namespace, the aliases are shown without a prefix, so a note
                // explains that the namespace read from ScriptNamespaceAttribute may still be used
                // as one.
                if (this.Namespace == null)
                {
                    var @namespace = ScriptNamespaceAttribute.GetScriptNamespace(this.Type);
                    element.Controls.Add(new P("This operation may be prefixed with ", new Element("code", @namespace + "::"), ", although this is a built-in namespace and isn't really necessary."));
                }

                if (this.Properties.Any())
                {
                    element.Controls.Add(
                        new H4("Arguments:"),
                        new Table(
                            new Tr(
                                new Th("Name"),
                                new Th("Format"),
                                new Th("Script Usage"),
                                new Th("Usage Notes")),
                            this.Properties.Select(p => p.AsTableRow(this))
                        ) { Class = "styled-table" }
                   );
                }

                if (this.Notes.Any())
                {
                    // Each note becomes a paragraph with class "info", headed by its Heading or by
                    // "Note".
                    element.Controls.AddRange(
                        this.Notes.Select(n =>
                        {
                            return new P(
                                new B(n.Heading ?? "Note", ": "),
                                n.Text
                            )
                            {
                                Class = "info"
                            };
                        })
                    );
                }

                if (this.SeeAlso.Any())
                {
                    // Keeps only see-also targets that appear in allItems, in allItems order; a
                    // target missing from that list is dropped without any message.
                    var seeAlso = allItems.Where(i => this.SeeAlso.Select(s => s.Type).Contains(i.Type));
                    element.Controls.Add(new Div(new H4("See also:"), new Ul(seeAlso.Select(i => new Li(new A(i.Name) { Href = "../" + i.RelativeUrl })))) { Class = "see-also" });
                }

                if (!string.IsNullOrEmpty(this.ExampleText))
                {
                    element.Controls.Add(new H4("Example:"), new Pre(this.ExampleText));
                }

                return element;
            }

            /// <summary>
            /// Builds the HTML for the usage block from the first alias only, taken after namespace
            /// prefixing and ordinal de-duplication. There are three shapes: no arguments, a single
            /// required argument, or a parenthesised argument list. Example: alias Copy with
            /// required Source (text) and optional Overwrite (true/false) produces "Copy(", then
            /// "\tSource: &lt;text&gt;,", then "\t[Overwrite: &lt;true/false&gt;]" and finally
            /// ");", with the angle brackets HTML-encoded.
            /// </summary>
            private string FormatAliases()
            {
                var sb = new StringBuilder();
                var aliases = this.Aliases.Select(a => this.Namespace == null ? a : this.Namespace + "::" + a).Distinct(StringComparer.Ordinal).ToList();

                // With no documented arguments a generic template is shown instead, and when
                // CustomArgumentMapper is set, placeholder named and output arguments are listed
                // inside it.
                if (this.Properties.Count == 0)
                {
                    sb.Append(aliases.First());
                    sb.Append(" [DefaultArgument] (");
                    if (this.CustomArgumentMapper)
                    {
                        sb.AppendLine();
                        sb.AppendLine("\t[Arg1: Arg1Value],");
                        sb.AppendLine("\t[Arg2: Arg2Value],");
                        sb.AppendLine("\t[OutputArgument => $CustomVariable]");
                    }
                    sb.AppendLine(");");
                }
                else if (this.Properties.Count == 1 && this.Properties.First().Required)
                {
                    sb.Append(aliases.First());
                    // A single required argument is shown as a positional value, for example Alias
                    // <text>; the angle brackets are HTML-encoded because the result goes into
                    // LiteralHtml.
                    sb.AppendLine(HttpUtility.HtmlEncode(" <" + this.Properties.First().TypeName + ">;"));
                    sb.AppendLine();
                }
                else
                {
                    sb.Append(aliases.First());
                    sb.AppendLine("(");

                    foreach (var prop in this.Properties)
                    {
                        // Optional arguments are wrapped in square brackets. Each line is
                        // HTML-encoded because the whole string is emitted as raw HTML.
                        var bracketLeft = prop.Required ? "" : "[";
                        var bracketRight = prop.Required ? "" : "]";
                        sb.AppendLine(HttpUtility.HtmlEncode("\t" + bracketLeft + prop.ScriptAlias + ": <" + prop.TypeName + ">" + bracketRight + ","));
                    }

                    // Deletes the trailing comma of the last line, which sits just before the
                    // newline AppendLine adds.
                    sb.Remove(sb.Length - ("," + Environment.NewLine).Length, 1);
                    sb.AppendLine(");");
                    sb.AppendLine();
                }

                return sb.ToString();
            }
            private string GetOperationTypeDescription(DocItemType type) => type.ToString();
            /// <summary>
            /// Reads public instance properties, drops those that Create rejects, and moves unique
            /// keys to the front. LINQ ordering is stable, so the other properties keep the order
            /// GetProperties returned.
            /// </summary>
            private static IEnumerable<DocItemProperty> EnumerateProperties(Type type)
            {
                return from p in type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                       select DocItemProperty.Create(p) into p
                       where p != null
                       orderby p.UniqueKey descending
                       select p;
            }
            /// <summary>
            /// When the only documented property is a Template property, the arguments are taken
            /// from the Template property's type instead, one level deep. Otherwise the operation's
            /// own documented properties are returned.
            /// </summary>
            protected override IEnumerable<DocItemProperty> EnumerateArguments(Type type)
            {
                var t = EnumerateProperties(type).ToList();
                if (t.Count == 1 && string.Equals(t[0].PropertyName, "Template", StringComparison.OrdinalIgnoreCase))
                    return EnumerateProperties(t[0].Info.PropertyType);

                return t;
            }
            /// <summary>
            /// Every operation gets the single DocItemType value, Default.
            /// </summary>
            protected override DocItemType GetSubType(Type type) => DocItemType.Default;
        }
        /// <summary>
        /// There is only one member, so sorting by ItemType has no effect on the order.
        /// </summary>
        private enum DocItemType
        {
            Default,
        }
    }
}
