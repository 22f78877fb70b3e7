/*
 * Base for items that turn a view and date range into entries. CreateFromFlags creates one
 * instance of every subclass in this assembly and keeps those whose Type shares a bit with the
 * flags.
 */
using Privobex.BuildMaster.Calendars.Filters;
using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Calendars
{
    public abstract class ViewItem
    {
        public abstract ViewItemType Type { get; }

        public abstract IList<Entry> GetEntries(View view, DateRange range);

        public static IList<ViewItem> CreateFromFlags(ViewItemType flags)
        {
            var viewItems = from t in typeof(ViewItem).Assembly.GetTypes()
                            where t.IsSubclassOf(typeof(ViewItem))
                            select (ViewItem)Activator.CreateInstance(t);

            var list = new List<ViewItem>();
            foreach (var item in viewItems)
            {
                // Any overlapping bit is enough, so zero flags always give an empty list.
                if ((item.Type & flags) != 0)
                    list.Add(item);
            }

            return list.AsReadOnly();
        }
    }
}
