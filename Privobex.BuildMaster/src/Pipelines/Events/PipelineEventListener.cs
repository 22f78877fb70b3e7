/*
 * Base for every pipeline event listener, holding the event, the stage filter and the server
 * setting. JSON is read only: the nested converter creates the concrete class named by the stored
 * Type value and fills it, and it never writes.
 */
using Privobex.Documentation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.BuildMaster.Pipelines.Events
{
  /// <summary>
  /// Declaring the converter on the abstract type lets lists of mixed listener subclasses
  /// deserialize polymorphically.
  /// </summary>
  [JsonConverter(typeof (PipelineEventListener.Converter))]
  public abstract class PipelineEventListener
  {
    private readonly List<string> pipelineStageNames = new List<string>();

    public abstract ExtendedRichDescription GetDescription();

    public PipelineEvent Event { get; set; }

    public IList<string> PipelineStageNames
    {
      get => this.pipelineStageNames;
      set
      {
        this.pipelineStageNames.Clear();
        // An empty list, or one whose only entry is empty, means no stage names; for example [""]
        // leaves the list empty.
        if (value == null || value.Count == 0 || value.Count == 1 && string.IsNullOrEmpty(value[0]))
          return;
        this.pipelineStageNames.AddRange(value);
      }
    }

    /// <summary>
    /// The class's simple name is what the converter looks up on read, so renaming a listener class
    /// orphans stored JSON of that type.
    /// </summary>
    public string Type => this.GetType().Name;

    public string RunOnServer { get; set; }

    public override string ToString() => this.GetDescription().ShortDescription.ToString();

    /// <summary>
    /// Listeners that are not run directly keep this throwing default.
    /// </summary>
    public virtual Task EventOccurredAsync(PipelineEventInfo info) => throw new NotSupportedException();

    private sealed class Converter : JsonConverter<PipelineEventListener>
    {
      public override bool CanRead => true;

      public override PipelineEventListener ReadJson(
        JsonReader reader,
        Type objectType,
        PipelineEventListener existingValue,
        bool hasExistingValue,
        JsonSerializer serializer)
      {
        if (reader.TokenType != JsonToken.StartObject)
          return null;
        JObject jobject = JObject.Load(reader);
        // Stored objects must carry a Type property.
        string typeName = jobject.Property("Type").Value.ToString();
        // The name resolves only within this assembly and namespace, and the class needs a public
        // parameterless constructor.
        PipelineEventListener instance = (PipelineEventListener) Activator.CreateInstance(typeof (PipelineEventListener).Assembly.GetType("Privobex.BuildMaster.Pipelines.Events." + typeName) ?? throw new InvalidOperationException("Unknown type: " + typeName));
        // Populating the created instance lets ordinary property binding handle every other field.
        serializer.Populate(jobject.CreateReader(), instance);
        return instance;
      }

      public override void WriteJson(
        JsonWriter writer,
        PipelineEventListener value,
        JsonSerializer serializer)
      {
        throw new InvalidOperationException();
      }

      /// <summary>
      /// With CanWrite false, Newtonsoft writes these objects with its default serialization, and
      /// WriteJson is not called.
      /// </summary>
      public override bool CanWrite => false;
    }
  }
}
