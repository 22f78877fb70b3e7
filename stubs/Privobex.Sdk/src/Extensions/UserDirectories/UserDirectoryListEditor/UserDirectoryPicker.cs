// Replacement for the maker's SDK library: only the members this product calls.
using System.Collections.Specialized;
using System.Web.UI;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Extensions.UserDirectories.UserDirectoryListEditor;

/// <summary>
/// A list of the stored user directories to pick several of (a multiple &lt;select&gt;); it posts back under its
/// unique id, and <see cref="SelectedDirectories"/> are the ids picked, in the list's order.
/// </summary>
public sealed class UserDirectoryPicker : Element, IPostBackDataHandler
{
    public UserDirectoryPicker()
        : base("select")
    {
        this.Attributes["multiple"] = "multiple";
    }

    /// <summary>The host's way to list its stored directories: id and name, in order.</summary>
    public static Func<IEnumerable<KeyValuePair<int, string>>> DirectoryLister { get; set; }

    public IEnumerable<int> SelectedDirectories { get; private set; } = [];

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        this.Page?.RegisterRequiresPostBack(this);
    }

    public override void WriteHtml(SlimHtmlTextWriter writer)
    {
        if (this.Page != null)
            this.Attributes["name"] = this.UniqueID;
        base.WriteHtml(writer);
    }

    protected override void AddAttributesToRender(HtmlTextWriter writer)
    {
        if (this.Page != null)
            this.Attributes["name"] = this.UniqueID;
        base.AddAttributesToRender(writer);
    }

    protected override void WriteInnerHtml(SlimHtmlTextWriter writer)
    {
        var lister = DirectoryLister ?? throw new InvalidOperationException("No user directory lister is set for the directory picker.");
        writer.CloseStartTag();
        var selected = this.SelectedDirectories.ToList();
        foreach (var directory in lister())
        {
            writer.WriteStartTag("option");
            writer.WriteAttribute("value", directory.Key.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (selected.Contains(directory.Key))
                writer.WriteAttribute("selected", "selected");
            writer.WriteEncodedText(directory.Value ?? string.Empty);
            writer.WriteEndTag();
        }
    }

    /// <summary>The ids posted (a multiple select posts each picked value; they arrive joined by commas).</summary>
    bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
    {
        this.SelectedDirectories = (postCollection[postDataKey] ?? string.Empty)
            .Split([','], StringSplitOptions.RemoveEmptyEntries)
            .Select(v => int.Parse(v.Trim(), System.Globalization.CultureInfo.InvariantCulture))
            .ToList();
        return false;
    }

    void IPostBackDataHandler.RaisePostDataChangedEvent()
    {
    }
}
