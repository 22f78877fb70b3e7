/*
 * Reads the name, code, prices, links and descriptions of one upgrade offer from an XML node, then
 * exposes them as read-only properties. Relative links are resolved against the configured
 * integration URL.
 */
using System;
using System.Xml;
using Privobex.BuildMaster.Configuration;

namespace Privobex.BuildMaster.Web.WebApplication.Upgrades
{
    public sealed class UpgradeInformation
    {
        public string Name { get; private set; }
        public string UpgradeCode { get; private set; }
        public decimal PerpetualPrice { get; private set; }
        public decimal AnnualPrice { get; private set; }
        public string ShortDescription { get; private set; }
        public string Description { get; private set; }
        public string IconUrl { get; private set; }
        public string Url { get; private set; }

        public UpgradeInformation(XmlNode featureNode)
        {
            // A missing attribute makes the indexer return null, so reading Value throws. The same
            // holds for each required attribute below.
            this.Name = featureNode.Attributes["name"].Value;
            this.UpgradeCode = featureNode.Attributes["code"].Value;
            // decimal.Parse uses the current culture and throws on text that is not a number.
            this.PerpetualPrice = decimal.Parse(featureNode.Attributes["perpetualPrice"].Value);
            this.AnnualPrice = decimal.Parse(featureNode.Attributes["annualPrice"].Value);
            // A relative iconUrl such as "img/a.png" is resolved against the integration URL,
            // while an absolute value replaces that URL.
            this.IconUrl = new Uri(new Uri(CoreExConfig.IntegrationUrl), featureNode.Attributes["iconUrl"].Value).ToString();
            this.Url = new Uri(new Uri(CoreExConfig.IntegrationUrl), featureNode.Attributes["url"].Value).ToString();
            // Text comes from child elements. If either element is missing, SelectSingleNode
            // returns null and the constructor throws.
            this.Description = featureNode.SelectSingleNode("description").InnerText;
            this.ShortDescription = featureNode.SelectSingleNode("shortDescription").InnerText;
        }
    }
}
