namespace Privobex.BuildMaster.Web.Controls
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Web.UI;

    /// <summary>
    /// Utility methods for dealing with web controls.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), Obsolete("CUtil will be removed in BuildMaster v5. Use the this.Controls.Add(...) extension methods in Privobex.Web.Controls on the Controls property.")]
    public static partial class CUtil
    {
        /// <summary>
        /// Adds the specified control to the other control's child controls.
        /// </summary>
        /// <param name="toControl">The control to which the childControl should be added.</param>
        /// <param name="childControl">The child control to add.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void Add(Control toControl, Control childControl)
        {
            // A null target is a caller error, but a null child is silently ignored, so optional
            // controls can be passed without checks.
            if (toControl == null)
                throw new ArgumentNullException("toControl");

            if (childControl == null)
                return;

            toControl.Controls.Add(childControl);
        }

        /// <summary>
        /// Adds the specified literal as a <see cref="LiteralControl"/> to another control's child controls.
        /// </summary>
        /// <param name="toControl">The control to which the literal should be added.</param>
        /// <param name="literal">The literal to add.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void Add(Control toControl, string literal)
        {
            // A null literal still yields a LiteralControl here, because only the Control overload
            // skips nulls.
            Add(toControl, new LiteralControl(literal));
        }

        /// <summary>
        /// Formats and then adds the specified literal as a <see cref="LiteralControl"/> to another control's child controls.
        /// </summary>
        /// <param name="toControl">The control to which the literal should be added.</param>
        /// <param name="literalFormatString">The literal to add.</param>
        /// <param name="formatArgs">Arguments for format the literal string.</param>
        [EditorBrowsable(EditorBrowsableState.Never), SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2")]
        public static void Add(Control toControl, string literalFormatString, params object[] formatArgs)
        {
            if (toControl == null)
                throw new ArgumentNullException("toControl");

            // string.Format throws on a null format string or a placeholder index beyond
            // formatArgs, for example "{1}" with one argument.
            Add(toControl, new LiteralControl(string.Format(literalFormatString, formatArgs)));
        }

        /// <summary>
        /// For each element of <paramref name="controls"/>, adds the element as a child control to <paramref name="toControl"/>. If an element is a <see cref="string"/>, a <see cref="LiteralControl"/> will be added instead.
        /// </summary>
        /// <param name="toControl">The control to add the elements of the <c>controls</c> array to.</param>
        /// <param name="controls">An array of literals (<see cref="string"/> objects) and controls (<see cref="Control"/> objects) to add as child controls.</param>
        [EditorBrowsable(EditorBrowsableState.Never), SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        public static void Add(Control toControl, params object[] controls)
        {
            if (toControl == null)
                throw new ArgumentNullException("toControl");
            if (controls == null)
                throw new ArgumentNullException("controls");

            foreach (object control in controls)
            {
                // Null elements are rejected rather than skipped, unlike the single-control Add.
                if (control == null)
                    throw new ArgumentNullException("controls", "All elements of controls must be not null");

                // Any element that is not a Control is passed on with "as string", so a non-string
                // object such as an int becomes a null literal.
                var c = control as Control;
                if (c != null)
                    Add(toControl, c);
                else
                    Add(toControl, control as string);
            }
        }

        /// <summary>
        /// For each element of <paramref name="controlsOrStrings"/>, inserts the element as a child control of <paramref name="toControl"/>'s parent before <paramref name="toControl"/>. If an element is a <see cref="string"/>, a <see cref="LiteralControl"/> will be added instead.
        /// </summary>
        /// <param name="toControl">The control to add the elements of the <c>controlsOrStrings</c> array to.</param>
        /// <param name="controlsOrStrings">An array of literals (<see cref="string"/> objects) and controls (<see cref="Control"/> objects) to add as child controls.</param>
        [EditorBrowsable(EditorBrowsableState.Never), SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "toControl")]
        public static void AddBefore(Control toControl, params object[] controlsOrStrings)
        {
            AddBeforeOrAfter(toControl, false, controlsOrStrings);
        }

        /// <summary>
        /// For each element of <paramref name="controlsOrStrings"/>, inserts the element as a child control of <paramref name="toControl"/>'s parent after <paramref name="toControl"/>. If an element is a <see cref="string"/>, a <see cref="LiteralControl"/> will be added instead.
        /// </summary>
        /// <param name="toControl">The control to add the elements of the <c>controlsOrStrings</c> array to.</param>
        /// <param name="controlsOrStrings">An array of literals (<see cref="string"/> objects) and controls (<see cref="Control"/> objects) to add as child controls.</param>
        [EditorBrowsable(EditorBrowsableState.Never), SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "toControl")]
        public static void AddAfter(Control toControl, params object[] controlsOrStrings)
        {
            AddBeforeOrAfter(toControl, true, controlsOrStrings);
        }

        private static void AddBeforeOrAfter(Control toControl, bool addAfter, params object[] controlsOrStrings)
        {
            if (toControl == null)
                throw new ArgumentNullException("toControl");
            if (controlsOrStrings == null)
                throw new ArgumentNullException("controls");
            // Insertion happens in the parent's collection, so a control that is not yet attached
            // cannot serve as an anchor.
            if (toControl.Parent == null)
                throw new ArgumentException("toControl's parent is null.", "toControl");

            foreach (object control in controlsOrStrings)
            {
                if (control == null)
                    throw new ArgumentNullException("controls", "All elements of controls must be not null");

                // The index is looked up again for each element. With "before", each insert pushes
                // toControl down, so the elements keep their given order. With "after", each one
                // goes directly after toControl, so the elements end up in reverse order.
                toControl.Parent.Controls.AddAt(
                    toControl.Parent.Controls.IndexOf(toControl) + (addAfter ? 1 : 0),
                    control is Control ? (Control)control : new LiteralControl(control as string)
                );
            }
        }

        /// <summary>
        /// Recursively finds a control inside another control.
        /// </summary>
        /// <param name="parent">Parent control to search.</param>
        /// <param name="childId">ID of the child control to find.</param>
        /// <param name="recurse">Whether to recursively search through all child controls.</param>
        /// <returns>The found control or null if the control was not found.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public static Control FindControl(Control parent, string childId, bool recurse)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");
            // An empty ID is rejected in the same way as null, and both throw
            // ArgumentNullException.
            if (string.IsNullOrEmpty(childId))
                throw new ArgumentNullException("childId");

            var c = parent.FindControl(childId);
            // A non-short-circuit "&" is used, but both operands are cheap bools, so the result
            // matches "&&".
            if (c == null & recurse)
            {
                // The search is depth-first and the first match in child order wins. Each child's
                // own FindControl is tried before its descendants.
                foreach (var child in parent.Controls)
                {
                    c = FindControl((Control)child, childId, true);
                    if (c != null)
                        break;
                }
            }

            return c;
        }

        /// <summary>
        /// Finds a control inside another control of the specific type.
        /// </summary>
        /// <typeparam name="T">Type of control to find.</typeparam>
        /// <param name="parent">Parent control to search.</param>
        /// <param name="recurse">Whether to recursively search through child controls.</param>
        /// <returns>The found control or null if the control was not found.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public static T FindControl<T>(Control parent, bool recurse) where T : Control
        {
            if (parent == null)
                throw new ArgumentNullException("parent");

            T c = null;
            foreach (Control control in parent.Controls)
            {
                // A matching control is returned without looking inside it. Otherwise its subtree
                // is searched before its later siblings.
                if (control is T)
                    c = (T)control;
                else if (recurse)
                    c = FindControl<T>(control, true);

                if (c != null)
                    break;
            }

            return c;
        }

        /// <summary>
        /// Disables all child controls of a given control that have an Enabled property.
        /// </summary>
        /// <param name="parent">Control to disable child controls of.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public static void DisableAllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                // Reflection is used because Enabled is not declared on Control. Only public
                // writable properties named Enabled are set.
                var p = c.GetType().GetProperty("Enabled");
                if (p != null && p.CanWrite)
                    p.SetValue(c, false, null);

                // The recursion goes into every child whether or not that child had an Enabled
                // property.
                DisableAllControls(c);
            }
        }

        /// <summary>
        /// Enables all child controls of a given control that have an Enabled property.
        /// </summary>
        /// <param name="parent">Control to enable child controls of.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public static void EnableAllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                var p = c.GetType().GetProperty("Enabled");
                if (p != null && p.CanWrite)
                    p.SetValue(c, true, null);

                // This matches DisableAllControls, so calling both leaves every writable Enabled
                // set to true, not to its earlier value.
                EnableAllControls(c);
            }
        }

        /// <summary>
        /// Utility methods for dealing with JavaScript.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static class JavaScript
        {
            /// <summary>
            /// Deprecated. Use Util.JavaScript.JsonEncode(value, true).
            /// </summary>
            /// <param name="value">Value to escape.</param>
            /// <returns>JavaScript-safe escaped value.</returns>
            [Obsolete("Use Util.JavaScript.JsonEncode(value, true);")]
            public static string Escape(string value)
            {
                return BuildMaster.Util.JavaScript.JsonEncode(value, true);
            }
        }
    }
}
