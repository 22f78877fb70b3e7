/*
 * Turns a plan's script text into an editor model that the web plan editor reads, or falls back to
 * raw text mode with validation messages. ModelBuilder compiles the text, reads its headers and
 * global declarations, unwraps the single named template when the plan is a module, and converts
 * the statement block into visual-editor statements. A failed step sets text mode, copies the
 * original script into the model and returns false, so the model is always usable. TsArgument and
 * TsPredicate convert between engine objects and flat editor shapes. TsLibraryStatement lists the
 * actions a user may insert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Privobex.Extensibility;
using Privobex.Extensibility.RaftRepositories;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Parser;
using Privobex.ExecutionEngine.Parser.Processor;
using Privobex.BuildMaster.Rafts;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.PlanEditor
{
    /// <summary>
    /// Single-use builder: TryBuild may be called once, and Model, CompilerOutput and ScriptBody
    /// are filled in step by step by the static helpers below.
    /// </summary>
    internal sealed class ModelBuilder
    {
        /// <summary>
        /// Set before the build starts, so a second TryBuild call throws even if the first one
        /// failed or threw.
        /// </summary>
        private bool built;

        /// <summary>
        /// Copies the editor flags from an incoming model and parses its PlanId string into a
        /// RaftItemId before delegating to the full constructor.
        /// </summary>
        public ModelBuilder(string planName, string originalScriptText, TsPlanEditor data)
            : this(planName, originalScriptText, data.TextMode, data.IsReadOnly, RaftItemId.TryParse(data.PlanId), data.ActionEditorUrl, data.RenameScriptUrl)
        {
        }
        /// <summary>
        /// Seeds Model with identity and URL fields only; Script, Statements and the other editor
        /// fields keep their defaults until TryBuild runs.
        /// </summary>
        public ModelBuilder(string planName, string originalScriptText, bool preferTextMode, bool isReadOnly, RaftItemId planId, string actionEditorUrl, string renameScriptUrl)
        {
            // ApplicationId, RaftId, PlanId and PlanType all derive from planId, so the model
            // always names the same item that was passed in.
            this.Model = new TsPlanEditor()
            {
                PlanName = planName,
                IsReadOnly = isReadOnly,
                TextMode = preferTextMode,
                ApplicationId = planId.ApplicationId.Id,
                RaftId = planId.RaftId.Id,
                PlanId = planId.ToString(),
                PlanType = planId.ItemType,
                ActionEditorUrl = actionEditorUrl,
                RenameScriptUrl = renameScriptUrl
            };

            // Kept apart from Model.Script, which is only filled when the editor falls back to
            // text mode.
            this.OriginalScriptText = originalScriptText;
        }

        private string PlanName { get { return this.Model.PlanName; } }
        public string OriginalScriptText { get; }
        public bool IsReadOnly { get { return this.Model.IsReadOnly; } }

        public int? ApplicationId { get { return this.Model.ApplicationId; } }
        public TsPlanEditor Model { get; set; }
        public ScriptProcessorOutput CompilerOutput { get; set; }
        /// <summary>
        /// Statement block converted into visual statements: the whole script for plans, or the
        /// template body for modules.
        /// </summary>
        private ScopedStatementBlock ScriptBody { get; set; }

        /// <summary>
        /// Compiles script into a model
        /// </summary>
        public bool TryBuild(RaftItemType raftItemType, bool isInitialLoad)
        {
            // Guards against reuse, because the helpers overwrite Model fields and would mix
            // results from two runs.
            if (this.built)
                throw new InvalidOperationException("Already Built");
            this.built = true;

            // Returns false when any stage fell back to text mode with errors; true also covers a
            // script kept in text mode without errors.
            return TryBuildModel(this, raftItemType, isInitialLoad);
        }

        /// <summary>
        /// Tries to compile the script from the builder; if it fails, the builder is set to text mode
        /// </summary>
        private static bool TryCompile(ModelBuilder builder)
        {
            // A compiler exception is treated like a fatal parse error, except that its message
            // and a fixed explanation become the validation errors.
            try
            {
                builder.CompilerOutput = Compiler.CompileText(builder.OriginalScriptText);
            }
            catch (Exception ex)
            {
                // Only the stack trace goes to the log; the exception message is shown to the user
                // below.
                Logger.Log(MessageLevel.Error, "Fatal OtterScript Compile Error", "PlanEditor", ex.StackTrace);
                // Text mode plus the original script lets the user keep editing and saving the raw
                // text.
                builder.Model.TextMode = true;
                builder.Model.Script = builder.OriginalScriptText;
                builder.Model.ValidationErrors = new[]
                {
                    "[FATAL] The compiler crashed while processing this script with the following message:",
                    ex.Message ?? "Null ex.Message",
                    "The full stack trace has been logged; please submit this script text, and the stack trace in your error log to support@vendor.example, as this should never happen."
                };
                return false;
            }

            // A null Script means parsing failed outright; otherwise warnings may exist but a
            // model can still be built.
            if (builder.CompilerOutput.Script != null)
            {
                var desc = new StringBuilder();
                var otherHeaders = new List<String>();

                // Headers are sorted into three kinds; only unrecognized ones are kept in
                // AdditionalHeaders so they are not lost from the model.
                foreach (string header in builder.CompilerOutput.AdditionalHeaders)
                {
                    // A UseTextMode header makes TryBuildModel stop after compilation and skip the
                    // visual conversion.
                    if (String.Equals(header, "UseTextMode", StringComparison.OrdinalIgnoreCase))
                    {
                        builder.Model.TextMode = true;
                    }
                    else if (header.StartsWith("Description ", StringComparison.OrdinalIgnoreCase))
                    {
                        // Each description header adds one line, so "Description   Deploys app  "
                        // contributes "Deploys app" and several such headers form a multi-line
                        // description.
                        desc.AppendLine(header.Substring("Description ".Length).Trim());
                    }
                    else
                    {
                        otherHeaders.Add(header);
                    }
                }
                builder.Model.AdditionalHeaders = otherHeaders;

                // Left null when no description header exists, rather than set to an empty string.
                if (desc.Length > 0)
                    builder.Model.PlanDescription = desc.ToString();

                // Only top-level global declarations are collected, in script order; other
                // statements stay for the visual conversion.
                var declares = new List<TsArgument>();
                foreach (var stmt in builder.CompilerOutput.Script.Statements)
                {
                    var gDecl = stmt as DeclareGlobalStatement;
                    if (gDecl != null)
                    {
                        // Keeps the declared value as the argument's Value, with the variable type
                        // lowercased.
                        declares.Add(TsArgument.FromRuntimeVariableName(gDecl.VariableName, gDecl.VariableValue));
                    }
                }
                builder.Model.GlobalDeclarations = declares;

                return true;
            }
            else
            {
                //fatal parsing error; show in text mode
                builder.Model.TextMode = true;
                // Text mode is entered here before returning false, so callers need not set it
                // themselves.
                builder.Model.Script = builder.OriginalScriptText;
                // A deferred query over the compiler errors; an error without a line number shows
                // as "Line -1".
                builder.Model.ValidationErrors = builder.CompilerOutput.Errors.Select(e => string.Format("[{0}] Line {1}: {2}", e.Level, e.LineNumber ?? -1, e.Message));
                return false;
            }
        }
        /// <summary>
        /// Unwraps the named template outer block
        /// </summary>
        private static bool TryUnwrapTemplate(ModelBuilder builder, bool isInitialLoad)
        {
            // Requires a successful TryCompile first; output.Script is then assumed non-null.
            if (builder?.CompilerOutput == null)
                throw new InvalidOperationException("No CompilerOutput");

            var output = builder.CompilerOutput;

            //unwrap template statement, lock it in
            NamedTemplate template = output.Script.Templates.Select(k => k.Value).FirstOrDefault();
            // Rejects anything other than exactly one template and no loose statements; on first
            // load the template name must also equal the plan name, while later loads accept any
            // single template.
            if (template == null
                || output.Script.Statements.Count != 0 //only valid when block is empty
                || output.Script.Templates.Count != 1 //more than 1 would render other templates unable to be invoked
                || (isInitialLoad && template.Name != builder.PlanName) //template name must match for initialization, but any template is OK after load
                )
            {
                builder.Model.TextMode = true;
                builder.Model.Script = builder.OriginalScriptText;
                builder.Model.ValidationErrors = new[]
                               {
                                    "This script is not in an expected format; a template plan must contain a single named template block with a name that matches the template name. " + 
                                    "This could happen if the script file was edited directly, or some other error occurred while saving. The template cannot be edited in visual mode until this is resolved.  ",
                                    "If you FORCE SAVE, this template will not be able to be called by any other plans."
                               };
                return false;
            }
            // Template name, inputs and outputs are stored separately so the editor can show the
            // signature apart from the body.
            builder.Model.TemplateName = template.Name;
            // Parameters are split on IsOut: inputs keep their default value, outputs go to
            // TemplateOutputArguments.
            builder.Model.TemplateArguments = template.Parameters.Where(p => !p.Value.IsOut).Select(p => TsArgument.FromTemplateArgumentInfo(p.Value)).ToList();
            builder.Model.TemplateOutputArguments = template.Parameters.Where(p => p.Value.IsOut).Select(p => TsArgument.FromTemplateArgumentInfo(p.Value)).ToList();
            // Only the template body goes on to visual conversion; the template wrapper itself is
            // rebuilt from the model fields.
            builder.ScriptBody = template.Body;
            return true;
        }
        /// <summary>
        /// Attempts to set the TsStatements property on the editor from the script body of the builder; if it fails, the builder is set to text mode
        /// </summary>
        private static bool TrySetTsStatements(ModelBuilder builder)
        {
            // Requires TryBuildModel to have set ScriptBody from either the script or the
            // unwrapped template.
            if (builder?.ScriptBody == null)
                throw new InvalidOperationException("No ScriptBody");
            try
            {
                // A conversion exception here means the script compiled but the visual editor
                // cannot represent it, so the user gets the raw text instead.
                builder.Model.Statements = TsStatement.FromStatementBlock(builder.ScriptBody);
                return true;
            }
            catch (Exception ex)
            {
                // The same fallback as a compiler crash, with a message that blames the visual
                // editor rather than the compiler.
                Logger.Log(MessageLevel.Error, "Fatal OtterScript Visual Editor Error", "PlanEditor", ex.StackTrace);
                builder.Model.TextMode = true;
                builder.Model.Script = builder.OriginalScriptText;
                builder.Model.ValidationErrors = new[]
                               {
                                   "[ERROR] The visual editor crashed while trying to process a (valid/compiled) script with the following message:",
                                   ex.Message ?? "Null ex.Message",
                                   "The full stack trace has been logged; please submit this script text, and the stack trace in your error log to support@vendor.example, as this should never happen."
                               };
                return false;
            }
        }

        /// <summary>
        /// Runs compile, then the text-mode shortcut, then the empty-script shortcut, then template
        /// unwrapping for modules, then statement conversion; each failing stage has already put
        /// the model into text mode.
        /// </summary>
        private static bool TryBuildModel(ModelBuilder builder, RaftItemType raftItemType, bool isInitialLoad)
        {
            //compile the script
            if (!TryCompile(builder))
                return false;
            //skip trying to make a model if the builder is already in text mode (no point), or there's no script
            if (builder.Model.TextMode)
            {
                // This branch is only reached after a successful compile, when text mode came from
                // the constructor or a UseTextMode header, so it reports success without errors.
                builder.Model.Script = builder.OriginalScriptText;
                // Modules in text mode still report their template name when there is exactly one
                // template; otherwise TemplateName is null.
                if (raftItemType == RaftItemType.Module)
                    builder.Model.TemplateName = builder.CompilerOutput?.Script?.Templates?.Count == 1 ? builder.CompilerOutput.Script.Templates.Single().Value?.Name : null;
                return true; //success, more or less; we've ensured that the script is fine
            }
            // An empty script compiles and returns success with the default empty Statements, so
            // new plans open in visual mode.
            if (string.IsNullOrEmpty(builder.OriginalScriptText))
                return true; //success - the user didn't actually want to compile anything
            //named templates are kinda different; so lets un-wrap them
            if (raftItemType == RaftItemType.Module)
            {
                // Modules must be one wrapped template; a failure here has already switched to
                // text mode.
                if (!TryUnwrapTemplate(builder, isInitialLoad))
                    return false;
            }
            else
            {
                // Non-module plans use the whole compiled script as the body.
                builder.ScriptBody = builder?.CompilerOutput.Script;
            }
            //now try to set the tsStatements property; this will set the builder to text mode if it fails
            if (!TrySetTsStatements(builder))
                return false;

            return true;
        }
    }
    /// <summary>
    /// Flat, string-typed form of a variable or template parameter for the editor; Type holds a
    /// lowercased value type name.
    /// </summary>
    public class TsArgument
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
        public bool IsOut { get; set; }
        public string Default { get; set; }

        /// <summary>
        /// Name and type come from the parameter's variable name; Value stays null because a
        /// template parameter carries only a default.
        /// </summary>
        public static TsArgument FromTemplateArgumentInfo(TemplateArgumentInfo arg)
        {
            return new TsArgument()
            {
                Name = arg.Name.Name,
                Type = arg.Name.Type.ToString().ToLower(),
                IsOut = arg.IsOut,
                Default = arg.DefaultValue
            };
        }
        /// <summary>
        /// An output argument keeps no default value; an input argument keeps Default.
        /// </summary>
        public TemplateArgumentInfo ToTemplateArgumentInfo()
        {
            RuntimeValueType varType;
            // Type is parsed case-insensitively, so the lowercase names written by the From
            // methods parse back; an unrecognized Type leaves varType at the enum's default value.
            Enum.TryParse<RuntimeValueType>(this.Type, true, out varType);
            if (this.IsOut)
                return new TemplateArgumentInfo(new RuntimeVariableName(this.Name, varType), isOut: true);
            return new TemplateArgumentInfo(new RuntimeVariableName(this.Name, varType), defaultValue: this.Default);
        }
        /// <summary>
        /// Same parsing rule as ToTemplateArgumentInfo, without the out flag or default.
        /// </summary>
        public RuntimeVariableName ToRuntimeVariableName()
        {
            RuntimeValueType varType;
            Enum.TryParse<RuntimeValueType>(this.Type, true, out varType);
            return new RuntimeVariableName(this.Name, varType);
        }
        /// <summary>
        /// value is optional, so global declarations carry their initial value and other callers
        /// can leave it null.
        /// </summary>
        public static TsArgument FromRuntimeVariableName(RuntimeVariableName var, string value = null)
        {
            return new TsArgument()
            {
                Name = var.Name,
                Type = var.Type.ToString().ToLower(),
                Value = value
            };
        }
    }

    /// <summary>
    /// Entry in the action library the editor offers for insertion, built from extension
    /// components.
    /// </summary>
    public class TsLibraryStatement
    {
        public string StatementType { get; set; }
        public string ActionName { get; set; }
        public string TemplateName { get; set; }
        public string ShortDescription { get; set; }
        public string LongDescription { get; set; }
        public string VariableName { get; set; }
        public IEnumerable<string> PositionalArguments { get; set; }
        public IEnumerable<string> Tags { get; set; } = Enumerable.Empty<string>();
        public IEnumerable<TsArgument> TemplateArguments { get; set; } = Enumerable.Empty<TsArgument>();
        public IEnumerable<TsArgument> TemplateOutputArguments { get; set; } = Enumerable.Empty<TsArgument>();

        /// <summary>
        /// Lazily yields one action entry per visible component, so the attribute checks run only
        /// as the caller enumerates.
        /// </summary>
        public static IEnumerable<TsLibraryStatement> FromOperationComponents(IEnumerable<ExtensionComponent> operationComponents)
        {
            foreach (ExtensionComponent component in operationComponents)
            {
                // Components marked Undisclosed are left out of the library entirely.
                if (component.ComponentType.GetCustomAttribute<UndisclosedAttribute>() != null)
                    continue;

                // Components hidden from editor browsing with EditorBrowsableState.Never are also
                // left out; other states are listed.
                var editorBrowsable = component.ComponentType.GetCustomAttribute<System.ComponentModel.EditorBrowsableAttribute>();
                if (editorBrowsable != null && editorBrowsable.State == System.ComponentModel.EditorBrowsableState.Never)
                    continue;
                // The namespace comes from the type's attribute, then the assembly's attribute,
                // then the assembly's own name.
                var namespaceOpts = component.ComponentType.GetCustomAttribute<ScriptNamespaceAttribute>() 
                    ?? component.ComponentType.Assembly.GetCustomAttribute<ScriptNamespaceAttribute>() 
                    ?? new ScriptNamespaceAttribute(component.ComponentType.Assembly.GetName().Name);
                // Without an alias attribute, the component's class name is used as its script
                // name.
                var aliasOpts = component.ComponentType.GetCustomAttribute<ScriptAliasAttribute>() ?? new ScriptAliasAttribute(component.ComponentType.Name);
                // PreferUnqualified drops the namespace, so the action is inserted by its alias
                // alone.
                var qname = namespaceOpts.PreferUnqualified ? new QualifiedName(aliasOpts.Alias) : new QualifiedName(aliasOpts.Alias, namespaceOpts.Namespace);

                // Component Name and Description become the short and long descriptions shown in
                // the library.
                yield return new TsLibraryStatement()
                {
                    StatementType = TsStatementType.ActionStatement,
                    ActionName = qname.ToString(),
                    Tags = component.Tags,
                    ShortDescription = component.Name,
                    LongDescription = component.Description
                };
            }
        }
    }

    /// <summary>
    /// Editor model exchanged with the web page: plan identity, editor settings, and either visual
    /// statements or raw script plus errors.
    /// </summary>
    public sealed class TsPlanEditor
    {
        public bool DoSave { get; set; }
        public bool IsReadOnly { get; set; }
        public int? ApplicationId { get; set; }
        public string PlanId { get; set; }
        public int? RaftId { get; set; }
        public RaftItemType? PlanType { get; set; }
        public string PlanName { get; set; }
        /// <summary>
        /// Fixed flags that tell the page which product variant is running.
        /// </summary>
        public bool IsOtter { get { return false; } }
        public bool IsBuildMaster { get { return true; } }
        /// <summary>
        /// Read from configuration on each access rather than stored in the model.
        /// </summary>
        public bool ShowDeployable { get { return BuildMasterConfig.Legacy.Deployables; } }
        public string ActionEditorUrl { get; set; }
        public string RenameScriptUrl { get; set; }
        #region script editor model stuff
        public string Script { get; set; }
        /// <summary>
        /// Collection defaults are empty sequences, so a build that stops early still leaves no
        /// null collections for readers.
        /// </summary>
        public IEnumerable<string> ValidationErrors { get; set; } = Enumerable.Empty<string>();
        public bool TextMode { get; set; }
        public string TemplateName { get; set; }
        public IEnumerable<TsArgument> TemplateArguments { get; set; } = Enumerable.Empty<TsArgument>();
        public IEnumerable<TsArgument> TemplateOutputArguments { get; set; } = Enumerable.Empty<TsArgument>();
        public string PlanDescription { get; set; }
        public IEnumerable<TsStatement> Statements { get; set; } = Enumerable.Empty<TsStatement>();
        public IEnumerable<TsArgument> GlobalDeclarations { get; set; } = Enumerable.Empty<TsArgument>();
        public IEnumerable<string> AdditionalHeaders { get; set; } = Enumerable.Empty<string>();
        #endregion
    }

    /// <summary>
    /// Flat, recursive editor form of a condition; Value1 and Value2 hold comparison operands,
    /// Predicates holds child conditions.
    /// </summary>
    public class TsPredicate
    {
        public string PredicateType { get; set; }
        public string Value1 { get; set; }
        public string Value2 { get; set; }
        /// <summary>
        /// Used for and, or and not conditions; comparison and true conditions ignore it.
        /// </summary>
        public IEnumerable<TsPredicate> Predicates { get; set; } = Enumerable.Empty<TsPredicate>();

        private IEnumerable<Predicate> GetPredicates()
        {
            return (this.Predicates ?? Enumerable.Empty<TsPredicate>()).Select(t => t.ToPredicate());
        }
        /// <summary>
        /// Lazy conversion of engine child predicates into editor form.
        /// </summary>
        private static IEnumerable<TsPredicate> GetValues(IEnumerable<Predicate> predicates)
        {
            return predicates.Select(p => TsPredicate.FromPredicate(p));
        }

        /// <summary>
        /// Dispatches on the runtime predicate type; And and Or keep every child, Not always yields
        /// exactly one child.
        /// </summary>
        public static TsPredicate FromPredicate(Predicate predicate)
        {
            if (predicate is AndPredicate)
            {
                return TsPredicate.FromAndPredicate((AndPredicate)predicate);
            }
            else if (predicate is EqualityPredicate)
            {
                return TsPredicate.FromEqualityPredicate((EqualityPredicate)predicate);
            }
            else if (predicate is InequalityPredicate)
            {
                return TsPredicate.FromInequalityPredicate((InequalityPredicate)predicate);
            }
            else if (predicate is NotPredicate)
            {
                return TsPredicate.FromNotPredicate((NotPredicate)predicate);
            }
            else if (predicate is OrPredicate)
            {
                return TsPredicate.FromOrPredicate((OrPredicate)predicate);
            }
            else if (predicate is TruePredicate)
            {
                return TsPredicate.FromTruePredicate((TruePredicate)predicate);
            }
            else
            {
                // Any predicate subtype not listed above cannot be shown in the editor, so
                // conversion stops with an exception.
                throw new ArgumentOutOfRangeException("predicate");
            }
        }
        /// <summary>
        /// Dispatches on PredicateType; a composite with no children yields null, which the last
        /// line replaces with a true predicate.
        /// </summary>
        public Predicate ToPredicate()
        {
            Predicate predicate = null;
            if (PredicateType == TsPredicateType.AndPredicate)
            {
                predicate = this.ToAndPredicate();
            }
            else if (PredicateType == TsPredicateType.EqualityPredicate)
            {
                predicate = this.ToEqualityPredicate();
            }
            else if (PredicateType == TsPredicateType.InequalityPredicate)
            {
                predicate = this.ToInequalityPredicate();
            }
            else if (PredicateType == TsPredicateType.NotPredicate)
            {
                predicate = this.ToNotPredicate();
            }
            else if (PredicateType == TsPredicateType.OrPredicate)
            {
                predicate = this.ToOrPredicate();
            }
            else if (PredicateType == TsPredicateType.TruePredicate)
            {
                predicate = this.ToTruePredicate();
            }
            else
            {
                // An unknown or null PredicateType cannot be converted and throws.
                throw new InvalidOperationException();
            }
            // For example an "and" with no children becomes TruePredicate("true"), so an empty
            // group in the editor always holds.
            return predicate ?? new TruePredicate("true");
        }
        /// <summary>
        /// One child collapses to that child, so And[A] becomes plain A and does not round-trip as
        /// an and.
        /// </summary>
        private Predicate ToAndPredicate()
        {
            var preds = Predicates.ToList();
            // Children are recursed through ToPredicate, so an empty nested group inside the list
            // also becomes a true predicate.
            if (preds.Count == 0)
                return null;
            else if (preds.Count == 1)
                return preds[0].ToPredicate();
            else
                return new AndPredicate(preds.Select(k => k.ToPredicate()));
        }
        /// <summary>
        /// Children are converted lazily through GetValues.
        /// </summary>
        private static TsPredicate FromAndPredicate(AndPredicate predicate)
        {
            return new TsPredicate()
            {
                PredicateType = TsPredicateType.AndPredicate,
                Predicates = TsPredicate.GetValues(predicate.Values)
            };
        }
        private Predicate ToEqualityPredicate()
        {
            return new EqualityPredicate(this.Value1, this.Value2);
        }
        private static TsPredicate FromEqualityPredicate(EqualityPredicate predicate)
        {
            return new TsPredicate()
            {
                PredicateType = TsPredicateType.EqualityPredicate,
                Value1 = predicate.Value1,
                Value2 = predicate.Value2
            };
        }
        private Predicate ToInequalityPredicate()
        {
            return new InequalityPredicate(this.Value1, this.Value2);
        }
        private static TsPredicate FromInequalityPredicate(InequalityPredicate predicate)
        {
            return new TsPredicate()
            {
                PredicateType = TsPredicateType.InequalityPredicate,
                Value1 = predicate.Value1,
                Value2 = predicate.Value2
            };
        }
        /// <summary>
        /// Several children are combined with And before negation: Not over A and B becomes
        /// Not(And(A, B)).
        /// </summary>
        private Predicate ToNotPredicate()
        {
            // Zero children returns null, which ToPredicate turns into a true predicate, not a
            // negated one.
            var preds = Predicates.ToList();
            if (preds.Count == 0)
                return null;
            else if (preds.Count == 1)
                return new NotPredicate(preds[0].ToPredicate());
            else
                return new NotPredicate(new AndPredicate(preds.Select(k => k.ToPredicate())));
        }
        /// <summary>
        /// Wraps the single negated predicate as the only child, matching the one-child case of
        /// ToNotPredicate.
        /// </summary>
        private static TsPredicate FromNotPredicate(NotPredicate predicate)
        {
            return new TsPredicate() { PredicateType = TsPredicateType.NotPredicate, Predicates = new[] { TsPredicate.FromPredicate(predicate.Value) } };
        }
        /// <summary>
        /// Same shape as ToAndPredicate: none gives null, one collapses to the child, more become
        /// an OrPredicate.
        /// </summary>
        private Predicate ToOrPredicate()
        {
            var preds = Predicates.ToList();
            if (preds.Count == 0)
                return null;
            else if (preds.Count == 1)
                return preds[0].ToPredicate();
            else
                return new OrPredicate(preds.Select(k => k.ToPredicate()));
        }
        private static TsPredicate FromOrPredicate(OrPredicate predicate)
        {
            return new TsPredicate()
            {
                PredicateType = TsPredicateType.OrPredicate,
                Predicates = TsPredicate.GetValues(predicate.Values)
            };
        }
        /// <summary>
        /// Value1 carries the predicate's text, as filled by FromTruePredicate.
        /// </summary>
        private Predicate ToTruePredicate()
        {
            return new TruePredicate(this.Value1);
        }
        /// <summary>
        /// Only Value1 is set; Value2 and Predicates keep their defaults.
        /// </summary>
        private static TsPredicate FromTruePredicate(TruePredicate predicate)
        {
            return new TsPredicate()
            {
                PredicateType = TsPredicateType.TruePredicate,
                Value1 = predicate.Value
            };
        }
    }
}
