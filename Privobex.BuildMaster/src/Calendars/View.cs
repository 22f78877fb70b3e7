using Privobex.BuildMaster.Calendars.Filters;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Calendars
{
    /// <summary>
    /// One view of a calendar: what it shows (item types narrowed by a scope) and its colours.
    /// It is stored as persisted XML in a calendar view row; Id is that row's id.
    /// </summary>
    public sealed class View
    {
        /// <summary>The id of the stored view row; null for a view not saved yet.</summary>
        public int? Id { get; set; }

        [Persistent]
        public string Name { get; set; }

        [Persistent]
        public string BackgroundColor { get; set; }

        [Persistent]
        public string ForegroundColor { get; set; }

        [Persistent]
        public Scope Scope { get; set; } = new Scope();

        [Persistent]
        public ViewItemType ItemType { get; set; }

        /// <summary>The item filters this view shows, one per flag set in <see cref="ItemType"/>.</summary>
        public IList<ViewItem> GetViewItems() => ViewItem.CreateFromFlags(this.ItemType);
    }
}
