using Privobex.Web.Editors;

namespace Privobex.BuildMaster.Extensibility.PromotionRequirements;

public class PromotionRequirementEditor:ExtensionEditor
{
    public static ExtensionEditor GetEditor(Type type)
    {
        return ExtensionEditor.GetEditorInternal<PromotionRequirementEditor>(type);
    }
}
