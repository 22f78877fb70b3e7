// The first commit held this file in 003; it is the maker's Privobex.Web library namespace, moved here so 001 and 003 share one copy.
namespace Privobex.Web.DP
{
    /// <summary>
    /// Validation results returned from ajax based server validation.
    /// </summary>
    public sealed class DpServerValidationResults
    {
        /// <summary>
        /// The message defaults even when isValid is true; clients should read it only on failure.
        /// </summary>
        public DpServerValidationResults(bool isValid, string message = "Not valid")
        {
            this.IsValid = isValid;
            this.Message = message;
        }
        /// <summary>
        /// Has the validation passed or not.
        /// </summary>
        public bool IsValid { get; private set; }

        /// <summary>
        /// If validation does not pass, custom text to present to the user.
        /// </summary>
        public string Message { get; private set; }
    }
}
