/*
 * Pauses an execution until an assigned user or group marks a manual task complete. ExecuteAsync
 * needs a BuildMaster context and resolves the principal into users. It records the task with
 * Executions_CreateOrUpdateManualAction to get a sequence number, optionally emails the users, and
 * then polls once a second until the database reports who completed the task. The name is looked
 * up as a user first, then as a group. If it yields no users, the operation logs errors and
 * returns before any task is recorded. The email is built from an embedded HTML template with the
 * logo linked inline, and send failures are logged only as warnings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Security;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.UserDirectories;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.General;

/// <summary>
/// Stops the execution until the specified manual operation has been completed.
/// </summary>
[Tag("buildmaster")]
[Tag("general")]
[ScriptAlias("Perform-ManualOperation")]
[DisplayName("Manual Operation")]
[Description("Halts the execution until an individual or group completes a specified task.")]
public sealed class ManualOperation : ExecuteOperation
{
    /// <summary>
    /// The attribute and the initializer use the same "$ExecutionUser" text, so the shown default
    /// matches the actual one.
    /// </summary>
    [Required]
    [ScriptAlias("AssignedTo")]
    [DisplayName("Assigned to")]
    [Description("The user or group who is responsible to complete the specified task.")]
    [DefaultValue("$ExecutionUser")]
    public string AssignedToPrincipal { get; set; } = "$ExecutionUser";

    [Required]
    [ScriptAlias("Name")]
    [DisplayName("Task name")]
    [Description("The name of the task that uniquely identifies it in the UI.")]
    public string TaskName { get; set; }

    [ScriptAlias("Description")]
    [DisplayName("Task description")]
    [FieldEditMode(FieldEditMode.Multiline)]
    public string TaskDescription { get; set; }

    [ScriptAlias("SendEmail")]
    [DisplayName("Send email to assignees")]
    public bool SendEmailNotifications { get; set; }

    /// <summary>
    /// CC addresses are added only to a message that is actually sent, which needs at least one
    /// assignee with an email address.
    /// </summary>
    [Category("Advanced")]
    [ScriptAlias("CC")]
    [DisplayName("CC email addresses")]
    [FieldEditMode(FieldEditMode.Multiline)]
    public string[] AdditionalCCEmailAddresses { get; set; }

    public override OperationProgress GetProgress()
    {
        return new OperationProgress(null, null, true);
    }

    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
    {
        return new ExtendedRichDescription(
            new RichDescription(
                "Wait for ",
                new Hilite(config[nameof(AssignedToPrincipal)]),
                " to complete task ",
                new Hilite(config[nameof(TaskName)])
            ),
            new RichDescription(
                "and ",
                bool.TryParse(config[nameof(SendEmailNotifications)], out bool sendEmail) && sendEmail ? "send email notifications" : "do not send email notifications"
            )
        );
    }

    public override async Task ExecuteAsync(IOperationExecutionContext context)
    {
        // Throws, unlike the missing-principal case below, which only logs and returns.
        if (context is not IBuildMasterContext bmContext)
            throw new NotSupportedException("An instance of IBuildMasterContext is required for this operation");

        this.LogInformation($"Task \"{this.TaskName}\" assigned to principal \"{this.AssignedToPrincipal}\".");
        this.LogInformation("Execution will pause until the task has been marked as performed or the execution is canceled.");

        // Materialized once so that the empty check and the email loop use the same users.
        var usersAssigned = this.GetUsersAssignedToTask().ToArray();
        if (usersAssigned.Length == 0)
        {
            this.LogError($"The principal \"{this.AssignedToPrincipal}\" assigned to the \"{this.TaskName}\" task could not be found.");
            this.LogError("If the specified principal is a group, this means that no users were found in the group.");
            return;
        }

        // A null description is stored as an empty string. The returned sequence number identifies
        // this action when polling below.
        int sequence = DB.Executions_CreateOrUpdateManualAction(
            context.ExecutionId,
            null,
            this.AssignedToPrincipal,
            this.TaskName,
            this.TaskDescription ?? string.Empty,
            null
        ).Value;

        // Emails go out after the action is recorded and before the wait starts.
        if (this.SendEmailNotifications)
            await this.SendNotifications(bmContext, usersAssigned);

        string completedBy = await this.DelayUntilTaskComplete(context, sequence);
        this.LogInformation($"The \"{this.TaskName}\" task has been marked complete by \"{completedBy}\".");
    }

    /// <summary>
    /// A user with the given name takes precedence over a group of the same name. An unknown name
    /// or an empty group gives an empty sequence, which the caller reports as an error.
    /// </summary>
    private IEnumerable<IUserDirectoryUser> GetUsersAssignedToTask()
    {
        // The user result is cast to the shared principal interface so that ?? can fall back to
        // the group lookup.
        var principal = (IUserDirectoryPrincipal)WebSecurity.GetUser(this.AssignedToPrincipal)
            ?? WebSecurity.GetGroup(this.AssignedToPrincipal);

        if (principal == null)
            return Enumerable.Empty<IUserDirectoryUser>();

        if (principal is IUserDirectoryUser user)
            return new[] { user };

        return WebSecurity.GetGroupMembers(principal.Name);
    }

    /// <summary>
    /// Has no timeout: the loop ends only when a non-empty completer name comes back, or when
    /// cancellation makes Task.Delay throw.
    /// </summary>
    private async Task<string> DelayUntilTaskComplete(IOperationExecutionContext context, int sequence)
    {
        while (true)
        {
            string completedBy = DB.Executions_IsManualActionComplete(context.ExecutionId, sequence, null);
            if (!string.IsNullOrEmpty(completedBy))
                return completedBy;

            await Task.Delay(1000, context.CancellationToken);
        }
    }

    private async Task SendNotifications(IBuildMasterContext context, IUserDirectoryUser[] users)
    {
        string htmlTemplateMessage;
        // The build may be null, which the template values allow for, but the stage execution is
        // used without a null check.
        var execution = DB.Builds_GetBuildById(context.BuildId);
        var stageExecution = DB.Builds_GetPipelineStageTargetExecution(context.ExecutionId);

        // The resource name is the type's full name with "EmailTemplate.html" appended directly,
        // with no separator.
        using (var stream = typeof(ManualOperation).Assembly.GetManifestResourceStream(typeof(ManualOperation).FullName + "EmailTemplate.html"))
        {
            // Text values are HTML-encoded before substitution. The formatted date, base URL and
            // execution id are inserted as given.
            htmlTemplateMessage = TemplatingSlim.Apply(stream, new Dictionary<string,string>
            {
                ["TaskName"] = WebUtility.HtmlEncode(this.TaskName),
                ["TaskDescription"] = WebUtility.HtmlEncode(AH.CoalesceString(this.TaskDescription, "not specified")),
                ["ApplicationName"] = WebUtility.HtmlEncode(execution?.Application_Name ?? "(none)"),
                ["ReleaseName"] = WebUtility.HtmlEncode(execution?.Release_Name ?? "(none)"),
                ["CreatedByUser"] = WebUtility.HtmlEncode(AH.CoalesceString(stageExecution.CreatedBy_User_Name, "SYSTEM")),
                ["CreatedDate"] = WUtil.FormatUtcDateTime(stageExecution.CreatedOn_Date),
                ["PipelineName"] = WebUtility.HtmlEncode(execution?.Pipeline_Name ?? "(none)"),
                ["CurrentEnvironment"] = WebUtility.HtmlEncode(stageExecution.Environment_Name ?? "not applicable"),
                ["BaseUrl"] = BuildMasterConfig.System.BaseUrl,
                ["ExecutionId"] = context.ExecutionId.ToString()
            });
        }

        using var client = new BuildMasterSmtpClient();
        using var email = new MailMessage();

        email.From = new MailAddress(BuildMasterConfig.Smtp.FromAddress);
        email.Subject = "A manual action requires your attention: " + this.TaskName;
        email.Body = htmlTemplateMessage;
        email.IsBodyHtml = true;

        // make sure the BuildMaster logo is attached so that it is properly rendered
        var alternate = AlternateView.CreateAlternateViewFromString(email.Body, new ContentType(MediaTypeNames.Text.Html));
        // An inline image displays only when the HTML refers to this ContentId, as
        // cid:BuildMasterLogo.
        var resource = new LinkedResource(typeof(Util).Assembly.GetManifestResourceStream("Privobex.BuildMaster.Resources.BuildMasterHeaderLogo.png"))
        {
            ContentId = "BuildMasterLogo",
            ContentType = new ContentType("image/png")
        };
        alternate.LinkedResources.Add(resource);

        email.AlternateViews.Add(alternate);

        // Users without an address are skipped with a debug message rather than failing the send.
        foreach (var user in users)
        {
            if (string.IsNullOrEmpty(user.EmailAddress))
            {
                this.LogDebug("Manual task is assigned to \"" + user.Name + "\", but no email address is associated with the user account.");
            }
            else
            {
                email.To.Add(user.EmailAddress);
            }
        }

        // A null CC array is treated as empty.
        foreach (string address in this.AdditionalCCEmailAddresses ?? Enumerable.Empty<string>())
            email.CC.Add(address);

        // Send errors become warnings, so the operation still goes on to wait for the task.
        try
        {
            // With no To recipients nothing is sent, even when CC addresses exist.
            if (email.To.Count > 0)
            {
                this.LogDebug("Sending manual task notification email to: " + email.To);
                await client.SendMailAsync(email);
            }
            else
            {
                this.LogDebug("There are no users with email addresses, therefore no manual task notification emails were sent.");
            }
        }
        catch (Exception ex)
        {
            this.LogWarning($"Could not send manual task notification email to user or users \"{email.To}\", the underlying error message was: {ex.Message}");
        }
    }
}
