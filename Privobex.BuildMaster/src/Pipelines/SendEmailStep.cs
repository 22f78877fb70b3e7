/*
 * Holds an email step's recipient, subject and body, and can rebuild them from a parsed Send-Email
 * ActionStatement. WriteTo writes them back as an "##AH:Email" marker followed by that statement,
 * and GetDescription shows only the recipient and subject.
 */
using System.Collections.Generic;
using Privobex.Documentation;
using Privobex.ExecutionEngine;

namespace Privobex.BuildMaster.Pipelines
{
    public sealed class SendEmailStep : PrePostScript
    {
        public const string Header = "Email";

        public SendEmailStep(string to, string subject, string body)
        {
            this.To = to;
            this.Subject = subject;
            this.Body = body;
        }
        public SendEmailStep(ActionStatement action)
        {
            // Argument keys come from nameof, so they are the literal strings "To", "Subject" and
            // "Body"; renaming a property changes its key and stops scripts written earlier from
            // being read.
            this.To = action.Arguments[nameof(To)];
            this.Subject = action.Arguments[nameof(Subject)];
            this.Body = action.Arguments[nameof(Body)];
        }

        public string To { get; }
        public string Subject { get; }
        public string Body { get; }

        public override void WriteTo(ScriptWriter writer)
        {
            writer.Write("##AH:" + Header);

            new ActionStatement(
                new QualifiedName("Send-Email"),
                new Dictionary<string, string>
                {
                    [nameof(To)] = To,
                    [nameof(Subject)] = Subject,
                    [nameof(Body)] = Body
                }).Write(writer);
        }
        public override RichDescription GetDescription()
        {
            return new RichDescription(
                "Send email to ", this.To, " with subject ", this.Subject
            );
        }
    }
}
