namespace Privobex.BuildMaster.Data.Tables;

public sealed partial class TextTemplates
{
    public int TextTemplate_Id { get; set; }
    public int? Application_Id { get; set; }
    public byte[] Template_Bytes { get; set; }
}
