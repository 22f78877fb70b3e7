namespace Privobex.BuildMaster.Extensibility.PromotionRequirements;

/// <summary>
/// Defines the the criteria that determines a successful exit code from the command-line.
/// </summary>
public enum CommandLineSuccessExitCode
{
    /// <summary>
    /// Program must exit with a code of zero for success.
    /// </summary>
    Zero = 0,
    /// <summary>
    /// Program must exit with a positive error code for success.
    /// </summary>
    Positive = 1,
    /// <summary>
    /// Program must exit with a negative error code for success.
    /// </summary>
    Negative = 2,
    /// <summary>
    /// Program must exit with a non-zero error code for success.
    /// </summary>
    NonZero = 3,
    /// <summary>
    /// Program must exit with a non-negative error code for success.
    /// </summary>
    NonNegative = 4,
    /// <summary>
    /// Ignore the program's exit code.
    /// </summary>
    Ignore = 5
}
