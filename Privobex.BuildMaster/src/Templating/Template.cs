using System.Data;
using System.IO;
using System.Text;

namespace Privobex.BuildMaster.Templating;

/// <summary>
/// The values a <see cref="Template"/> is filled from: the columns of the first row of each table of a data set.
/// </summary>
public sealed class DataContext(DataSet dataSet)
{
    private readonly DataSet dataSet = dataSet ?? throw new ArgumentNullException(nameof(dataSet));

    internal bool TryGetValue(string name, out string value)
    {
        foreach (DataTable table in this.dataSet.Tables)
        {
            if (table.Rows.Count > 0 && table.Columns.Contains(name))
            {
                value = table.Rows[0][name] as string ?? string.Empty;
                return true;
            }
        }

        value = null;
        return false;
    }
}

/// <summary>
/// A text whose variables are written in the legacy form, %NAME%: each one the context holds is replaced by its
/// value; any other text between percent signs stays as written.
/// </summary>
public sealed class Template(string text)
{
    private readonly string text = text ?? string.Empty;

    public void Process(DataContext context, TextWriter destination)
    {
        var result = new StringBuilder();
        int index = 0;
        while (true)
        {
            int start = this.text.IndexOf('%', index);
            int end = start < 0 ? -1 : this.text.IndexOf('%', start + 1);
            if (end < 0)
                break;

            if (context.TryGetValue(this.text.Substring(start + 1, end - start - 1), out var value))
            {
                result.Append(this.text, index, start - index).Append(value);
                index = end + 1;
            }
            else
            {
                result.Append(this.text, index, start + 1 - index);
                index = start + 1;
            }
        }

        result.Append(this.text, index, this.text.Length - index);
        destination.Write(result.ToString());
    }
}
