/*
 * Builds the plan editor for one operation and converts between its script action statement and a
 * string-keyed form model. Every method works from the same property container (a custom model
 * type, the T of an implemented ITemplateContainer<T>, or the operation type). CreateView renders
 * the form fields grouped by category. CreateDpContextInvocation pairs the model from CreateModel
 * with client validators for each property. CreateActionStatement turns the edited dictionary back
 * into an ActionStatement. FromOperationType chooses a custom editor or this class, and
 * GetDynamicValues is the Ajax endpoint whose URL is embedded in validators for properties with
 * suggestion providers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Extensibility;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.Operations;
using Privobex.BuildMaster.Extensibility.Operations;
using Privobex.ExecutionEngine;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.DP;
using Privobex.BuildMaster.Data;
using Privobex.Extensibility.RaftRepositories;
using System.ComponentModel;
using System.Reflection;
using Privobex.Web;
using Newtonsoft.Json;
using System.Web;
using System.Threading.Tasks;
using System.Collections.Specialized;

namespace Privobex.BuildMaster.Web.Controls.Plans
{
    /// <summary>
    /// Provides controls for editing an operation in the plan UI.
    /// </summary>
    public class OperationEditor
    {
        /// <summary>
        /// A bare name is a letter followed by up to 49 letters, digits or underscores, so at most
        /// 50 characters; the braced form also allows hyphens and spaces, as in "{My Var-1}".
        /// </summary>
        private const string VariableNameRegex = @"(([A-Za-z][A-Za-z0-9_]{0,49})|(\{[A-Za-z][A-Za-z0-9-_ ]{0,49}\}))";
        /// <summary>
        /// Accepts a variable reference made of a $, @ or % sigil plus a name in either form, such
        /// as "$Name" or "@{File List}", or an @(...) expression; used as the validation pattern
        /// for output and typed arguments.
        /// </summary>
        private const string ValidExpressionRegex = @"^([$@%](([A-Za-z][A-Za-z0-9_]{0,49})|(\{[A-Za-z][A-Za-z0-9-_ ]{0,49}\})))|(@\(.+\))$";

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationEditor"/> class. Protected
        /// constructor to prevent direct creation.
        /// </summary>
        /// <param name="operationType">Type of the operation.</param>
        /// <param name="context">The operation editor context.</param>
        /// <exception cref="System.ArgumentNullException">context</exception>
        protected OperationEditor(Type operationType, IOperationEditorContext context)
        {
            // Both arguments are required, because every other member reads OperationType and
            // EditorContext without null checks.
            if (operationType == null)
                throw new ArgumentNullException(nameof(operationType));
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            this.OperationType = operationType;
            this.EditorContext = context;

        }
        /// <summary>
        /// Gets the model type.
        /// </summary>
        /// <value>The type of the model.</value>
        public virtual Type ModelType => typeof(Dictionary<string, string>);
        /// <summary>
        /// Gets the type of the operation supported by this editor.
        /// </summary>
        protected Type OperationType { get; }
        /// <summary>
        /// The operation editor context.
        /// </summary>
        protected IOperationEditorContext EditorContext { get; }

        /// <summary>
        /// Gets the property container type.
        /// </summary>
        /// <returns>A <see cref="Type"/> decorated with script element and/or property attributes that are
        /// used to generate arguments and model properties.</returns>
        /// <remarks>
        /// Allows sub-classes to customize source of properties when <see cref="ModelType"/> does not
        /// explicitly decorate the relevate properties with script element and/or property attributes.
        /// </remarks>
        protected virtual Type GetPropertyContainer()
        {
            // if ModelType != typeof(Dictionary<string.string>), assume ModelType is a pseudo-type with relevant properties
            if (this.ModelType != typeof(Dictionary<string, string>))
                return this.ModelType;

            // look for an ITemplateContainer<T> implemented by the operation and use T;
            // otherwise, use the Operation itself as the property container; this is backwards-compatible
            // with previous versions of BuildMaster.
            return (
                from t in OperationType.GetInterfaces()
                where t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ITemplateContainer<>)
                select t.GetGenericArguments()[0]
            ).FirstOrDefault() ?? this.OperationType;
        }

        /// <summary>
        /// Creates the model for the specified action.
        /// </summary>
        /// <param name="action">The action to create a model for.</param>
        /// <returns>
        /// An instance of <see cref="System.Collections.Generic.IDictionary&lt;System.String, System.String&gt;"/> representing the action.
        /// </returns>
        protected virtual object CreateModel(ActionStatement action)
        {
            // The same container is used by CreateView and CreateActionStatement, so all three
            // methods agree on which properties exist.
            var propsType = this.GetPropertyContainer();

            var props = propsType.GetProperties().ToList();

            // Maps positional arguments to property names in the order reflection returns the
            // DefaultProperty attributes; with attributes naming "Path" then "Name", positional[0]
            // fills Path and positional[1] fills Name.
            var positional = propsType.GetCustomAttributes<DefaultPropertyAttribute>().Select(p => p.Name).ToList();

            // Case-insensitive lookup from each script alias to its property name; a property may
            // carry several aliases, and ToDictionary throws if two properties share one alias.
            var nameByAlias = propsType.GetProperties().Where(p => p.GetCustomAttributes<ScriptAliasAttribute>().Any()).SelectMany(property => property.GetCustomAttributes<ScriptAliasAttribute>(), (property, alias) => new { Alias = alias.Alias, Name = property.Name }).ToDictionary(a => a.Alias, a => a.Name, StringComparer.OrdinalIgnoreCase);

            // Every container property starts as a null entry, so the model has a key for each
            // property even when the statement omits it.
            var dict = props.ToDictionary(p => p.Name, p => default(string));

            // Stops at the shorter list: positional arguments beyond the attributed names are
            // ignored, and attributed names without a positional value stay null.
            for (int i = 0; i < action.PositionalArguments.Count && i < positional.Count; i++)
                dict[positional[i]] = action.PositionalArguments[i];
            // Named arguments run after the positional ones, so they overwrite a positional value
            // for the same property; a key that matches no alias is stored under its own name.
            foreach (var a in action.Arguments)
            {
                var name = a.Key;
                if (nameByAlias.TryGetValue(a.Key, out var propertyName))
                    name = propertyName;
                dict[name] = a.Value;
            }
            // Output arguments are applied last and hold variable names, stored as their string
            // form so the model stays all strings.
            foreach (var a in action.OutArguments)
            {
                var name = a.Key;
                if (nameByAlias.TryGetValue(a.Key, out var propertyName))
                    name = propertyName;
                dict[name] = a.Value.ToString();
            }
            return dict;
        }

        /// <summary>
        /// Processes the model.
        /// </summary>
        /// <param name="data">The operation to edit.</param>
        /// <returns>A <see cref="System.Collections.Generic.IDictionary&lt;System.String, System.String&gt;"/> representing the specified instance.</returns>
        protected virtual IDictionary<string, string> ProcessModel(object data)
        {
            // A dictionary model is returned as the same instance, without copying.
            if (data is IDictionary<string, string> dict)
                return dict;

            // For any other model, each public property whose value is non-null becomes a
            // name/string pair; null-valued properties are left out instead of stored as null.
            return data.GetType().GetProperties().Select(p => new { Name = p.Name, Value = p.GetValue(data)?.ToString() }).Where(p => p.Value != null).ToDictionary(o => o.Name, o => o.Value);
        }

        /// <summary>
        /// Creates the view.
        /// </summary>
        /// <param name="statement">The statement to display.</param>
        /// <returns>A control hierarchy representing the specified action or template.</returns>
        public virtual ISimpleControl CreateView(ActionStatement statement)
        {
            // Only properties that pass IsViewProperty are shown, grouped by their category in the
            // order the groups first appear.
            var groups = (from property in this.GetPropertyContainer().GetProperties()
                          where IsViewProperty(property)
                          let args = ArgumentInfo.Get(property)
                          group args by args.Category into argGroups
                          select new
                          {
                              // Uncategorized arguments go under "General"; inside a group, key
                              // arguments come first, then one named "Exists", and the rest keep
                              // reflection order.
                              category = argGroups.Key ?? "General",
                              arguments = argGroups.OrderByDescending(arginfo => arginfo.IsKey).ThenByDescending(arginfo => arginfo.Name == "Exists")
                          }).ToList();

            // A single category renders its fields directly; tabs only appear when there are at
            // least two categories.
            var useTabbedLayout = groups.Count > 1;

            var container = new SimpleVirtualCompositeControl();
            if (useTabbedLayout)
            {
                // Tabs are built in group order, and the loop below adds the tab containers in
                // that same order, so the nth tab lines up with the nth container.
                var tabs = new Ul(from a in groups select new Li(new A(a.category)));
                tabs.Classes.Add("tabs");
                tabs.Classes.Add("underlined");
                container.Controls.Add(tabs);
            }

            foreach (var group in groups)
            {
                // Typed as object because it holds either the composite control's own collection
                // or a tab Div's System.Web collection; the type test before each Add picks the
                // right one.
                object controls;

                if (useTabbedLayout)
                {
                    var tabContainer = new Div { Class = "tab-container" };
                    container.Controls.Add(tabContainer);
                    controls = tabContainer.Controls;
                }
                else
                {
                    controls = container.Controls;
                }

                foreach (var arg in group.arguments)
                {
                    var editorType = arg.EditorType;

                    OperationArgumentEditor editor;
                    if (editorType == null)
                    {
                        editor = new OperationArgumentEditor(arg);
                    }
                    else
                    {
                        // A custom editor type needs a public constructor that takes the
                        // PropertyInfo, as BrowsablePathEditor does; the default editor instead
                        // receives the whole ArgumentInfo.
                        editor = (OperationArgumentEditor)Activator.CreateInstance(editorType, arg.Property);
                    }

                    if (controls is SimpleControlCollection ctls)
                        ctls.Add(editor.GetFormField());
                    else
                        ((System.Web.UI.ControlCollection)controls).Add(editor.GetFormField());
                }
            }

            return container;
        }
        /// <summary>
        /// Creates the dynamic plan operation.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>A <see cref="DpContextInvocation"/> holding the model and its validators.</returns>
        public virtual DpContextInvocation CreateDpContextInvocation(ActionStatement statement)
        {
            // The statement is required because it feeds CreateModel for the returned data.
            if (statement == null)
                throw new ArgumentNullException(nameof(statement));

            var validators = new List<DpValidatedProperty>();

            var type = this.GetPropertyContainer();

            foreach (var p in type.GetProperties())
            {
                // Each container property gets a validator entry, even if it stays empty.
                var validator = new Dictionary<string, object>();

                // Keys set by DpValidate can be overwritten below by Required and Pattern, but a
                // key added later with Add (LiteralValues, RegExpValues, DynamicValueSource)
                // throws if the attribute already set it.
                p.GetCustomAttribute<DpValidateAttribute>()?.ApplyToJsonValidator(validator);

                var settings = ArgumentInfo.Get(p);
                if (settings.IsRequired)
                    validator["Required"] = "true";

                // An output argument receives a variable, so its value must match the
                // variable-expression pattern.
                if (settings.IsOutput)
                    validator["Pattern"] = OperationEditor.ValidExpressionRegex;

                // Unwraps Nullable<T> so that, for example, a bool? property still gets the
                // true/false list.
                var propertyType = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                var valueProvider = p.GetCustomAttribute<SuggestibleValueAttribute>()?.SuggestionProvider;
                bool hasSuggestableValues = valueProvider != null;

                var literalValues = new List<string>();
                var exprValues = new List<string>();

                // A CredentialName property on a container implementing IHasCredentials lists
                // stored credential names instead of any type-based values.
                if (p.Name == "CredentialName" && type.ImplementsInterface(typeof(IHasCredentials)))
                {
                    // The credential type comes from the type argument of IHasCredentials<>; if
                    // none is found, no credential names are added.
                    var credentialInterface = type.GetGenericArgumentsFromAncestor(typeof(IHasCredentials<>)).FirstOrDefault();
                    if (credentialInterface != null)
                    {
                        // Without a ScriptAlias on the credential type, every credential is
                        // offered; otherwise only credentials whose type name equals the alias.
                        var alias = credentialInterface.GetCustomAttribute<ScriptAliasAttribute>()?.Alias;
                        var credentialValues =
                            from c in DB.Credentials_GetCredentials()
                            where alias == null || c.CredentialType_Name == alias
                            select c.Credential_Name;
                        literalValues.AddRange(credentialValues);
                    }
                }
                else if (!hasSuggestableValues)
                {
                    // Type-based lists apply only when there is no suggestion provider, so a
                    // provider replaces the bool, enum or integer suggestions.
                    if (propertyType == typeof(bool))
                    {
                        literalValues.Add("true");
                        literalValues.Add("false");
                    }
                    else if (propertyType.IsEnum)
                    {
                        literalValues.AddRange(Enum.GetNames(propertyType));
                    }
                    else if (propertyType == typeof(int) || propertyType == typeof(long))
                    {
                        // Integer properties get a digits-only pattern instead of a list; "42"
                        // matches, and "$Count" passes through the expression pattern added below.
                        exprValues.Add("^[0-9]+$");
                    }
                }

                if (literalValues.Count > 0 || exprValues.Count > 0 || hasSuggestableValues)
                {
                    // Whenever any suggestion is offered, a variable expression is also accepted
                    // as a value.
                    exprValues.Add(OperationEditor.ValidExpressionRegex);

                    if (literalValues.Count > 0) validator.Add("LiteralValues", literalValues);
                    if (exprValues.Count > 0) validator.Add("RegExpValues", exprValues);
                    if (hasSuggestableValues)
                    {
                        // The "FullName,AssemblyName" form is what Type.GetType resolves in
                        // GetDynamicValues, as in "Ns.MyProvider,MyAssembly".
                        var id = $"{valueProvider.FullName},{valueProvider.Assembly.GetName().Name}";
                        // Query keys match those GetDynamicValues reads; a null context value
                        // becomes an empty parameter, names are URL-encoded, and planType is sent
                        // as its integer value.
                        validator.Add("DynamicValueSource", Ajax.GetUrl(GetDynamicValues) + $"?type={HttpUtility.UrlEncode(id)}"
                            + $"&applicationId={this.EditorContext?.ApplicationId}"
                            + $"&planId={this.EditorContext?.PlanId}"
                            + $"&raftId={this.EditorContext?.RaftId}"
                            + $"&planName={HttpUtility.UrlEncode(this.EditorContext?.PlanName ?? "")}"
                            + $"&planType={(int?)this.EditorContext?.PlanType}"
                        );
                    }
                }

                // Keyed by the ArgumentInfo name, so this must match the model keys the client
                // validates.
                validators.Add(new DpValidatedProperty
                {
                    Name = settings.Name,
                    Validator = validator
                });
            }


            return new DpContextInvocation
            {
                Data = this.CreateModel(statement),
                Validators = validators
            };
        }
        /// <summary>
        /// Creates the action statement.
        /// </summary>
        /// <param name="actionName">Name of the action.</param>
        /// <param name="model">The model.</param>
        /// <returns>An instance of <see cref="ActionStatement"/> representing the specified action name and model.</returns>
        public virtual ActionStatement CreateActionStatement(QualifiedName actionName, object model)
        {
            // Looks up the single-argument overload on the runtime type; it is called through
            // reflection because its Obsolete(error) attribute makes a direct call fail to
            // compile.
            var createAction = this.GetType().GetMethod("CreateActionStatement", new[] { typeof(object) });
            // only call into a subclass's implementation, if defined
            if (createAction != null && createAction.DeclaringType != typeof(OperationEditor))
            {
                try
                {
                    return (ActionStatement)createAction.Invoke(this, new object[] { model });
                }
                catch (TargetInvocationException ex)
                {
                    // Rethrows the subclass's own exception instead of the reflection wrapper.
                    throw ex.InnerException;
                }
            }

            // The default path needs a Dictionary<string, string> model; any other model type
            // throws InvalidCastException here.
            var inputDict = (Dictionary<string, string>)model;

            var convertedArguments = new Dictionary<string, string>();
            var positionalArguments = new List<string>();
            var outputArguments = new Dictionary<string, RuntimeVariableName>();

            Type type = this.GetPropertyContainer();
            // A fresh container instance supplies each property's default value, so the container
            // needs a public parameterless constructor.
            var instance = Activator.CreateInstance(type);

            var orderProps = type.GetCustomAttributes<DefaultPropertyAttribute>().Select(p => p.Name).ToList();
            foreach (var pair in inputDict)
            {
                // Positional values are appended in the dictionary's enumeration order, not in
                // DefaultProperty attribute order.
                if (orderProps.Contains(pair.Key))
                {
                    positionalArguments.Add(pair.Value);
                    continue;
                }

                // Every remaining key must name a public property of the container, or the whole
                // conversion fails.
                var property = type.GetProperty(pair.Key);
                if (property == null)
                    throw new InvalidOperationException(pair.Key + " is not a valid property on " + type.FullName + ".");

                var value = property.GetValue(instance)?.ToString();
                // Values equal to the property's default string are left out; an int property
                // defaulting to 0 with value "0" produces no argument.
                if (value == pair.Value)
                    continue;

                var arg = ArgumentInfo.Get(property);
                // Properties without a script alias cannot be written into the statement and are
                // dropped.
                if (string.IsNullOrEmpty(arg.Alias))
                    continue;

                // Output values are parsed as runtime variable names; other values are kept as raw
                // strings under the alias.
                if (arg.IsOutput)
                    outputArguments.Add(arg.Alias, RuntimeVariableName.Parse(pair.Value));
                else
                    convertedArguments.Add(arg.Alias, pair.Value);
            }

            return new ActionStatement(actionName, convertedArguments, positionalArguments, outputArguments);
        }
        /// <summary>
        /// Gets an editor for the specified operation type.
        /// </summary>
        /// <param name="operationType">Type of the operation.</param>
        /// <param name="context">The operation editor context.</param>
        /// <returns>An instance of <see cref="OperationEditor"/> associated with the specified operation.</returns>
        /// <exception cref="System.ArgumentNullException">operationType</exception>
        /// <exception cref="System.ArgumentException">operationType must be a type that inherits Operation.</exception>
        public static OperationEditor FromOperationType(Type operationType, IOperationEditorContext context) => FromOperationType(operationType, context, true);
        /// <summary>
        /// Validation is skipped only by the obsolete single-argument overload.
        /// </summary>
        private static OperationEditor FromOperationType(Type operationType, IOperationEditorContext context, bool validate)
        {
            if (validate)
            {
                if (operationType == null)
                    throw new ArgumentNullException(nameof(operationType));
                if (!operationType.IsSubclassOf(typeof(Operation)))
                    throw new ArgumentException(operationType.FullName + " does not inherit " + nameof(Operation) + ".");
            }

            // A CustomEditor type is created with its parameterless constructor, so it does not
            // receive the context given here.
            var editor = operationType.GetCustomAttribute<CustomEditorAttribute>()?.EditorType;
            if (editor != null)
                return (OperationEditor)Activator.CreateInstance(editor);

            return new OperationEditor(operationType, context);
        }
        /// <summary>
        /// A property is shown only if it has a getter and setter, has a ScriptAlias, is not
        /// Undisclosed, and is not hidden by Browsable(false) or EditorBrowsable(Never).
        /// </summary>
        private static bool IsViewProperty(PropertyInfo p)
        {
            if (!p.CanRead || !p.CanWrite)
                return false;

            if (!Attribute.IsDefined(p, typeof(ScriptAliasAttribute)))
                return false;

            if (Attribute.IsDefined(p, typeof(UndisclosedAttribute)))
                return false;

            var browsable = p.GetCustomAttribute<BrowsableAttribute>();
            if (browsable?.Browsable == false)
                return false;

            var browsableEditor = p.GetCustomAttribute<EditorBrowsableAttribute>();
            if (browsableEditor?.State == EditorBrowsableState.Never)
                return false;

            return true;
        }
        [AjaxMethod]
        private static async Task GetDynamicValues(HttpContext context)
        {
            // The type name comes from the DynamicValueSource URL; throwOnError makes an
            // unresolvable name fail here instead of returning null.
            var providerType = Type.GetType(context.Request.QueryString["type"], true);
            // The type is checked to implement ISuggestionProvider before an instance is created
            // from it.
            if (!typeof(ISuggestionProvider).IsAssignableFrom(providerType))
                throw new ArgumentException("Invalid suggestion provider type.");
            var provider = (ISuggestionProvider)Activator.CreateInstance(providerType);
            // Posted form values back the configuration indexer, while the query string supplies
            // the plan and application context.
            var cc = new ComponentConfig(context.Request.Form) {
                ApplicationId = AH.ParseInt(context.Request.QueryString["applicationId"]),
                PlanId = AH.ParseInt(context.Request.QueryString["planId"]),
                PlanType = (RaftItemType?)AH.ParseInt(context.Request.QueryString["planType"]),
                RaftId = AH.ParseInt(context.Request.QueryString["raftId"]),
                PlanName = AH.NullIf(context.Request.QueryString["planName"], "")
            };
            // Suggestions are serialized as JSON straight into the response body.
            var output = await provider.GetSuggestionsAsync(cc);
            var serializer = JsonSerializer.CreateDefault();
            context.Response.ContentType = "application/json";
            serializer.Serialize(context.Response.Output, output);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OperationEditor"/> class. Protected
        /// constructor to prevent direct creation.
        /// </summary>
        /// <param name="operationType">Type of the operation.</param>
        /// <exception cref="System.ArgumentNullException">operationType</exception>
        [EditorBrowsable(EditorBrowsableState.Never), Obsolete("Use OperationEditor(Type, IOperationEditorContext) instead", true)]
        protected OperationEditor(Type operationType)
        {
            // This constructor leaves EditorContext null, so members that read it use
            // null-conditional access.
            if (operationType == null)
                throw new ArgumentNullException(nameof(operationType));

            this.OperationType = operationType;
        }

        /// <summary>
        /// Gets an editor for the specified operation type.
        /// </summary>
        /// <param name="operationType">Type of the operation.</param>
        /// <returns>An instance of <see cref="OperationEditor"/> associated with the specified operation.</returns>
        /// <exception cref="System.ArgumentNullException">operationType</exception>
        [EditorBrowsable(EditorBrowsableState.Never), Obsolete("Use FromOperationType(Type, IOperationEditorContext) instead.", true)]
        public static OperationEditor FromOperationType(Type operationType)
        {
            if (operationType == null)
                throw new ArgumentNullException(nameof(operationType));

            // Passes a null context and skips the Operation subclass check.
            return FromOperationType(operationType, null, false);
        }

        /// <summary>
        /// Creates the action statement.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns>An instance of <see cref="ActionStatement"/> representing the specified action name and model.</returns>
        [EditorBrowsable(EditorBrowsableState.Never), Obsolete("Use CreateActionStatement(ActionStatement, object) instead; this is only a shim for SDK compatibility purposes, and will be removed in future SDK version.", true)]
        public virtual ActionStatement CreateActionStatement(object model)
        {
            // The base implementation always throws; CreateActionStatement(QualifiedName, object)
            // calls this only when a subclass overrides it.
            throw new NotSupportedException("Use CreateActionStatement(ActionStatement, object) instead.");
        }

        /// <summary>
        /// One object serves as both the component configuration and the editor context handed to
        /// suggestion providers.
        /// </summary>
        private class ComponentConfig : IComponentConfiguration, IOperationEditorContext
        {
            private NameValueCollection values;

            public ComponentConfig(NameValueCollection values)
            {
                this.values = values;
            }

            /// <summary>
            /// A missing key gives a value wrapping null, since NameValueCollection returns null
            /// for absent names.
            /// </summary>
            public ComponentConfigurationValue this[string propertyName] => new ComponentConfigurationValue(values[propertyName]);
            public int? ApplicationId { get; set; }
            public RaftItemType? PlanType { get; set; }
            public int? RaftId { get; set; }
            public int? PlanId { get; set; }
            public string PlanName { get; set; }

            /// <summary>
            /// The configuration's editor context is this same object, so providers read the plan
            /// properties set from the query string.
            /// </summary>
            object IComponentConfiguration.EditorContext => this;
        }
    }
}
