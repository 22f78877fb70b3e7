// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls
{
    /// <summary>The kind of an <see cref="InfoBox"/>; its lower-case name is the box's CSS class.</summary>
    public enum InfoBoxType
    {
        Information, Info, Warning, Error, Success, Empty, Notice, Note, Instructional, Failure, Comment, Question,
        Notify, Normal, None, Help, Harmful, CriticalError, Announcement
    }
}
