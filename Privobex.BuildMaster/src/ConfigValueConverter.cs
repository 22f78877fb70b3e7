using System.Globalization;

namespace Privobex.BuildMaster;

/// <summary>
/// Turns stored configuration text into typed values and back: invariant culture, booleans as
/// True/False (Y/N also read), dates as round-trip UTC text, enums by name or number.
/// </summary>
internal static class ConfigValueConverter
{
    /// <summary>Null when the text is missing, blank or not a value of the type.</summary>
    public static T? Parse<T>(string? text) where T : struct
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;

        text = text!.Trim();
        var type = typeof(T);
        object? value = null;
        if (type == typeof(bool))
        {
            if (bool.TryParse(text, out var b))
                value = b;
            else if (Privobex.Data.YNIndicator.TryParse(text) is { } yn)
                value = (bool)yn;
        }
        else if (type == typeof(DateTime))
        {
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var d))
                value = d;
        }
        else if (type == typeof(TimeSpan))
        {
            if (TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out var t))
                value = t;
        }
        else if (type.IsEnum)
        {
            try
            {
                value = Enum.Parse(type, text, true);
            }
            catch (ArgumentException)
            {
            }
        }
        else
        {
            try
            {
                value = Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
            {
            }
        }

        return (T?)value;
    }

    /// <summary>The text stored for a value; null stays null.</summary>
    public static string? Format<T>(T value)
    {
        return value switch
        {
            null => null,
            string s => s,
            DateTime d => d.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()
        };
    }
}
