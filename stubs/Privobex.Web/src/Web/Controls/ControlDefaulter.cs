// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// Default property values per control type, set once at start-up and applied to each new control of that
    /// type (or a derived one), base types first, before the control's own values.
    /// </summary>
    public static class ControlDefaulter
    {
        private static readonly Dictionary<Type, List<Action<object>>> defaults = new Dictionary<Type, List<Action<object>>>();

        public static void SetDefaultProperties<TControl>(Action<TControl> setDefaults)
            where TControl : Control
        {
            if (setDefaults == null)
                throw new ArgumentNullException(nameof(setDefaults));
            lock (defaults)
            {
                if (!defaults.TryGetValue(typeof(TControl), out var list))
                    defaults[typeof(TControl)] = list = new List<Action<object>>();
                list.Add(c => setDefaults((TControl)c));
            }
        }

        public static void InitializeControl(Control control)
        {
            if (control == null)
                throw new ArgumentNullException(nameof(control));
            List<Action<object>> actions;
            lock (defaults)
            {
                if (defaults.Count == 0)
                    return;
                var types = new List<Type>();
                for (var t = control.GetType(); t != null && t != typeof(Control); t = t.BaseType)
                    types.Insert(0, t);
                actions = types.SelectMany(t => defaults.TryGetValue(t, out var l) ? l : Enumerable.Empty<Action<object>>()).ToList();
            }
            foreach (var action in actions)
                action(control);
        }
    }
}
