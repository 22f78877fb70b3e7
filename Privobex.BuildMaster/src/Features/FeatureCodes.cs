namespace Privobex.BuildMaster.Features;

public static class FeatureCodes
{
    /// <summary>
    /// Throws unless <paramref name="featureCode"/> can name a feature: 1 to 50 characters (the
    /// procedures' Feature_Code), letters, digits and underscores.
    /// </summary>
    public static void Validate(string featureCode)
    {
        if (string.IsNullOrEmpty(featureCode))
            throw new ArgumentNullException(nameof(featureCode));
        if (featureCode.Length > 50 || !featureCode.All(c => char.IsLetterOrDigit(c) || c == '_'))
            throw new ArgumentException("Invalid feature code: " + featureCode, nameof(featureCode));
    }
}
