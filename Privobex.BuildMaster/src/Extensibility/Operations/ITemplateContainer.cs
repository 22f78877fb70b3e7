namespace Privobex.BuildMaster.Extensibility.Operations;

/// <summary>
/// An operation whose script arguments are the properties of a template object (<typeparamref name="T"/>) rather
/// than its own: editors and the property mapper read and set them on <see cref="Template"/>.
/// </summary>
public interface ITemplateContainer<T>
{
    T Template { get; set; }
}
