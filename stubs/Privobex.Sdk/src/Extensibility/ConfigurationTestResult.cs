// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility;

/// <summary>Outcome of testing a component's configuration.</summary>
public sealed class ConfigurationTestResult
{
    public static ConfigurationTestResult Success { get; } = new ConfigurationTestResult(true, null);

    private ConfigurationTestResult(bool succeeded, string errorMessage)
    {
        this.Succeeded = succeeded;
        this.ErrorMessage = errorMessage;
    }

    public bool Succeeded { get; }
    public string ErrorMessage { get; }

    public static ConfigurationTestResult Failure(string errorMessage) => new ConfigurationTestResult(false, errorMessage ?? "Unknown error.");
}
