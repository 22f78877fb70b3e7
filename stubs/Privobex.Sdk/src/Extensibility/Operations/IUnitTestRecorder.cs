// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.Operations;

/// <summary>Records unit test results against the running execution (a service of the operation context).</summary>
public interface IUnitTestRecorder
{
    Task RecordUnitTestAsync(string groupName, string testName, UnitTestStatus status, string output, DateTimeOffset startTime, TimeSpan duration);
}
