/*
 * Hosts the editor for a predicate. Both Initialize overloads store the optional context ids
 * first. One then starts the editor from a new instance of a predicate type, and the other loads
 * an existing predicate after serializing it to persisted-object XML. CreateEditorContext turns
 * the stored group id into a PredicateEditorContext.
 */
using System;
using Privobex.BuildMaster.Extensibility.Predicates;
using Privobex.BuildMaster.Web.Controls.Extensions.Internal;
using Privobex.Serialization;

#pragma warning disable 0169, 0414, 0649

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    public sealed class PredicateEditorHost : ExtensionEditorHostBase<PredicateBase>
    {
        private int? applicationId;
        private int? environmentId;
        private int? planActionGroupId;

        protected override string FriendlyExtensionComponentName => "Predicate";

        public void Initialize(Type predicateType, int? planActionGroupId = null, int? applicationId = null, int? environmentId = null)
        {
            this.applicationId = applicationId;
            this.environmentId = environmentId;
            this.planActionGroupId = planActionGroupId;

            this.InitializeNew(predicateType);
        }

        public void Initialize(PredicateBase predicate, int? planActionGroupId = null, int? applicationId = null, int? environmentId = null)
        {
            this.applicationId = applicationId;
            this.environmentId = environmentId;
            this.planActionGroupId = planActionGroupId;
            
            this.InitializeExisting(Persistence.SerializeToPersistedObjectXml(predicate));
        }

        protected override void SaveExtension()
        {
        }

        protected override ExtensionEditorContext CreateEditorContext()
        {
            // A lifted comparison with null is false, so a null or non-positive group id, such as
            // 0, yields the parameterless context with no plan data.
            if (this.planActionGroupId > 0)
                return new PredicateEditorContext(this.planActionGroupId.Value);
            else
                return new PredicateEditorContext();
        }
    }
}
