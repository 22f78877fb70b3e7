// Stand-in for the maker's core extension (PrivobexCore): the Send-Email operation that the pipelines' e-mail
// steps and listeners write (SendEmailStep, SendEmailEventListener).
using System.ComponentModel;
using Privobex.BuildMaster.Web;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;

namespace Privobex.Extensions.Operations.General;

/// <summary>Sends a plain-text message to the addresses given (comma separated) through the program's SMTP settings, as its e-mail listeners do.</summary>
[ScriptAlias("Send-Email")]
[DisplayName("Send Email")]
[Description("Sends an email message.")]
public sealed class SendEmailOperation : ExecuteOperation
{
    [Required]
    [ScriptAlias("To")]
    [DisplayName("To")]
    public string To { get; set; }

    [ScriptAlias("Subject")]
    [DisplayName("Subject")]
    public string Subject { get; set; }

    [ScriptAlias("Body")]
    [ScriptAlias("Text")]
    [DisplayName("Body")]
    public string Body { get; set; }

    public override async Task ExecuteAsync(IOperationExecutionContext context)
    {
        this.LogInformation($"Sending email to {this.To}...");
        using var client = new BuildMasterSmtpClient();
        using var message = BuildMasterSmtpClient.CreateMailMessage([]);
        message.To.Add(this.To);
        message.Subject = this.Subject;
        message.Body = this.Body ?? string.Empty;
        await client.SendMailAsync(message);
    }
}
