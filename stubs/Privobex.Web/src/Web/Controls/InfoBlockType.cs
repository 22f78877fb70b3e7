// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls
{
    /// <summary>The kind of an <see cref="InfoBlock"/>; its lower-case name is the block's CSS class.</summary>
    public enum InfoBlockType
    {
        Default, Information, Info, Warning, Error, Success, Unknown, Progress, Pending, Processing, Debug, Notice, Good,
        Executing, Evaluation, Suggestion, Standardization, Note, None, InProgress, Exception, Code, ValidationError,
        SecureResource, Secondary, Running, Other, NotInstalled, Normal, Neutral, Ignored, Hint, Harmful, Failed, Busy,
        Drifted
    }
}
