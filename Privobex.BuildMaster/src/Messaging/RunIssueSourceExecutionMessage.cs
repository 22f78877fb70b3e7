/*
 * Defines a service message that carries three optional integer identifiers for an issue-source
 * execution, each marked for slim serialization; the parameterless constructor leaves all three
 * null and the other sets them together.
 */
using Privobex.Serialization;
using Privobex.ServiceMessaging;

namespace Privobex.BuildMaster.Messaging
{
    public sealed class RunIssueSourceExecutionMessage : ServiceMessage
    {
        public RunIssueSourceExecutionMessage() { }

        public RunIssueSourceExecutionMessage(int? issueSourceId, int? applicationId, int? releaseId)
        {
            this.IssueSourceId = issueSourceId;
            this.ApplicationId = applicationId;
            this.ReleaseId = releaseId;
        }
        [SlimSerializable]
        public int? IssueSourceId { get; set; }
        [SlimSerializable]
        public int? ApplicationId { get; set; }
        [SlimSerializable]
        public int? ReleaseId { get; set; }
    }
}
