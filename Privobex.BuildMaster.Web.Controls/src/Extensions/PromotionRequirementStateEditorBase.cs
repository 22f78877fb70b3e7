/*
 * Base for editors of promotion requirement states. SetEditContext copies the four identifiers
 * from a PromotionRequirementStateEditorContext into this editor's own properties. Derived editors
 * can then read them without knowing the context type.
 */
using System;
using Privobex.BuildMaster.Extensibility.PromotionRequirements;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    public abstract class PromotionRequirementStateEditorBase : ExtensionEditorBase<PromotionRequirementStateBase>
    {
        protected PromotionRequirementStateEditorBase()
        {
        }

        /// <summary>
        /// These stay at their defaults (0 or null) until SetEditContext runs.
        /// </summary>
        public int ApplicationId { get; private set; }
        public string ReleaseNumber { get; private set; }
        public string BuildNumber { get; private set; }
        public int EnvironmentId { get; private set; }

        internal override void SetEditContext(ExtensionEditorContext _context)
        {
            // A context of another type throws InvalidCastException here. A null context passes
            // the cast and fails on the next line.
            var context = (PromotionRequirementStateEditorContext)_context;
            this.ApplicationId = context.ApplicationId;
            this.ReleaseNumber = context.ReleaseNumber;
            this.BuildNumber = context.BuildNumber;
            this.EnvironmentId = context.EnvironmentId;
        }
    }
}
