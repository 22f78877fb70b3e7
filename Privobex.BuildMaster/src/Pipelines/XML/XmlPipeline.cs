/*
 * Reads a pipeline definition from XML into the Pipeline model. Load parses the text and wraps the
 * root. Each nested class is a thin view over one XElement that checks its element name on
 * construction and reads members on demand through the base-class helpers. ToPipeline, ToStage,
 * ToGate and ToTarget copy those values into model objects. Variables are stored as JSON text and
 * decoded by the nested serializer. Event listeners, automatic approvals and importer templates
 * are persisted-object XML handed to Persistence.
 */
using System.Collections.Immutable;
using System.Xml.Linq;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Infrastructure;
using Privobex.BuildMaster.Variables;
using Privobex.Diagnostics;
using Privobex.Extensibility.Configurations;
using Privobex.Extensibility.EventListeners;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Pipelines.XML;

internal sealed class XmlPipeline : XmlPipelineElement
{
    /// <summary>
    /// A missing root throws here. A root with the wrong name throws InvalidDataException from the
    /// constructor's ValName check.
    /// </summary>
    public static XmlPipeline Load(TextReader xmlText)
    {
        var doc = XDocument.Load(xmlText);
        if (doc.Root == null)
            throw new InvalidDataException("Invalid XML (Root Missing).");

        return new XmlPipeline(doc.Root);
    }

    private XmlPipeline(XElement el) : base(el)
    {
        this.ValName("Privobex.BuildMaster.Pipelines.Pipeline");
    }

    /// <summary>
    /// Each property's own name selects the attribute or child it reads under Properties, so
    /// renaming one of these changes which XML it reads.
    /// </summary>
    private string? Name => this.PropVal();
    private string? Color => this.PropVal();
    private string? Description => this.PropVal();
    private bool EnforceStageSequence => this.PropBVal();
    private IEnumerable<XmlPipelineStage> Stages => this.PropXArrVal<XmlPipelineStage>();
    /// <summary>
    /// When Properties or Variables is absent, null is passed on and the serializer returns an
    /// empty case-insensitive dictionary.
    /// </summary>
    private IDictionary<string, VariableValueJsonModel> Variables
    {
        get {
            var ser = new XmlPipelineVariableValueJsonModelSerializer();
            var element = this.El.Element("Properties")?.Element("Variables");
            return (IDictionary<string, VariableValueJsonModel>)ser.Deserialize(element!);
        }
    }
    /// <summary>
    /// Only the first child of the PostDeploymentOptions element is used.
    /// </summary>
    private XmlPipelinePostDeploymentOptions? PostDeploymentOptions => this.PropXArrVal<XmlPipelinePostDeploymentOptions>().FirstOrDefault();

    /// <summary>
    /// Getters re-read the XML on every access, so PostDeploymentOptions builds a new wrapper each
    /// time it is touched here. When it is absent, a freshly constructed options object with its
    /// own defaults is used.
    /// </summary>
    public Pipeline ToPipeline() => new()
    {
        Name = this.Name,
        Color = this.Color,
        Description = this.Description,
        EnforceStageSequence = this.EnforceStageSequence,
        Stages = this.Stages.Select(s => s.ToStage()).ToList(),
        Variables = Variables,
        PostDeploymentOptions = PostDeploymentOptions == null ? new PipelinePostDeploymentOptions { }
            : new PipelinePostDeploymentOptions
            {
                CancelReleases = PostDeploymentOptions.CancelReleases,
                CreateRelease = PostDeploymentOptions.CreateRelease,
                DeployRelease = PostDeploymentOptions.DeployRelease,
            }
    };

    /// <summary>
    /// Days come from Item children. Start and end times stay raw strings with no parsing.
    /// </summary>
    private sealed class XmlDeploymentWindow : XmlPipelineElement
    {
        public XmlDeploymentWindow(XElement el) : base(el)
        {
            this.ValName("Privobex.BuildMaster.Pipelines.DeploymentWindow");
        }

        public IEnumerable<string> Days => this.PropSArrVal();
        public string? StartTime => this.PropVal();
        public string? EndTime => this.PropVal();
    }

    private sealed class XmlGroupApproval : XmlPipelineElement
    {
        public XmlGroupApproval(XElement el) : base(el)
        {
            this.ValName("Privobex.BuildMaster.Pipelines.GroupApproval");
        }

        public string? Name => this.PropVal();
        public string? Description => this.PropVal();
        /// <summary>
        /// A missing attribute becomes "0". Whenever AH.ParseInt yields null, Count falls back to
        /// 0.
        /// </summary>
        public int Count => AH.ParseInt(this.PropVal() ?? "0") ?? 0;
    }

    private sealed class XmlPipelinePostDeploymentOptions : XmlPipelineElement
    {
        public XmlPipelinePostDeploymentOptions(XElement el) : base(el)
        {
            this.ValName("Privobex.BuildMaster.Pipelines.PipelinePostDeploymentOptions");
        }

