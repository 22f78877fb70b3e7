using System;
using Privobex.BuildMaster.Extensibility.PromotionRequirements;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Editor for promotion requirements.
    /// </summary>
    public abstract class PromotionRequirementEditor : ExtensionEditor
    {
        protected PromotionRequirementEditor()
        {
        }

        /// <summary>
        /// Initialize rejects types that do not derive from PromotionRequirement.
        /// </summary>
        internal override Type ExpectedExtensionType => typeof(PromotionRequirement);

        /// <summary>
        /// Gets the editor for a specifed promotion requirement type.
        /// </summary>
        /// <param name="type">Type to create editor for.</param>
        /// <returns>Editor</returns>
        public static ExtensionEditor GetEditor(Type type)
        {
            return ExtensionEditor.GetEditorInternal(type);
        }
    }

    // For backwards compatibility
    [Obsolete("This style custom editor is no longer used; if one is truly needed, inherit PromotionRequirementEditor instead", true)]
    [UndisclosedAttribute]
    public abstract class PromotionRequirementEditorBase : ExtensionEditorBase<PromotionRequirement>
    {
        protected PromotionRequirementEditorBase()
        {
        }

        /// <summary>
        /// Left empty on purpose, so no edit context is kept.
        /// </summary>
        internal override void SetEditContext(ExtensionEditorContext context)
        {
        }
    }
}
