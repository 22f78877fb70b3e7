namespace Privobex.BuildMaster.Features;

/// <summary>
/// The level of a feature, as the FeatureLevels table stores it (an integer); a higher level
/// enables more.
/// </summary>
public enum FeatureLevels
{
    None = 0
}
