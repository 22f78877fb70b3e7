namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// The report's content (read by the build report handler): HTML or text in UTF-8, or a zip of HTML files.
/// </summary>
public sealed partial class BuildOutputs
{
    public byte[] Output_Bytes { get; set; }
}
