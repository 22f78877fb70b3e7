namespace Privobex.BuildMaster.Data;

public static partial class Domains
{
    /// <summary>
    /// The status names of the older execution rows (ExecutionStatus_Name of BuildExecutions_Extended and the
    /// older plan action rows).
    /// </summary>
    public static class ExecutionStatusName
    {
        public const string Pending = "Pending";
        public const string Executing = "Executing";
        public const string Succeeded = "Succeeded";
        public const string Failed = "Failed";
        public const string Canceled = "Canceled";
    }
}
