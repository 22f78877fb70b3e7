namespace Privobex.BuildMaster.Extensibility.Providers.SourceControl;

/// <summary>
/// A source control provider that serves several repositories through one set of connection
/// settings; the provider editor shows a list of them when <see cref="DisplayEditor"/> is set.
/// </summary>
public interface IMultipleRepositoryProvider
{
    SourceRepository[] Repositories { get; set; }
    bool DisplayEditor { get; }
    string LabelText { get; }
}
