using Privobex.Documentation;

namespace Privobex.BuildMaster.Extensibility
{
    /// <summary>
    /// Objects that implement this interface will be preprocessed before the persistence system runs, and will have property/variable values replaced before
    /// anything else is done with the object.
    /// </summary>
    [Undisclosed]
    public interface IPreprocessPersistence
    {
        /// <summary>
        /// Called by the property value variable replacer immediately before it attempts to replace variables in the string properties of the object.
        /// </summary>
        void BeforeVariablesReplaced();
        /// <summary>
        /// Called by the property value variable replacer immediately after it attempts to replace variables in the string properties of the object.
        /// </summary>
        void AfterVariablesReplaced();
    }
}
