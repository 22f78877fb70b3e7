/*
 * Builds SMTP clients and mail messages from the BuildMaster SMTP settings. The parameterless
 * constructor takes host, port, credentials and SSL from BuildMasterConfig.Smtp, and
 * CreateMailMessage sets the sender to the configured from-address.
 */
using System.Net;
using System.Net.Mail;
using Privobex.BuildMaster.Web;

namespace Privobex.BuildMaster.Web;

public sealed class BuildMasterSmtpClient : SmtpClient
{
    /// <summary>
    /// Chains to the explicit constructor first, then sets network delivery and a 15000 ms (15
    /// second) timeout; the explicit constructor alone leaves both at their defaults.
    /// </summary>
    public BuildMasterSmtpClient()
        : this(BuildMasterConfig.Smtp.Host, BuildMasterConfig.Smtp.Port, BuildMasterConfig.Smtp.UserName, BuildMasterConfig.Smtp.Password, BuildMasterConfig.Smtp.SslEnabled)
    {
        this.DeliveryMethod = SmtpDeliveryMethod.Network;
        this.Timeout = 15000;
    }
    public BuildMasterSmtpClient(string? host, int port, string? username, string? password, bool enableSSL)
    {
        this.Host = host;
        this.Port = port;
        this.EnableSsl = enableSSL;
        this.UseDefaultCredentials = false;
        // Credentials are set only when a user name is given; otherwise none are sent, because
        // default credentials are switched off above.
        if (!string.IsNullOrEmpty(username))
            this.Credentials = new NetworkCredential(username, password);
    }

    public static MailMessage CreateMailMessage(string toEmailAddress) => CreateMailMessage([toEmailAddress]);
    public static MailMessage CreateMailMessage(IEnumerable<string> toEmailAddresses)
    {
        MailMessage mailMessage = new MailMessage()
        {
            From = new MailAddress(BuildMasterConfig.Smtp.FromAddress)
        };
        // Each address is parsed by MailAddress, so a malformed one throws before any message is
        // returned.
        foreach (var toEmailAddress in toEmailAddresses)
            mailMessage.To.Add(new MailAddress(toEmailAddress));
        return mailMessage;
    }
}
