using Privobex.BuildMaster.Extensibility.Agents;

namespace Privobex.BuildMaster.Web.Controls.Extensions
{
    /// <summary>
    /// Base class for all legacy agent editors.
    /// </summary>
    /// <remarks>
    /// This class exists simply for scope sake; there are currently no properties or methods specified by BuildMasterAgent.
    /// </remarks>
    public abstract class AgentEditorBase : ExtensionEditorBase<BuildMasterAgent>
    {
        /// <summary>
        /// Initializes a new instance of the AgentEditorBase class.
        /// </summary>
        protected AgentEditorBase()
        {
        }

        /// <summary>
        /// Agent editors take nothing from the context, so this is left empty and any context,
        /// including null, is accepted.
        /// </summary>
        internal override void SetEditContext(Internal.ExtensionEditorContext context)
        {
        }
    }
}
