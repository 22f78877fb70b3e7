using System.ComponentModel;
using System.Net.Mail;
using System.Net.Mime;
using System.Text.RegularExpressions;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Security;
using Privobex.ExecutionEngine.Variables;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.EventListeners;

/// <summary>
/// Abstract class for an event listener which sends an Email,
/// comes with some functionality
/// </summary>
public abstract class EmailEventListenerBase : EventListenerBase
{
#nullable disable
    [Persistent]
    [Browsable(false)]
    public string[] EmailAddresses { get; set; }
#nullable restore

    protected virtual IEnumerable<string> GetEmailAddresses()
    {
        // Entries are trimmed and blanks dropped, so an array of only blanks falls through to the
        // owner's default address.
        var email = EmailAddresses?.Select(s => s.Trim()).Where(e => !string.IsNullOrEmpty(e));
        if (email?.Any() == true)
            return email;

        var address = GetDefaultEmailAddress();
        // Returns an empty list when no default address exists, leaving the caller with no
        // recipients.
        if (string.IsNullOrEmpty(address))
            return [];

        return [address];
    }

    protected virtual string GeneratePlainTextBodyFromHtml(string htmlEmailBody)
    {
        // Line breaks are dropped first; otherwise the next step would turn each one into an extra
        // newline.
        htmlEmailBody = Regex.Replace(htmlEmailBody, "<[ ]*br[ ]*/?[ ]*>", string.Empty); // remove <br> characters before generating plain text body from html
        // Every other tag becomes a newline, e.g. "<p>Hi</p>" gives "\nHi\n".
        htmlEmailBody = Regex.Replace(htmlEmailBody, "<[^>]*>", Environment.NewLine);
        htmlEmailBody = htmlEmailBody.Replace("&nbsp;", " ");
        htmlEmailBody = htmlEmailBody.Replace("&lt;", "<");
        htmlEmailBody = htmlEmailBody.Replace("&gt;", ">");
        // "&amp;" is decoded last so text like "&amp;lt;" ends as "&lt;" and is not decoded twice.
        htmlEmailBody = htmlEmailBody.Replace("&amp;", "&");

        return htmlEmailBody;
    }

    /// <summary>
    /// Sends an email using the provided subject and variable replacements using embedded resources for the 
    /// body text; the html body is read from an embedded resource whose name ends in .html
    /// 
    /// The plain text body is read from an embedded resource with the same name as the 
    /// embedded resource used for the html body, except a .txt extension instead.
    /// </summary>
    /// <param name="subject">Subject of the email</param>
    /// <param name="variableReplacements">Variable values used when evaluating the templates</param>
    protected void SendEmailFromTemplate(string subject, IDictionary<string,string> variableReplacements)
    {
        using (var htmlContentStream = this.GetHtmlTemplateStream())
        using (var plainTextBodyStream = this.GetPlainTextBodyStream())
        {
            string htmlEmailBody = new StreamReader(htmlContentStream).ReadToEnd();
            string plainTextBodyWithReplacements = new StreamReader(plainTextBodyStream).ReadToEnd();

            // HTML gets an encoding context so substituted values cannot inject markup; the plain
            // text body uses raw values.
            htmlEmailBody = ProcessedString.Parse(htmlEmailBody)
                .EvaluateValueAsync(new HtmlEncodedVariableEvaluationContext(variableReplacements)).GetAwaiter().GetResult().AsString();

            plainTextBodyWithReplacements = ProcessedString.Parse(plainTextBodyWithReplacements)
                .EvaluateValueAsync(new EmptyVariableEvaluationContext(variableReplacements)).GetAwaiter().GetResult().AsString();

            this.SendEmail(subject, htmlEmailBody, plainTextBodyWithReplacements);
        }
    }

    /// <summary>
    /// Gets the html template resource by name of class with the extension ".html"
    /// </summary>
    protected virtual Stream GetHtmlTemplateStream()
    {
        // The resource name must equal the listener's full type name plus ".html", which ties file
        // name and namespace to the class.
        string name = this.GetType().FullName + ".html";
        return this.GetManifestResourceStream(name);
    }

    /// <summary>
    /// Gets the plain text template resource by name of class with the extension ".txt"
    /// </summary>
    protected virtual Stream GetPlainTextBodyStream()
    {
        string name = this.GetType().FullName + ".txt";
        return this.GetManifestResourceStream(name);
    }

