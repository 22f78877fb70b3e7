/*
 * Listens for the configured event codes and, when one fires, turns the event's code, description,
 * optional application id and details into a form-urlencoded, JSON or XML body, then sends it to
 * the configured URL with the configured HTTP method. GetEventTypes supplies the subscribed codes,
 * and GetCustomDescription reuses it to build display text. GetBody and GetContentType both switch
 * on BodyContentType, so a new format must be added to both, and any other value throws.
 */
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Privobex.BuildMaster.Events;
using Privobex.Documentation;
using Privobex.Extensibility;
using static Privobex.PrivobexLib.Util;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.EventListeners.General;

[DisplayName("Publish Event Details")]
[Description("Publishes event details of an event occurrence to a specified URL with a specified format.")]
[EventListenerProperties(RequiresManageAllPrivileges = false)]
public sealed class PublishDetailsEventListener : EventListenerBase
{
    [Persistent]
    [DisplayName("Event codes")]
    [CustomEditor(typeof(EventListPropertyEditor))]
    public string[]? EventCodes { get; set; }

    [Persistent]
    public string? Url { get; set; }

    [Persistent]
    [DisplayName("HTTP method")]
    public string? HttpMethod { get; set; }

    [Persistent]
    [DisplayName("Body content type")]
    public ContentType BodyContentType { get; set; }

    public override RichDescription GetCustomDescription()
    {
        RichDescription description = new RichDescription("Publish event details to ", new Hilite(this.Url));

        if (this.EventCodes?.Length > 0)
        {
            // Codes that match no known event are dropped, so if none match, the list is empty and
            // the multi-event wording is used with an empty list.
            var eventTypes = this.GetEventTypes().Join(BuildMasterEvent.GetBuildMasterEvents(), c => c, e => e.EventCode, (c, e) => e.EventDescription).ToList();

            if (eventTypes.Count == 1)
                description.AppendContent(" when the ", new Hilite(eventTypes[0]), " event occurs");
            else
                description.AppendContent(" when one of these events occurs: ", new ListHilite(eventTypes));
        }

        return description;
    }

    public override IEnumerable<string> GetEventTypes()
    {
        // A null EventCodes yields an empty sequence, so the listener subscribes to no events and
        // the description gets no event clause.
        return this.EventCodes ?? Enumerable.Empty<string>();
    }
    public override Task EventOccurredAsync(BuildMasterEvent eventDetails)
    {
        ArgumentNullException.ThrowIfNull(eventDetails, nameof(eventDetails));

        // The upload is synchronous and the returned task is already complete, so any network or
        // HTTP error from UploadData is thrown directly to the caller instead of through the task.
        using (var client = new WebClient())
        {
            client.Headers[HttpRequestHeader.ContentType] = GetContentType(this.BodyContentType);
            client.UploadData(this.Url, this.HttpMethod, this.GetBody(eventDetails));

            return Task.CompletedTask;
        }
    }

    private byte[] GetBody(BuildMasterEvent details)
    {
        // UTF8Encoding(false) leaves out the byte order mark, so the body starts with its first
        // JSON, form or XML character.
        using (var mem = new MemoryStream())
        using (var writer = new StreamWriter(mem, new UTF8Encoding(false)))
        {
            var eventCode = details.EventCode;
            var eventDescription = details.EventDescription;

            if (this.BodyContentType == ContentType.FormUrlEncoded)
            {
                // Both values are percent-escaped, so for example the code "A B" is sent as
                // Event_Code=A%20B.
                writer.Write("Event_Code={0}&Event_Description={1}", Uri.EscapeDataString(eventCode), Uri.EscapeDataString(eventDescription));

                if (details.ApplicationId != null)
                {
                    writer.Write("&{0}={1}", nameof(details.ApplicationId), details.ApplicationId.ToString());
                }

                foreach (var detail in details.GetDetails())
                {
                    writer.Write("&{0}={1}", Uri.EscapeDataString(detail.Key), Uri.EscapeDataString(detail.Value.ToString()));
                }
            }
            else if (this.BodyContentType == ContentType.Json)
            {
                // The doubled braces are format escapes and emit a single "{". Values are
                // JSON-encoded, but each detail value is always written as a quoted string.
                writer.Write("{{ \"Event_Code\" : \"{0}\", \"Event_Description\" : \"{1}\" ", JavaScript.JsonEncode(eventCode), JavaScript.JsonEncode(eventDescription));

                if (details.ApplicationId != null)
                {
                    writer.Write(", \"{0}\" : \"{1}\"", nameof(details.ApplicationId), details.ApplicationId.ToString());
                }

                foreach (var detail in details.GetDetails())
                {
                    writer.Write(", \"{0}\" : \"{1}\"", JavaScript.JsonEncode(detail.Key), JavaScript.JsonEncode(detail.Value.ToString()));
                }

                writer.Write("}");
            }
            else if (this.BodyContentType == ContentType.Xml)
            {
                // CloseOutput is false so that disposing the XmlWriter leaves the StreamWriter
                // open for the flush and copy below.
                using (var xmlWriter = XmlWriter.Create(writer, new XmlWriterSettings { CloseOutput = false, Indent = false }))
                {
                    var element = new XElement(
                        "Event",
                        new XAttribute("Event_Code", eventCode),
                        new XAttribute("Event_Description", eventDescription),
                        from d in details.GetDetails()
                        select new XAttribute(d.Key, d.Value));

                    // SetAttributeValue runs after the detail attributes are added, so a detail
                    // keyed "ApplicationId" has its value replaced by the event's application id.
                    if (details.ApplicationId != null)
                    {
                        element.SetAttributeValue("ApplicationId", details.ApplicationId.ToString());
                    }

                    var doc = new XDocument(element);
                    doc.Save(xmlWriter);
                }
            }
            else
            {
                throw new InvalidOperationException("Unexpected body content type.");
            }

            // The StreamWriter buffers its output, so without this flush the array could lack the
            // last characters written.
            writer.Flush();
            return mem.ToArray();
        }
    }
    private static string GetContentType(ContentType contentType)
    {
        switch (contentType)
        {
            case ContentType.Json:
                return "application/json";
            case ContentType.FormUrlEncoded:
                return "application/x-www-form-urlencoded";
            case ContentType.Xml:
                return "text/xml";

            default:
                throw new InvalidOperationException("Unexpected body content type");
        }
    }
    /// <summary>
    /// Gives the display label for each format and throws for any other value, in the same way as
    /// GetContentType.
    /// </summary>
    private static string GetContentTypeDescription(ContentType contentType)
    {
        switch (contentType)
        {
            case ContentType.Json:
                return "JSON";
            case ContentType.FormUrlEncoded:
                return "Form URL Encoded";
            case ContentType.Xml:
                return "XML";

            default:
                throw new InvalidOperationException("Unexpected body content type");
        }
    }

    /// <summary>
    /// Json is the zero member, so BodyContentType is Json until another value is set.
    /// </summary>
    public enum ContentType
    {
        Json,
        FormUrlEncoded,
        Xml
    }
}
