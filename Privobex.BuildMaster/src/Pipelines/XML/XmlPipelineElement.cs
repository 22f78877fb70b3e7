/*
 * Base for read-only views over one XElement. The helpers read values stored under its Properties
 * child, using the calling member's name as the attribute or element name. Single values live in
 * attributes, and lists live in child elements. ValName makes each view reject an element with an
 * unexpected name.
 */
using System.Collections.Immutable;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Privobex.BuildMaster.Pipelines.XML;

internal abstract class XmlPipelineElement
{
    protected XmlPipelineElement(XElement element)
    {
        this.El = element;
    }

    public XElement El { get; }

    protected string? PropVal([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => this.El.Element("Properties")?.Attribute(name!)?.Value;

    /// <summary>
    /// Only the exact text "True" counts. "true", a missing attribute or anything else gives false.
    /// </summary>
    protected bool PropBVal([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => this.El.Element("Properties")?.Attribute(name!)?.Value == true.ToString();

    protected TEnum PropEnumVal<TEnum>([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        where TEnum : struct
    {
        // A missing or unparsable value falls back to default(TEnum) instead of throwing.
        if(!Enum.TryParse<TEnum>(this.El.Element("Properties")?.Attribute(name!)?.Value, out var enumVal))
            return default;
        return enumVal;
    }
    

    /// <summary>
    /// Only children named Item are read. A missing list gives an empty sequence.
    /// </summary>
    protected IEnumerable<string> PropSArrVal([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => this.El.Element("Properties")?.Element(name!)?.Elements("Item")?.Select(e => e.Value) ?? Enumerable.Empty<string>();

    /// <summary>
    /// Every child is wrapped regardless of its name, and the wrapper's ValName check throws when
    /// enumeration reaches a child with an unexpected name. Wrapping is lazy and repeats on each
    /// enumeration.
    /// </summary>
    protected IEnumerable<TXPipEl> PropXArrVal<TXPipEl>([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        where TXPipEl : XmlPipelineElement
        => this.El.Element("Properties")?.Element(name!)?.Elements()?.Select(e => this.New<TXPipEl>(e)) ?? Enumerable.Empty<TXPipEl>();

    private TXPipEl New<TXPipEl>(XElement element)
        where TXPipEl : XmlPipelineElement
    {
        // TXPipEl needs a public constructor taking a single XElement.
        return (TXPipEl)Activator.CreateInstance(typeof(TXPipEl), element)!;
    }

    /// <summary>
    /// The name is compared as a full XName built from the string, so a namespaced element does not
    /// match.
    /// </summary>
    protected void ValName(string n)
    {
        if (this.El.Name != n)
            throw new InvalidDataException($"Invalid XML (Expected <{n}>, not <{this.El.Name}>).");
    }
}