        public string? Name => this.PropVal();
        public string? Description => this.PropVal();
        public bool CreateRelease => this.PropBVal();
        public bool CancelReleases => this.PropBVal();

        /// <summary>
        /// Unlike CreateRelease and CancelReleases, which need exactly "True", this is true unless
        /// the attribute is exactly "False". A missing attribute therefore gives true.
        /// </summary>
        public bool DeployRelease {
            get {
                var value = this.PropVal();
                return value != bool.FalseString;
            }
        }
    }


    private sealed class XmlPipelineStage : XmlPipelineElement
    {
        public XmlPipelineStage(XElement el) : base(el)
        {
            this.ValName("Privobex.BuildMaster.Pipelines.PipelineStage");
        }

        public string? Name => this.PropVal();
        public string? Description => this.PropVal();

        public TargetExecutionMode TargetExecutionMode => this.PropEnumVal<TargetExecutionMode>();

        public IEnumerable<XmlPipelineStageTarget> Targets => this.PropXArrVal<XmlPipelineStageTarget>();

        public XmlPipelineStageGate? Gate => this.PropXArrVal<XmlPipelineStageGate>().FirstOrDefault();

        public string? PostDeploymentPlan => this.PropVal();

        /// <summary>
        /// Each child is deserialized on its own. A failing one is logged and skipped, so the rest
        /// of the stage still loads. A new list is built on every access.
        /// </summary>
        public IEnumerable<EventListenerBase> PostDeploymentEventListeners {
            get {
                var listeners = new List<EventListenerBase>();
                var pelsNode = this.El.Element("Properties")?.Element(nameof(this.PostDeploymentEventListeners));
                if(pelsNode != null) {
                    foreach(var l in pelsNode.Elements()) {
                        try {
                            listeners.Add((EventListenerBase)Persistence.DeserializeFromPersistedObjectXml(l.ToString()));
                        }
                        catch(Exception ex) {
                            Logger.Warning($"The event listener {l.Name} could not be deserialized {ex.Message}) and will be ignored; edit the corresponding pipeline and save to clear this warning.");
                        }
                    }
                }
                return listeners;
            }
        }

        public bool AutoPromote => this.PropBVal();

        public bool? AllowMultipleActiveBuilds {
            get {
                // Only the exact strings "True" and "False" map to a value. A missing attribute or
                // any other text gives null.
                return this.PropVal() switch {
                    "True" => true,
                    "False" => false,
                    _ => default(bool?)
                };
            }
        }
        public IDictionary<string, VariableValueJsonModel> Variables {
            get {
                var ser = new XmlPipelineVariableValueJsonModelSerializer();
                var element = this.El.Element("Properties")?.Element("Variables");
                return (IDictionary<string, VariableValueJsonModel>)ser.Deserialize(element!);
            }
        }

        /// <summary>
        /// A stage without a Gate element gets a newly constructed default gate.
        /// </summary>
        public PipelineStage ToStage() => new()
        {
            Name = this.Name,
            Description = this.Description,
            TargetExecutionMode = this.TargetExecutionMode,
            Targets = this.Targets.Select(t => t.ToTarget()).ToList(),
            Gate = this.Gate?.ToGate() ?? new(),
            PostDeploymentEventListeners = this.PostDeploymentEventListeners.ToList(),
            AutoPromote = this.AutoPromote,
            AllowMultipleActiveBuilds = this.AllowMultipleActiveBuilds,
            Variables = this.Variables
        };
    }

    private sealed class XmlPipelineStageGate : XmlPipelineElement
    {
        public XmlPipelineStageGate(XElement el) : base(el)
        {
            this.ValName("Privobex.BuildMaster.Pipelines.PipelineStageGate");
        }

        public IEnumerable<XmlUserApproval> UserApprovals => this.PropXArrVal<XmlUserApproval>();
        public IEnumerable<XmlGroupApproval> GroupApprovals => this.PropXArrVal<XmlGroupApproval>();
        public IEnumerable<XmlDeploymentWindow> DeploymentWindows => this.PropXArrVal<XmlDeploymentWindow>();
        /// <summary>
        /// Deserialization is deferred until enumeration, which happens in ToGate's ToList. Unlike
        /// stage event listeners, failures here are not caught. A missing element yields an empty
        /// sequence.
        /// </summary>
        public IEnumerable<global::Privobex.Extensibility.PromotionRequirements.PromotionRequirement> AutomaticApprovals {
            get {
                return this.El.Element("Properties")
                    ?.Element("AutomaticApprovals")
                    ?.Elements()
                    ?.Select(e => Persistence.DeserializeFromPersistedObjectXml<global::Privobex.Extensibility.PromotionRequirements.PromotionRequirement>(e.ToString(), true))
                ?? Enumerable.Empty<global::Privobex.Extensibility.PromotionRequirements.PromotionRequirement>();
            }
        }



