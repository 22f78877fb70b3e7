using System.Text.RegularExpressions;
using System.Web.UI;
using Privobex.BuildMaster.Events;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Extensibility.EventListeners.General;
using Privobex.BuildMaster.Extensibility.PromotionRequirements;
using Privobex.Web;
using Privobex.Web.Controls;
using Xunit;

namespace BuildMasterExtensions.Tests;

/// <summary>
/// A built-in extension's settings edited as the web application does: the editor its type names, bound to an
/// instance and written as HTML, then the values posted under the rendered field names written back.
/// </summary>
public sealed class EditorTests
{
    [Fact]
    public void CustomEditorShowsAnInstanceAndWritesPostedValuesBack()
    {
        var editor = PromotionRequirementEditor.GetEditor(typeof(CommandLinePromotionRequirement));
        Render(editor.EditorControl);
        var fields = PostControls((Control)editor.EditorControl).ToList();
        for (int i = 0; i < fields.Count; i++)
            fields[i].Key = "f" + i;

        editor.BindToInstance(new CommandLinePromotionRequirement { ExePath = "/bin/true", Arguments = "-v", Timeout = 45, SuccessExitCode = CommandLineSuccessExitCode.Zero });
        var html = Render(editor.EditorControl);
        Assert.Contains("Executable file:", html);
        var exeName = NameOfInput(html, "/bin/true");
        var timeoutName = NameOfInput(html, "45");

        var form = new Dictionary<string, string> { [exeName] = "/usr/bin/test", [timeoutName] = "12" };
        foreach (var field in fields)
        {
            field.SetValue(form.TryGetValue(field.Key, out var value) ? value : null);
            field.ProcessValidPost();
        }

        var written = new CommandLinePromotionRequirement { FailOnStandardError = true };
        editor.WriteToInstance(written);
        Assert.Equal("/usr/bin/test", written.ExePath);
        Assert.Equal("-v", written.Arguments);
        Assert.Equal(12, written.Timeout);
        Assert.Equal(CommandLineSuccessExitCode.Zero, written.SuccessExitCode);
        Assert.False(written.FailOnStandardError);
    }

    [Fact]
    public void PropertyEditorNamedOnAPropertyEditsIt()
    {
        var codes = BuildMasterEvent.GetBuildMasterEvents().Select(e => e.EventCode).Take(2).ToArray();
        var editor = EventListenerEditor.GetEditor(typeof(PublishDetailsEventListener));
        Render(editor.EditorControl);
        var fields = PostControls((Control)editor.EditorControl).ToList();
        for (int i = 0; i < fields.Count; i++)
            fields[i].Key = "f" + i;

        editor.BindToInstance(new PublishDetailsEventListener { EventCodes = [codes[0]], Url = "http://127.0.0.1/hook" });
        var html = Render(editor.EditorControl);
        Assert.Contains("Event codes:", html);
        var tagsName = NameOfInput(html, codes[0]);

        foreach (var field in fields.Where(f => f.Key == tagsName))
        {
            field.SetValue(codes[1] + ",NOT-AN-EVENT," + codes[0]);
            field.ProcessValidPost();
        }

        var written = new PublishDetailsEventListener();
        editor.WriteToInstance(written);
        Assert.Equal(new[] { codes[1], codes[0] }, written.EventCodes);
        Assert.Equal("http://127.0.0.1/hook", written.Url);
    }

    [Fact]
    public void PropertyMarkedMultilineIsEditedInATextArea()
    {
        var editor = EventListenerEditor.GetEditor(typeof(OtterScriptEventListener));
        editor.BindToInstance(new OtterScriptEventListener { PlanText = "Log-Information one;\nLog-Information two;" });

        Assert.Matches(@"<textarea [^>]*>\s*Log-Information one;\r?\nLog-Information two;</textarea>", Render(editor.EditorControl));
    }

    private static IEnumerable<ISimplePostControl> PostControls(Control root)
    {
        foreach (Control child in root.Controls)
        {
            if (child is ISimplePostControl post)
                yield return post;
            foreach (var nested in PostControls(child))
                yield return nested;
        }
    }

    private static string NameOfInput(string html, string value)
    {
        var input = Regex.Matches(html, "<input [^>]*>").Cast<Match>().Single(m => m.Value.Contains(" value=\"" + value + "\""));
        return Regex.Match(input.Value, " name=\"([^\"]+)\"").Groups[1].Value;
    }

    private static string Render(ISimpleControl control)
    {
        using var text = new StringWriter();
        using (var writer = new SlimHtmlTextWriter(text))
            control.WriteHtml(writer);
        return text.ToString();
    }
}