    /// <summary>
    /// Sets up the MailMessage for this Email, using a default set of addresses and an embedded logo in the PNG format.
    /// Overriding this method gives you full control over the contents of the email.
    /// </summary>
    /// <param name="subject">Email subject</param>
    /// <param name="htmlEmailBody">HTML body of the email</param>
    /// <param name="plainTextBody">Plain text to be used for email clients not able to display HTML email bodies</param>
    protected virtual MailMessage GetMailMessage(string subject, string htmlEmailBody, string plainTextBody)
    {
        MailMessage message = BuildMasterSmtpClient.CreateMailMessage(this.GetEmailAddresses());

        // The plain text view is added before the HTML view because mail clients generally prefer
        // the last alternative they can show.
        message.Subject = subject.ToString();

        // Create plain text view and add as an alternative
        message.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(plainTextBody, new ContentType(MediaTypeNames.Text.Plain)));

        // Create HTML view and add as an alternative
        AlternateView htmlView = AlternateView.CreateAlternateViewFromString(this.ApplyBuildMasterEmailTemplate(htmlEmailBody), new ContentType(MediaTypeNames.Text.Html));

        // The logo is read from the base library's assembly, not the subclass's, and is referenced
        // in the HTML by its ContentId.
        LinkedResource linkedBuildMasterLogo = new LinkedResource(typeof(EventListenerBase).Assembly.GetManifestResourceStream("Privobex.BuildMaster.Resources.BuildMasterHeaderLogo.png"))
        {
            ContentId = "BuildMasterLogo",
            ContentType = new ContentType("image/png")
        };

        htmlView.LinkedResources.Add(linkedBuildMasterLogo);

        // Add html view as an alternative
        message.AlternateViews.Add(htmlView);

        return message;
    }

    /// <summary>
    /// Gets the default email address for the email of the Event Handler's OwnerUsername.
    /// </summary>
    protected virtual string GetDefaultEmailAddress()
    {
        // Falls back to the listener owner's address; an unknown user yields null.
        return this.GetDefaultEmailAddress(this.OwnerUsername);
    }
    /// <summary>
    /// Gets the default email address for the email of the specified user name.
    /// </summary>
    /// <param name="username">The name of the user whose email to retrieve.</param>
    protected virtual string GetDefaultEmailAddress(string username)
    {
        return WebSecurity.GetUser(username)?.EmailAddress;
    }

    /// <summary>
    /// Sends an Email with specified subject and html body, automatically generates the plain text body by removing 
    /// html tags.
    /// </summary>
    /// <param name="subject">Subject of the email</param>
    /// <param name="htmlEmailBody">Html Email body</param>
    public void SendEmail(string subject, string htmlEmailBody)
    {
        this.SendEmail(subject, htmlEmailBody, this.GeneratePlainTextBodyFromHtml(htmlEmailBody));
    }

    /// <summary>
    /// Sends an Email with the specified subject, html body, and plain text body.
    /// Embedded BuildMaster Logo is automatically added for you.
    /// </summary>
    public void SendEmail(string subject, string htmlEmailBody, string plainTextBody)
    {
        // Disposing the message also releases the view and logo streams it owns.
        using (MailMessage mailMessage = this.GetMailMessage(subject, htmlEmailBody, plainTextBody))
        {
            this.SendEmail(mailMessage);
        }
    }

    /// <summary>
    /// Sends an Email with the provided MailMessage
    /// </summary>
    public void SendEmail(MailMessage message)
    {
        using (BuildMasterSmtpClient client = new BuildMasterSmtpClient())
        {
            client.Send(message);
        }
    }

    /// <summary>
    /// Applies a generic BuildMaster email to an email body.
    /// </summary>
    /// <param name="htmlBody">The body to put content into.</param>
    /// <returns>Html Body that can be added to a Mail Message.</returns>
    protected string ApplyBuildMasterEmailTemplate(string htmlBody)
    {
        var assembly = typeof(EventListenerBase).Assembly;
        using (Stream stream = assembly.GetManifestResourceStream("Privobex.BuildMaster.Extensibility.EventListeners.EventListenerHtmlEmailTemplate.html"))
        {
            // The body is inserted wherever "[[MainContent]]" appears in the shared layout.
            return new StreamReader(stream).ReadToEnd().Replace("[[MainContent]]", htmlBody);
        }

    }
    /// <summary>
    /// Resources are looked up in the subclass's assembly, so templates must be embedded next to
    /// the listener type.
    /// </summary>
    private Stream GetManifestResourceStream(string name)
    {
        try
        {
            Stream stream = this.GetType().Assembly.GetManifestResourceStream(name);
            if (stream == null)
            {
                // A missing resource and a lookup failure both end in the same descriptive
                // exception below.
                throw new InvalidOperationException();
            }
            return stream;
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException(String.Format("The specified resource stream \"{0}\" was not found in the project. Make sure the template file names match the type name of the EventListener, the file names are marked as Embedded Resources, each template file name ends with a .txt and .html extension, and that the default assembly namespace and folder path matches the namespace of the EventListener.", name), ex);
        }
    }
}