        public PipelineStageGate ToGate() => new()
        {
            UserApprovals = this.UserApprovals.Select(u => new UserApproval { Name = u.Name, Description = u.Description }).ToList(),
            GroupApprovals = this.GroupApprovals.Select(g => new GroupApproval { Name = g.Name, Description = g.Description, Count = g.Count }).ToList(),
            DeploymentWindows = this.DeploymentWindows.Select(d => new DeploymentWindow { Days = d.Days.ToArray(), EndTime = d.EndTime, StartTime = d.StartTime}).ToList(),
            AutomaticApprovals = this.AutomaticApprovals.ToList()
        };
    }

    /// <summary>
    /// The stored PlanName becomes the model's ScriptId in ToTarget.
    /// </summary>
    private sealed class XmlPipelineStageTarget : XmlPipelineElement
    {
        public XmlPipelineStageTarget(XElement el) : base(el)
        {
            this.ValName("Privobex.BuildMaster.Pipelines.PipelineStageTarget");
        }

        public string? PlanName => this.PropVal();
        public string? EnvironmentName => this.PropVal();
        public IEnumerable<string> ServerNames => this.PropSArrVal();
        public IEnumerable<string> ServerRoleNames => this.PropSArrVal();
        public DefaultTargetServerContext DefaultServerContext => this.PropEnumVal<DefaultTargetServerContext>();
        /// <summary>
        /// The older pipelines' build importer template, kept as persisted-object XML in the text of
        /// the BuildImporterTemplate element; null when there is none.
        /// </summary>
        public Extensibility.BuildImporters.BuildImporterTemplateBase? BuildImporterTemplate
        {
            get {
                // The template is the text content of the element, not a child element. Missing or
                // empty text gives null.
                var xml = this.El.Element("Properties")?.Element(nameof(BuildImporterTemplate))?.Value;
                return string.IsNullOrEmpty(xml) ? null : (Extensibility.BuildImporters.BuildImporterTemplateBase)Persistence.DeserializeFromPersistedObjectXml(xml);
            }
        }



        public PipelineStageTarget ToTarget() => new()
        {
            ScriptId = this.PlanName,
            EnvironmentName = this.EnvironmentName,
            ServerNames = this.ServerNames.ToList(),
            ServerRoleNames = this.ServerRoleNames.ToList(),
            DefaultServerContext = this.DefaultServerContext,
            BuildImporterTemplate = this.BuildImporterTemplate
        };
    }

    private sealed class XmlUserApproval : XmlPipelineElement
    {
        public XmlUserApproval(XElement el) : base(el)
        {
            // The expected element name follows the model type name, like its siblings.
            this.ValName("Privobex.BuildMaster.Pipelines.UserApproval");
        }

        public string? Name => this.PropVal();
        public string? Description => this.PropVal();
    }

    /// <summary>
    /// Variables are persisted as one JSON object, with one property per variable name and the
    /// value written by VariableValueJsonModel.Converter.
    /// </summary>
    private sealed class XmlPipelineVariableValueJsonModelSerializer: ICustomPersistentSerializer
    {
        public object Deserialize(XElement element)
        {
            var ret = new Dictionary<string, VariableValueJsonModel>(StringComparer.OrdinalIgnoreCase);

            // A null element, such as an absent Variables node, yields an empty case-insensitive
            // dictionary.
            if (element == null)
            {
                return ret;
            }
            using (var stringReader = new StringReader(element.Value))
            using (var reader = new Newtonsoft.Json.JsonTextReader(stringReader))
            {
                var converter = new VariableValueJsonModel.Converter();
                // If the text is empty or does not open with an object, the empty dictionary is
                // returned rather than throwing.
                reader.Read(); // Start object
                if (reader.TokenType != Newtonsoft.Json.JsonToken.StartObject)
                    return ret;
                while (reader.Read())
                {
                    if (reader.TokenType == Newtonsoft.Json.JsonToken.EndObject)
                        break;

                    // The reader sits on a property name here, and the following Read moves it
                    // onto that property's value.
                    var key = reader.Value?.ToString() ?? "";
                    reader.Read();
                    // The loop relies on ReadJson leaving the reader on the value's last token, so
                    // the next Read lands on the next property name or on EndObject. A repeated
                    // key, compared case-insensitively, keeps its last value.
                    var value = (VariableValueJsonModel)converter.ReadJson(reader, null!, null, null!)!;
                    ret[key] = value;
                }
            }
            return ret;
        }

        /// <summary>
        /// This is the inverse of Deserialize. It writes one JSON object and returns it as a
        /// string, not as an XElement.
        /// </summary>
        public object Serialize(object instance)
        {
            var dictionary = (IDictionary<string, VariableValueJsonModel>)instance;

            using (var stringWriter = new StringWriter())
            using (var writer = new Newtonsoft.Json.JsonTextWriter(stringWriter))
            {
                var converter = new VariableValueJsonModel.Converter();


                writer.WriteStartObject();

                foreach (var kvp in dictionary)
                {
                    writer.WritePropertyName(kvp.Key);
                    converter.WriteJson(writer, kvp.Value, null!);
                }

                writer.WriteEndObject();
                // Flush pushes any buffered output into the StringWriter before its text is read.
                writer.Flush();

                return stringWriter.ToString();
            }
        }
    }
}
