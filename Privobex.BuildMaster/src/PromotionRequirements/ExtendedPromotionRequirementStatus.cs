/*
 * Records one check of an extended promotion requirement: its id, state, message and the UTC time
 * the object was built. The exception constructor always sets the state to Error and keeps the
 * exception's text and stack trace. Properties are set only by the constructors.
 */
using System;
using Privobex.Web.Controls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;

namespace Privobex.BuildMaster.PromotionRequirements
{
    [Serializable]
    public sealed class ExtendedPromotionRequirementStatus
    {
        /// <summary>
        /// StackTrace stays null here, since only the exception constructor fills it.
        /// </summary>
        public ExtendedPromotionRequirementStatus(int requirementId, ExtendedPromotionRequirementState state, string message)
        {
            this.RequirementId = requirementId;
            this.State = state;
            this.Message = message;
            this.LastCheck = DateTime.UtcNow;
        }
        public ExtendedPromotionRequirementStatus(int requirementId, Exception error)
        {
            this.RequirementId = requirementId;
            this.State = ExtendedPromotionRequirementState.Error;
            // A null error throws here, because Message is read directly.
            this.Message = error.Message;
            this.StackTrace = error.StackTrace;
            this.LastCheck = DateTime.UtcNow;
        }

        public int RequirementId { get; private set; }
        public ExtendedPromotionRequirementState State { get; private set; }
        public string Message { get; private set; }
        public string StackTrace { get; private set; }
        public DateTime LastCheck { get; private set; }
    }
}
