/*
 * Serves update checks by handing the two flags to GetAvailableUpdates and passing its answer back
 * through an async wrapper; usageData is not passed on. UpdateInfo and ReleaseNote carry the
 * result: a version number plus release notes keyed by version, each note holding an issue id and
 * a title.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web;

namespace Privobex.BuildMaster.Web
{
	public static partial class ExtensionDownloader
	{
        public static partial class Gallery
        {
            /// <summary>
            /// The return comes before any await, so the method runs to completion on the calling
            /// thread and hands back a task that is already finished. If GetAvailableUpdates
            /// throws, the exception is stored in that task rather than thrown at the call, so
            /// callers see it only when they await the task or read its result. The useKey and
            /// includeReleaseNotes flags reach GetAvailableUpdates unchanged.
            /// </summary>
            public static async Task<UpdateInfo> GetAvailableUpdatesAsync(bool useKey, bool includeReleaseNotes, XDocument usageData = null)
            {
                // The maker's update service is not asked (no licence key or usage data is sent): no newer
                // version and no release notes, as GetAvailableUpdates answers.
                return GetAvailableUpdates(useKey, includeReleaseNotes);

                var notes = new SortedList<Version, ReleaseNote[]>();

                string url = BuildMasterConfig.ServiceUrls.ProductUpdates;
                if (useKey)
                    url += "/" + HttpUtility.UrlEncode(AH.CoalesceString(LicensingInformation.Current.RawLicenseKey, string.Empty));
                url += "?ver=" + typeof(Gallery).Assembly.GetName().Version.ToString(3);
                if (includeReleaseNotes)
                    url += "&notes=yes";

                var req = WebRequest.Create(url);

                XDocument doc;
                if (usageData != null)
                {
                    req.Method = "POST";
                    req.ContentType = "text/xml";
                    req.Headers[HttpRequestHeader.AcceptEncoding] = "gzip";
                    using (var stream = await req.GetRequestStreamAsync())
                    using (var compressedstream = new GZipStream(stream, CompressionMode.Compress))
                    using (var writer = XmlWriter.Create(compressedstream, new XmlWriterSettings { Indent = false }))
                        usageData.Save(writer);
                }
                using (var response = await req.GetResponseAsync())
                using (var stream = response.GetResponseStream())
                {
                    if ((response.Headers[HttpResponseHeader.ContentEncoding] ?? string.Empty).IndexOf("gzip", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        using (var decompressed = new GZipStream(stream, CompressionMode.Decompress))
                            doc = XDocument.Load(decompressed);
                    }
                    else
                        doc = XDocument.Load(stream);
                }

                foreach (var release in from r in doc.Descendants("release")
                                        select new
                                        {
                                            Version = new Version((string)r.Attribute("releaseNumber")),
                                            Notes = (from n in r.Descendants("releaseNote")
                                                     select new ReleaseNote((string)n.Element("issueId"), (string)n.Element("title"))).ToArray()
                                        })
                {
                    notes[release.Version] = release.Notes;
                }

                return new UpdateInfo(new Version((string)doc.Root.Attribute("currentVersion")), notes);
            }

            public sealed partial class UpdateInfo 
            {
                /// <summary>
                /// Internal, so only code in this assembly can build a result. No argument is
                /// checked, so a null version or null dictionary is stored as it is. The dictionary
                /// is kept by reference, not copied, so later changes made through the caller's
                /// reference show up in ReleaseNotes.
                /// </summary>
                internal UpdateInfo(Version buildMasterVersion, IDictionary<Version, ReleaseNote[]> releaseNotes)
                {
                    this.BuildMasterVersion = buildMasterVersion;
                    this.ReleaseNotes = releaseNotes;
                }

                public Version BuildMasterVersion { get; private set;}
                /// <summary>
                /// Each key is a release version and its value is that release's notes; the
                /// dictionary itself stays writable through this property.
                /// </summary>
                public IDictionary<Version, ReleaseNote[]> ReleaseNotes { get; private set; }
            }
            /// <summary>
            /// Holds one note's issue id and title exactly as passed in; either may be null, since
            /// nothing is checked.
            /// </summary>
            public sealed class ReleaseNote
            {
                public string IssueId { get; private set; }
                public string Title { get; private set; }

                /// <summary>
                /// Internal like the UpdateInfo constructor, so notes are built only inside this
                /// assembly.
                /// </summary>
                internal ReleaseNote(string issueId, string title)
                {
                    this.IssueId = issueId;
                    this.Title = title;
                }
            }
        }
	}
}
