/*
 * Fakes a unit test run by recording three fixed results through the context's IUnitTestRecorder
 * service, with no real test tool involved. FailTest only changes the first result to Failed, and
 * the other two always pass. GetDescription reads the same two settings from the configuration to
 * label the operation.
 */
using System.ComponentModel;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;

namespace Privobex.BuildMaster.Extensibility.Operations.Mocks;

[Undisclosed]
[DisplayName("Mock Unit Test")]
[Description("Executes mock unit tests.")]
[ScriptAlias("Execute-UnitTests")]
[ScriptNamespace("Mocks", PreferUnqualified = false)]
[MockOperation]
public sealed class MockUnitTestOperation : ExecuteOperation
{
    [ScriptAlias("Group")]
    [DisplayName("Test group name")]
    [PlaceholderText("Mock")]
    public string? TestGroupName { get; set; }
    [ScriptAlias("Fail")]
    [DisplayName("Force fail tests")]
    [PlaceholderText("Do not fail any tests")]
    public bool FailTest { get; set; }

    public override async Task ExecuteAsync(IOperationExecutionContext context)
    {
        // The recorder service is required: a context that cannot supply one makes the operation
        // throw before anything is logged or recorded.
        var testRecorder = await context.TryGetServiceAsync<IUnitTestRecorder>()
            ?? throw new InvalidOperationException("Context does not support recording unit tests.");

        this.LogInformation("This operation would be replaced by WindowsSDK::Execute-VSTest, Java::Execute-JUnit, or equivalent unit test operation depending on your platform. See https://docs.vendor.example/docs/buildmaster/builds/tests/unit-tests for more information.");
        this.LogInformation("Running mock unit tests...");

        var groupName = AH.CoalesceString(this.TestGroupName, "Mock");

        // Each record uses the current time as its start and a fixed duration. With FailTest true,
        // test #1 is stored as Failed while #2 and #3 stay Passed, so one of three fails.
        await testRecorder.RecordUnitTestAsync(groupName, "Unit Test #1", this.FailTest ? UnitTestStatus.Failed : UnitTestStatus.Passed, string.Empty, DateTimeOffset.Now, TimeSpan.FromSeconds(0.25));
        await testRecorder.RecordUnitTestAsync(groupName, "Unit Test #2", UnitTestStatus.Passed, string.Empty, DateTimeOffset.Now, TimeSpan.FromSeconds(0.5));
        await testRecorder.RecordUnitTestAsync(groupName, "Unit Test #3", UnitTestStatus.Passed, string.Empty, DateTimeOffset.Now, TimeSpan.FromSeconds(0.33));

        this.LogInformation("Mock unit tests complete.");
    }

    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
    {
        var group = AH.CoalesceString(config[nameof(this.TestGroupName)], "Mock");
        // FailTest arrives here as a string. Any casing of "True" adds the " (Force Failure)"
        // suffix, and null or any other text leaves the title plain.
        var failure = string.Equals((string?)config[nameof(FailTest)], bool.TrueString, StringComparison.OrdinalIgnoreCase) ? " (Force Failure)" : "";

        return new(
            new RichDescription("Execute Dummy Unit Tests" + failure),
            new RichDescription($"Demonstrate how unit tests are recorded by running tests in the {group} group.")
        );
    }
}
