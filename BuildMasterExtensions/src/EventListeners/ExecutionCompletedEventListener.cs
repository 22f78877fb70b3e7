/*
 * Emails a notice when a deployment execution completes. EventOccurredAsync loads the execution,
 * decides from its status and NotifyOnSuccess whether to send, and builds a subject line. It then
 * hands a LogFormatter the job of writing failure details into the HTML and text bodies and, as
 * AttachLog says, of writing a full indented log as an attachment. The formatter reads the
 * execution's log scopes and entries from the database once, in its constructor, and all three
 * outputs reuse that data. GetCustomDescription turns the listener's settings into a one-sentence
 * summary.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Events;
using Privobex.BuildMaster.Web;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Serialization;
using static Privobex.AH;

#nullable enable

namespace Privobex.BuildMaster.Extensibility.EventListeners;

[DisplayName("Email Notification: Deployment Execution Completed")]
[Description("Sends an email when a deployment execution has completed or has been canceled.")]
[EventListenerProperties(RequiresManageAllPrivileges = false)]
public sealed class ExecutionCompletedEventListener : EmailEventListenerBase<ExecutionCompleteEvent>
{
    /// <summary>
    /// Controls when the full execution log is attached. It is checked both in the description and
    /// when the email is sent.
    /// </summary>
    public enum LogAttachmentOptions
    {
        Always,
        Never,
        OnlyOnFailure
    }
    
    [Persistent]
    [DisplayName("Attach log")]
    public LogAttachmentOptions AttachLog { get; set; }
    [Persistent]
    [DisplayName("Notify on success")]
    public bool NotifyOnSuccess { get; set; }
    [Persistent]
    [DisplayName("Include execution log in email body")]
    public bool IncludeActionLogInEmailBody { get; set; } = true;

    public override RichDescription GetCustomDescription()
    {
        var desc = new RichDescription("Send an email to ");

        // With no addresses, the owner's username is used, or a placeholder phrase if that is
        // null. Three addresses give "Send an email to 3 users".
        var addresses = this.EmailAddresses is { Length: > 0 } emails ? emails : [this.OwnerUsername ?? "the owner of the event listener"];
        if (addresses.Length == 1)
            desc.AppendContent(addresses[0]);
        else
            desc.AppendContent(addresses.Length, " users");

        desc.AppendContent(" when a build execution has ");
        if (this.NotifyOnSuccess)
            desc.AppendContent("completed");
        else
            desc.AppendContent("failed");

        if (this.AttachLog != LogAttachmentOptions.Never)
        {

            desc.AppendContent(" and attach the execution log");
            // With OnlyOnFailure the sentence ends "...and attach the execution log if the
            // execution failed".
            if (this.AttachLog == LogAttachmentOptions.OnlyOnFailure)
                desc.AppendContent(" if the execution failed");
        }

        return desc;
    }

    // written for this build: the first commit's file has no EventOccurredAsync, which its base class requires
    /// <summary>
    /// Emails the failure details of a completed deployment execution (of every one when NotifyOnSuccess),
    /// with its full log attached as AttachLog says.
    /// </summary>
    public override Task EventOccurredAsync(ExecutionCompleteEvent eventDetails)
    {
        var execution = DB.Builds_GetPipelineStageTargetExecution(eventDetails.ExecutionId);
        // An unknown execution id is logged as an error, and no email is sent.
        if (execution == null)
        {
            this.LogError($"Deployment execution {eventDetails.ExecutionId} was not found.");
            return Task.CompletedTask;
        }

        // Only the Error status counts as a failure. Warning and every other status are mailed
        // only when NotifyOnSuccess is set.
        var failed = execution.ExecutionStatus_Code == Domains.ExecutionStatus.Error;
        if (!failed && !this.NotifyOnSuccess)
            return Task.CompletedTask;

        // For example, a Warning run gives a subject like "App 1.0 Build 3 deployment to Test
        // completed with warnings".
        var result = failed ? "failed" : execution.ExecutionStatus_Code == Domains.ExecutionStatus.Warning ? "completed with warnings" : "succeeded";
        var subject = $"{execution.Application_Name} {execution.Release_Name} Build {execution.Build_Number} deployment to {execution.PipelineStage_Name} {result}";
        // Passes false for canViewDebug, which the formatter hands on to the log-entry query.
        var formatter = LogFormatter.Create(execution, false);

        var html = new StringWriter();
        // The subject is HTML-encoded because application and release names are placed into
        // markup.
        html.Write($"<p>{System.Net.WebUtility.HtmlEncode(subject)}.</p>");
        var text = new StringWriter();
        text.WriteLine(subject + ".");
        text.WriteLine();
        // Both body writers return early when no scope holds an error, so a clean run's email has
        // only the subject line.
        if (this.IncludeActionLogInEmailBody)
        {
            formatter.BuildHtmlBody(html);
            formatter.BuildTextBody(text);
        }

        // The using statement disposes the message and any attachment once SendEmail returns.
        using var message = this.GetMailMessage(subject, html.ToString(), text.ToString());
        if (this.AttachLog == LogAttachmentOptions.Always || (this.AttachLog == LogAttachmentOptions.OnlyOnFailure && failed))
        {
            var log = new StringWriter();
            formatter.WriteFullLog(log);
            // Execution 42 gives the attachment name "execution-42.log".
            message.Attachments.Add(System.Net.Mail.Attachment.CreateAttachmentFromString(log.ToString(), $"execution-{execution.Execution_Id}.log"));
        }

        this.SendEmail(message);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Writes an execution's log in three shapes: HTML failure details, text failure details, and a
    /// full indented text log.
    /// </summary>
    private abstract class LogFormatter(PipelineStageTargetExecutions_Extended execution, bool canViewDebug)
    {
        public abstract void BuildHtmlBody(TextWriter writer);
        public abstract void BuildTextBody(TextWriter writer);
        public abstract void WriteFullLog(TextWriter writer);
        public static LogFormatter Create(PipelineStageTargetExecutions_Extended execution, bool canViewDebug)
        {
            // Create always returns a ScopedLogFormatter built from the execution's scope list.
            var scopes = DB.Executions_GetExecutionLogScopes(execution.Execution_Id);
            return new ScopedLogFormatter(execution, canViewDebug, scopes);
        }

        private sealed class ScopedLogFormatter : LogFormatter
        {
            public ScopedLogFormatter(PipelineStageTargetExecutions_Extended execution, bool canViewDebug, IList<ScopedExecutionLogs> scopes)
                : base(execution, canViewDebug)
            {
                // Keyed by Scope_Sequence, so Values come back in sequence order. A duplicate
                // sequence keeps the last scope read.
                this.scopes = new SortedList<int, ScopedExecutionLogs>();

                foreach (var scope in scopes)
                    this.scopes[scope.Scope_Sequence] = scope;

                var entries = DB.Executions_GetLogEntries(execution.Execution_Id, null, null, (YNIndicator)canViewDebug);
                // Holds the distinct scopes that have an entry at Error level or above, ordered by
                // each scope's first such entry. Errors in scope 5 (entry 10), scope 2 (entry 12)
                // and scope 5 (entry 14) give [5, 2].
                this.errorScopes = entries.Where(e => e.LogEntry_Level >= (int)MessageLevel.Error).OrderBy(e => e.LogEntry_Sequence).Select(e => e.Scope_Sequence).Distinct().ToList();
                // The lookup yields an empty sequence for a scope with no entries, so the later
                // loops need no null checks.
                this.entries = entries.ToLookup(e => e.Scope_Sequence);
            }

            private readonly SortedList<int, ScopedExecutionLogs> scopes;
            private readonly ILookup<int, ScopedExecutionLogEntries> entries;                
            private readonly List<int> errorScopes;

            public override void BuildHtmlBody(TextWriter writer)
            {
                if (this.errorScopes.Count == 0)
                    return;

                using (var html = new Privobex.Web.SlimHtmlTextWriter(writer, 0, false))
                {
                    foreach (int scopeId in errorScopes)
                    {
                        // Relies on every erroring entry's scope being in the scope list; the
                        // SortedList indexer throws for a missing key.
                        var scope = scopes[scopeId];
                        
                        html.WriteStartTag("table");
                        html.WriteAttribute("class", "styled-table");
                        html.WriteAttribute("cellpadding", "0");
                        html.WriteAttribute("cellspacing", "0");
                        html.WriteAttribute("border", "0");
                        html.WriteAttribute("align", "center");

                        html.WriteStartTag("tr");
                        html.WriteAttribute("class", "top-left top-right");
                        html.WriteStartTag("th");
                        html.WriteEncodedText("Failure Details");
                        html.WriteEndTag();
                        html.WriteEndTag();

                        html.WriteStartTag("tr");
                        html.WriteAttribute("class", "odd");
                        html.WriteStartTag("td");
                        html.WriteAttribute("class", "bottom-left bottom-right");

                        html.WriteStartTag("b");
                        // Scope names and entry texts are stored as bytes and decoded as UTF-8.
                        html.WriteEncodedText(PrivobexLib.UTF8Encoding.GetString(scope.Scope_Name));
                        html.WriteEndTag();
                        
                        // Lists every entry of the failed scope, not only the errors, in sequence
                        // order.
                        var scopeEntries = entries[scope.Scope_Sequence].OrderBy(e => e.LogEntry_Sequence).ToList();

                        html.Write("<br/>");

                        foreach (var entry in scopeEntries)
                        {
                            html.WriteStartTag("div");
                            // Each entry is coloured by level. Levels outside the four listed fall
                            // back to the same grey as Information.
                            html.WriteAttribute(
                                "style",
                                "color:" + ((ISwitch<string>)Switch<MessageLevel, string>((MessageLevel)entry.LogEntry_Level)
                                .Case(MessageLevel.Debug, "#bbbbbb")
                                .Case(MessageLevel.Information, "#333333")
                                .Case(MessageLevel.Warning, "#FF9E28")
                                .Case(MessageLevel.Error, "#D81731")
                                .Default("#333333")).End());
                            
                            html.WriteEncodedText(PrivobexLib.UTF8Encoding.GetString(entry.LogEntry_Text));
                            html.WriteEndTag();
                        }
                        
                        // Closes td, tr and table in that order, matching the three open tags.
                        html.WriteEndTag();
                        html.WriteEndTag();
                        html.WriteEndTag();
                    }
                }
            }
            public override void BuildTextBody(TextWriter writer)
            {
                if (this.errorScopes.Count == 0)
                    return;

                foreach (int scopeId in errorScopes)
                {
                    var scope = scopes[scopeId];
                    // Shows the scope name in asterisks, then each entry on its own tab-indented
                    // line, then a blank line.
                    writer.WriteLine("**" + PrivobexLib.UTF8Encoding.GetString(scope.Scope_Name) + "**");
                    var scopeEntries = entries[scope.Scope_Sequence].OrderBy(e => e.LogEntry_Sequence).ToList();
                    if (scopeEntries.Count > 0)
                    {
                        foreach (var entry in scopeEntries)
                            writer.WriteLine("\t"+PrivobexLib.UTF8Encoding.GetString(entry.LogEntry_Text));
                    }
                    writer.WriteLine();
                }
            }

            public override void WriteFullLog(TextWriter writer)
            {
                // Starts from each root scope, in sequence order, and recurses through its
                // children.
                foreach (var scope in this.scopes.Values.Where(s => !s.Parent_Scope_Sequence.HasValue))
                {
                    this.WriteLogScope(writer, scope, 0);
                }
            }

            private void WriteLogScope(TextWriter writer, ScopedExecutionLogs scope, int level)
            {
                writer.Write(new string('\t', level));
                writer.WriteLine("**" + PrivobexLib.UTF8Encoding.GetString(scope.Scope_Name) + "**");
                // Entries are written in the order the query returned them, without the sort the
                // body writers apply.
                foreach (var entry in this.entries[scope.Scope_Sequence])
                {
                    writer.Write(new string('\t', level+1));
                    writer.WriteLine(PrivobexLib.UTF8Encoding.GetString(entry.LogEntry_Text));
                }
                // Children are found by scanning all scopes for each parent. A grandchild's name
                // gets two tabs and its entries three.
                foreach (var childScope in this.scopes.Values.Where(s => s.Parent_Scope_Sequence == scope.Scope_Sequence).OrderBy(s => s.Scope_Sequence))
                    this.WriteLogScope(writer, childScope, level + 1);

                writer.WriteLine();
            }
        }

    }
}
