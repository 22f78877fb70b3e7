/*
 * A combo box of text encodings that converts between its string item values and Encoding objects.
 * The constructor adds a fixed "Standard" group and then an "Extended" group of every other
 * encoding the runtime reports. The ":" separator matches the "Standard:" and "Extended:" prefixes
 * in the item text. SelectedEncoding maps an empty value to null for auto-detect, the pseudo-name
 * "ansi" to Encoding.Default, and any other value through Encoding.GetEncoding, and its setter
 * does the reverse.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Privobex.BuildMaster.Extensibility;
using Privobex.Web.Controls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
	internal sealed class EncodingPicker : ComboSelect
	{
        public EncodingPicker()
        {
            OptionGroupSeparator = ":";

            Items.AddRange(new System.Web.UI.WebControls.ListItem[]
            {
                new System.Web.UI.WebControls.ListItem("Standard: Auto Detect", string.Empty),
                new System.Web.UI.WebControls.ListItem("Standard: UTF-8", Encoding.UTF8.WebName),
                new System.Web.UI.WebControls.ListItem("Standard: UTF-16", Encoding.Unicode.WebName),
                new System.Web.UI.WebControls.ListItem("Standard: ASCII", Encoding.ASCII.WebName),
                new System.Web.UI.WebControls.ListItem("Standard: ANSI", "ansi")
            });

            // Names already offered in the Standard group are filtered out so they are not listed
            // twice.
            Items.AddRange((
                from e in Encoding.GetEncodings()
                where e.Name != Encoding.UTF8.WebName && e.Name != Encoding.Unicode.WebName && e.Name != Encoding.ASCII.WebName && e.Name != "ansi"
                select new System.Web.UI.WebControls.ListItem("Extended: " + e.DisplayName, e.Name)
            ).ToArray());
        }

        public Encoding SelectedEncoding
        {
            get
            {
                var value = this.SelectedValue;
                // Null or empty means "Auto Detect", which is returned as null rather than as an
                // encoding.
                if (string.IsNullOrEmpty(value))
                    return null;

                // "ansi" is this control's own value, so it has to be handled here before
                // Encoding.GetEncoding is called.
                if (value == "ansi")
                    return Encoding.Default;

                return Encoding.GetEncoding(value);
            }
            set
            {
                // The value is mapped back through WebName. Setting Encoding.UTF8, for example,
                // selects the "utf-8" item in the Standard group.
                if (value == null)
                    this.SelectedValue = string.Empty;
                else if (value == Encoding.Default)
                    this.SelectedValue = "ansi";
                else
                    this.SelectedValue = value.WebName;
            }
        }
    }
}
