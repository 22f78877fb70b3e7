using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using Privobex.BuildMaster.Configuration;

namespace Privobex.BuildMaster.Web.WebApplication.Upgrades
{
    /// <summary>
    /// Reads the upgrade offers document from the integration site, one <see cref="UpgradeInformation"/>
    /// per feature element, by upgrade code.
    /// </summary>
    public static class UpgradeInformationDownloader
    {
        /// <summary>
        /// The offers by upgrade code, or null when the document could not be downloaded.
        /// </summary>
        public static IDictionary<string, UpgradeInformation> GetUpgradeInformation()
        {
            try
            {
                using (var client = new PrivobexDotComWebClient { Timeout = 10000 })
                {
                    var document = new XmlDocument();
                    document.LoadXml(Encoding.UTF8.GetString(client.DownloadData(CoreExConfig.IntegrationUrl.TrimEnd('/') + "/upgrades")));
                    return document.SelectNodes("//feature")
                        .Cast<XmlNode>()
                        .Select(n => new UpgradeInformation(n))
                        .ToDictionary(i => i.UpgradeCode, StringComparer.OrdinalIgnoreCase);
                }
            }
            catch (WebException)
            {
                return null;
            }
        }
    }
}
