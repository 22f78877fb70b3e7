// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web
{
    /// <summary>The outcome of validating a value: valid or not, with the message to show.</summary>
    public sealed class ValidationResults
    {
        public ValidationResults(bool isValid)
            : this(isValid, null)
        {
        }

        public ValidationResults(bool isValid, string message)
        {
            this.IsValid = isValid;
            this.Message = message;
        }

        public bool IsValid { get; }
        public string Message { get; }

        public static implicit operator ValidationResults(bool isValid) => new ValidationResults(isValid);
        public static implicit operator bool(ValidationResults results) => results != null && results.IsValid;

        public override string ToString() => this.Message ?? (this.IsValid ? "Valid" : "Invalid");
    }
}
