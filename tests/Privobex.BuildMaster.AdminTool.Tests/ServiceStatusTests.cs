using System.Diagnostics;
using System.Windows.Forms;
using Privobex.BuildMaster.Configuration.AdminTool.Controls;
using Xunit;

public class ServiceStatusTests
{
    [Fact]
    public void ServiceThatDoesNotExistShowsNotInstalledAfterItsPoll()
    {
        using var form = new Form();
        var status = new ServiceStatus();
        form.Controls.Add(status);
        form.Show();
        status.ServiceName = "NoSuchService" + Guid.NewGuid().ToString("N");

        // The control polls every 500 ms: let a few ticks run.
        for (var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < 1500;)
            System.Windows.Forms.Application.DoEvents();

        Assert.Null(status.Status);
        Assert.Contains(Descendants(status), l => l.Text == "Not Installed");
        Assert.DoesNotContain(Descendants(status), l => l is Button b && b.Visible);
    }

    private static IEnumerable<Control> Descendants(Control parent)
    {
        foreach (Control c in parent.Controls)
        {
            yield return c;
            foreach (var child in Descendants(c))
                yield return child;
        }
    }
}
