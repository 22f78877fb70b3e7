/*
 * A single-use marker attribute for classes that exposes a constant namespace name for mocks.
 */
namespace Privobex.BuildMaster.Extensibility.Operations
{
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false)]
    public sealed class MockOperationAttribute : System.Attribute
    {
        public const string MocksNamespace = "Mocks";
    }
}
