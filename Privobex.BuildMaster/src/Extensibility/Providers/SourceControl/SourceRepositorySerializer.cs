using System.Xml.Linq;
using System.Xml.Serialization;

namespace Privobex.BuildMaster.Extensibility.Providers.SourceControl;

/// <summary>
/// Reads the &lt;Repositories&gt; element that older provider XML holds (a list of
/// &lt;SourceRepository&gt; elements) into an array of <see cref="SourceRepository"/>.
/// </summary>
public sealed class SourceRepositorySerializer
{
    private static readonly XmlSerializer Serializer = new(typeof(SourceRepository[]), new XmlRootAttribute("Repositories"));

    public object Deserialize(XElement element)
    {
        using var reader = element.CreateReader();
        return Serializer.Deserialize(reader);
    }
}
