/*
 * Builds the reference page for script functions, using reflection over the types it is given.
 * Each subclass of VariableFunction that has a ScriptAliasAttribute is wrapped in a VariableItem,
 * and the items are sorted by name. An item takes its parameters from public instance properties
 * marked with VariableFunctionParameterAttribute. It is classed as scalar, vector or either from
 * its base class, and that class sets its $ or @ prefix. Each item renders as a one-line index
 * entry and as a detail block with usage, a parameter table, see-also links and an example.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.UI;
using Privobex.Extensibility;
using Privobex.Extensibility.VariableFunctions;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Reference.Functions
{
    [CanonicalUrl("/reference/functions")]
    [AlternateUrl("/reference/functions.zip", RedirectType = RedirectType.Alternate)]
    [PageTitle("Built-in Functions & Variables")]
    internal sealed class FunctionsListingPage : ExtensibleReferencePageBase
    {
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<FunctionsListingPage>();

        /// <summary>
        /// Create returns null for a type that is not a function, has no alias or is marked
        /// Uninclused. Those nulls are dropped before sorting, so only listable functions reach the
        /// page.
        /// </summary>
        protected override IEnumerable<ExtensibleItem> EnumerateExtensibleItems(IEnumerable<Type> types) => types
            .Select(t => VariableItem.Create(t))
            .Where(i => i != null)
            .OrderBy(i => i.Name)
            .Cast<ExtensibleItem>();

        /// <summary>
        /// This legend explains the star that AsTableRow puts in front of each parameter that is
        /// not optional.
        /// </summary>
        protected override Element BuildItemReferenceElement() => new Div("☆ - indicates that the parameter is required for the function");

        private sealed class VariableItem : ExtensibleItem<VariableFunctionArg, VariableType>
        {
            private VariableItem(Type type)
                : base(type)
            {
                // Variadic only affects FormatUsage, where it appends ", ..." after the last
                // listed parameter.
                this.Variadic = type.GetCustomAttribute<VariadicVariableFunctionAttribute>() != null;

                // A category, when present, goes at position 0 so it comes before any tags already
                // in the list.
                var cat = type.GetCustomAttribute<System.ComponentModel.CategoryAttribute>()?.Category;
                if (cat != null)
                    this.Tags.Insert(0, cat);
            }

            public override string TypeCategory => "functions";

            /// <summary>
            /// The checks run in order: function subclass, then alias, then Uninclused. Uninclused
            /// can only be read after the item is constructed, so the cheap checks come first.
            /// </summary>
            public static VariableItem Create(Type type)
            {
                if (!type.IsSubclassOf(typeof(VariableFunction)))
                    return null;

                var alias = type.GetCustomAttribute<ScriptAliasAttribute>();
                if (alias == null)
                    return null;

                var func = new VariableItem(type);
                if (func.Uninclused)
                    return null;
                
                return func;
            }

            /// <summary>
            /// Properties without the parameter attribute, or marked Uninclused, come back null and
            /// are removed. OrderBy is stable, so properties with equal Index keep the order
            /// GetProperties returned.
            /// </summary>
            protected override IEnumerable<VariableFunctionArg> EnumerateArguments(Type type)
            {
                return type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
                    .Select(p => VariableFunctionArg.Create(p))
                    .Where(a => a != null)
                    .OrderBy(a => a.Index);
            }

            /// <summary>
            /// Scalar is tested before vector. A type deriving from neither base is ScalarOrVector,
            /// and NameWithIdentifer gives it no prefix.
            /// </summary>
            protected override VariableType GetSubType(Type type)
            {
                if (type.IsSubclassOf(typeof(ScalarVariableFunction)))
                    return VariableType.Scalar;
                else if (type.IsSubclassOf(typeof(VectorVariableFunction)))
                    return VariableType.Vector;
                else
                    return VariableType.ScalarOrVector;
            }

            public IList<VariableFunctionArg> Parameters => Arguments;
            public VariableType VariableType => SubType;
            public bool Variadic { get; }

            public string NameWithIdentifer
            {
                get
                {
                    if (this.SubType == VariableType.Scalar)
                        return "$" + this.Name;
                    else if (this.SubType == VariableType.Vector)
                        return "@" + this.Name;
                    else
                        return this.Name;
                }
            }

            /// <summary>
            /// For a variadic scalar Foo with required A and optional B, the result is "$Foo(A,
            /// [B], ...)". It uses ScriptAlias only, with no fallback to other names.
            /// </summary>
            private string FormatUsage()
            {
                var sb = new StringBuilder();

                sb.Append(this.NameWithIdentifer);
                // With no parameters only the prefixed name is produced, with no parentheses, even
                // when the function is variadic.
                if (this.Parameters.Count > 0)
                {
                    sb.Append("(");

                    foreach (var arg in this.Parameters)
                    {
                        if (arg.Optional)
                            sb.Append("[");

                        sb.Append(arg.ScriptAlias);
                        if (arg.Optional)
                            sb.Append("]");

                        sb.Append(", ");
                    }

                    // This strips the ", " added after the last parameter. The Count check above
                    // guarantees at least one was written, so the removal cannot run past the
                    // start.
                    sb.Remove(sb.Length - ", ".Length, ", ".Length);

                    if (this.Variadic)
                        sb.Append(", ...");

                    sb.Append(")");
                }

                return sb.ToString();
            }

            public override ISimpleControl GetIndexHtmRenderer()
            {
                var parms = new StringBuilder();
                if (this.Arguments.Any())
                {
                    parms.Append("(");
                    // Unlike FormatUsage, this uses Name, which falls back to the display name or
                    // property name when there is no script alias. The parentheses are left out
                    // entirely when there are no arguments.
                    parms.Append(string.Join(", ", this.Arguments.Select(a => a.Optional ? "[" + a.Name + "]" : a.Name)));
                    parms.Append(")");
                }

                // The link target is the category path joined to the item's relative URL, for
                // example "functions/" followed by RelativeUrl.
                return new SimpleVirtualCompositeControl(
                    new A(this.TypeCategory + "/" + this.RelativeUrl, this.NameWithIdentifer) { Class = "doc-item-link" },
                    new Span(parms.ToString()) { Class = "doc-item-arguments" },
                    " - ",
                    new Span(this.Description ?? "(no description)")
                );
            }

            public override ISimpleControl GetHtmRenderer(IList<ExtensibleItem> allItems)
            {
                var ctypes = new Div(
                    new H2(this.NameWithIdentifer),
                    new P(this.Description ?? "(none)"),
                    new H4("Script usage:"),
                    new Pre(this.FormatUsage())
                )
                {
                    IsIdRequired = false
                };

                // The parameter table is added only when there are parameters, so functions
                // without any show no empty header.
                if (this.Parameters.Any())
                {
                    ctypes.Controls.Add(
                        new H4("Parameters:"),
                        new Table(
                            new Tr(
                                new Th("Name"),
                                new Th("Description")
                            ),
                            this.Parameters.Select(p => p.AsTableRow(this))
                        )
                        {
                            Class = "styled-table"
                        }
                    );
                }

                if (this.SeeAlso.Any())
                {
                    // Only items in allItems whose Type matches a SeeAlso entry get a link. A
                    // SeeAlso entry with no matching listed item is dropped without a message.
                    var relatedItems = allItems.Where(i =>
                        this.SeeAlso.Select(s => s.Type).Contains(i.Type)
                    );

                    ctypes.Controls.Add(
                        new Div(
                            new H4("See also:"),
                            new Ul(
                                relatedItems.Select(i => new Li(new A(i.Name) { Href = "../" + i.RelativeUrl }))
                            )
                        )
                        {
                            Class = "see-also"
                        }
                    );
                }

                // The example section appears only when ExampleText is neither null nor empty.
                if (!string.IsNullOrEmpty(this.ExampleText))
                {
                    ctypes.Controls.Add(
                        new H4("Example:"),
                        new Pre(this.ExampleText)
                    );
                }

                return ctypes;

            }
        }
        private sealed class VariableFunctionArg : ExtensibleItemArgument
        {
            private VariableFunctionArg(PropertyInfo prop)
                : base(prop)
            {
                // Only the first parameter attribute counts. Without one, Index stays 0 and
                // Optional stays false, and Create then discards the argument.
                var attr = this.Attributes.OfType<VariableFunctionParameterAttribute>().FirstOrDefault();
                if (attr == null)
                    return;
                
                this.Index = attr.Index;
                this.Optional = attr.Optional;
            }

            public static VariableFunctionArg Create(PropertyInfo prop)
            {
                var a = new VariableFunctionArg(prop);
                if (a.Uninclused)
                    return null;

                // A property that is not Uninclused is still rejected here unless it carries the
                // parameter attribute.
                if (a.Attributes.OfType<VariableFunctionParameterAttribute>().FirstOrDefault() == null)
                    return null;

                return a;
            }

            public int Index { get; private set; }
            public bool Optional { get; private set; }
            /// <summary>
            /// The name falls back from the script alias to the display name and then to the
            /// property name, through AH.CoalesceString.
            /// </summary>
            public string Name => AH.CoalesceString(ScriptAlias, DisplayName, this.Info?.Name);

            public override Tr AsTableRow(ExtensibleItem item)
            {
                return new Tr(
                    new Td(
                        new Span("☆ ") { Visible = !this.Optional },
                        new Span(this.Name)
                    ),
                    new Td(
                        new Span(
                            AH.CoalesceString(
                                this.Description,
                                this.DisplayName,
                                System.Text.RegularExpressions.Regex.Replace(this.Info?.Name ?? "", @"(\B[A-Z])", " $1")
                            )
                        )
                    )
                );
            }
        }
        /// <summary>
        /// The function's base class sets its value, and the value picks the $ or @ prefix used in
        /// names and usage lines.
        /// </summary>
        private enum VariableType
        {
            Scalar,
            Vector,
            ScalarOrVector
        }
    }
}
