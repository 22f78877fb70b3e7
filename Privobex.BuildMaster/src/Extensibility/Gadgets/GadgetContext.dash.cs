namespace Privobex.BuildMaster.Extensibility.Gadgets
{
    public sealed partial class GadgetContext
    {
        /// <summary>The context of a dashboard over an application group's applications (all applications when null).</summary>
        public static GadgetContext FromApplicationGroup(int? applicationGroupId) => new GadgetContext(null) { ApplicationGroupId = applicationGroupId };
    }
}
