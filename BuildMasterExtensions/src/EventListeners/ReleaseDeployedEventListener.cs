/*
 * Sends a templated email when a release is deployed. It loads the release by application ID and
 * release number and throws if none is found. The subject and template values come from the
 * furthest build and pipeline stage the release has reached. Sending is delegated to
 * SendEmailFromTemplate in the base class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Events;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Web;
using Privobex.Documentation;

namespace Privobex.BuildMaster.Extensibility.EventListeners
{
    [DisplayName("Email Notification: Release Deployed")]
    [Description("Sends an email when a build is deployed to the final environment.")]
    [EventListenerProperties(RequiresManageAllPrivileges = false)]
    public sealed class ReleaseDeployedEventListener : EmailEventListenerBase<ReleaseDeployedEvent>
    {
        public override Task EventOccurredAsync(ReleaseDeployedEvent eventDetails)
        {
            // Only the first extended release row is used; when there is no row the event is
            // raised as an error rather than skipped.
            var release = DB.Releases_GetRelease(eventDetails.ApplicationId, eventDetails.ReleaseNumber).Releases_Extended.FirstOrDefault();
            if (release == null)
                throw new InvalidOperationException($"Release {eventDetails.ReleaseNumber} of application {eventDetails.ApplicationId} does not exist.");
            
            this.SendEmailFromTemplate($"{release.Application_Name} {release.Release_Name} Build {release.Furthest_Build_Number} deployed to {release.Furthest_PipelineStage_Name}", new Dictionary<string, string>()
            {
                { "ApplicationName", release.Application_Name },
                { "ReleaseName", release.Release_Name },
                { "EnvironmentName", release.Furthest_PipelineStage_Name },
                { "TargetDate", WUtil.FormatUtcDateTime(release.Target_Date, DateTimeFormat.Full)! ?? "N/A" }
            });

            return Task.CompletedTask;
        }
    }
}
