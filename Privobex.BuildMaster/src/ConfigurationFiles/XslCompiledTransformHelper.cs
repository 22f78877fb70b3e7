using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace Privobex.BuildMaster.ConfigurationFiles
{
    /// <summary>
    /// Helper class to apply an XSL template to an instance file
    /// </summary>
    internal sealed class XslCompiledTransformHelper : MarshalByRefObject
    {
        public static string Transform(byte[] template, byte[] instance)
        {
            // The whole template is loaded before the instance is parsed, so a malformed template
            // fails without reading the instance.
            var transform = new XslCompiledTransform();
            using (var templateStream = new MemoryStream(template, false))
            using (var templateReader = new XmlTextReader(templateStream) { XmlResolver = null })
                transform.Load(templateReader, XsltSettings.Default, null);

            using (var instanceStream = new MemoryStream(instance, false))
            {
                // With no resolver, the instance's external entities and DTDs are not fetched
                // while it is loaded.
                var instanceDocument = new XmlDocument { XmlResolver = null };
                instanceDocument.Load(instanceStream);
                using (var stringWriter = new Utf8StringWriter())
                {
                    // No argument list is passed, so template parameters keep their declared
                    // defaults. The document goes in through a reader, so the template's
                    // xsl:strip-space can still apply to it.
                    transform.Transform(new XmlNodeReader(instanceDocument), null, stringWriter);
                    return stringWriter.ToString();
                }
            }
        }

        /// <summary>Text whose XML declaration names UTF-8, the encoding the deployer writes it in.</summary>
        private sealed class Utf8StringWriter : StringWriter
        {
            public override System.Text.Encoding Encoding => PrivobexLib.UTF8Encoding;
        }
    }
}
