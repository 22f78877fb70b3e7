/*
 * Carries exceptions across ASMX service calls. WrapException logs the exception and packs its
 * type, message, stack trace and a base64 serialized copy into a SOAP fault detail.
 * UnwrapException restores the serialized exception from that detail or builds an
 * UnwrappableException from the text fields. Both fall back to the original exception if their XML
 * handling fails.
 */
using System;
using System.Web;
using System.Web.Services.Protocols;
using System.Xml;
using Privobex.BuildMaster;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Web
{
    /// <summary>
    /// Allows exceptions to be serialized and passed across ASMX services.
    /// </summary>
    public static class SoapExceptionWrapper
    {
        private static XmlElement addEl(XmlElement parentElement, string name, string innerText)
        {
            var newEl = parentElement.OwnerDocument.CreateElement(name, SoapException.DetailElementName.Namespace);
            newEl.InnerText = innerText;
            parentElement.AppendChild(newEl);
            return newEl;
        }

        public static Exception WrapException(Exception ex)
        {
            if (ex == null) throw new ArgumentNullException("arg");

            try
            {
                Logger.Error("Exception received: " + ex);

                // A serialization failure is swallowed and leaves this null; the text elements
                // still let UnwrapException build an UnwrappableException.
                string serializedException = null;
                try
                {
                    serializedException = Privobex.Serialization.Persistence.SerializeToBase64String(ex);
                }
                catch
                {
                }

                var doc = new XmlDocument();

                // create detai wrapper element
                var detailEl = doc.CreateElement(SoapException.DetailElementName.Name, SoapException.DetailElementName.Namespace);
                // The element names added below must match the XPath queries in UnwrapException
                // character for character.
                doc.AppendChild(detailEl);

                // add exception info elements to details element
                addEl(detailEl, "ExeptionType", ex.GetType().FullName);
                addEl(detailEl, "ExceptionMessage", ex.Message);
                addEl(detailEl, "ExceptionTrace", ex.StackTrace);
                addEl(detailEl, "ExceptionB64", serializedException);

                // Outside an HTTP request, the fault actor URI is empty.
                string faultUri = (HttpContext.Current == null) ? string.Empty : HttpContext.Current.Request.Url.AbsoluteUri;

                // The fault code is DetailElementName, whose name is detail, and UnwrapException
                // checks for that name to recognise a wrapped fault.
                return new SoapException(ex.Message, SoapException.DetailElementName, faultUri, detailEl);
            }
            catch
            {
                // don't let exception wrapping raise a new exception. 
                return ex;
            }
        }
        /// <summary>
        /// Only SOAP faults with that code are examined; any other exception comes back unchanged.
        /// </summary>
        public static Exception UnwrapException(Exception ex)
        {
            var soap = ex as SoapException;
            if (soap == null)
                return ex;

            try
            {
                if (soap.Code.Name == "detail")
                {
                    string eType = soap.Detail.SelectSingleNode("ExeptionType/text()").Value;
                    string eMsg = soap.Detail.SelectSingleNode("ExceptionMessage/text()").Value;
                    string eStackTrace = soap.Detail.SelectSingleNode("ExceptionTrace/text()").Value;
                    string eSerialized = soap.Detail.SelectSingleNode("ExceptionB64/text()").Value;

                    Exception unwrappedException = null;

                    try
                    {
                        // Deserialization is tried first; if it fails or yields no Exception, the
                        // text fields form an UnwrappableException with the original type name as
                        // its source.
                        unwrappedException = Privobex.Serialization.Persistence.DeserializeFromBase64String(eSerialized) as Exception;
                    }
                    catch
                    {
                    }

                    if (unwrappedException != null)
                    {
                        return unwrappedException;
                    }
                    else
                    {
                        return new UnwrappableException(eMsg, eStackTrace, eType);
                    }
                }

            }
            catch (Exception invalidCast)
            {
                // Any failure while reading the detail, such as a missing element that leaves
                // SelectSingleNode null, is only logged at debug level.
                Logger.Debug(String.Format("Unable to process exception: {0}", invalidCast));
            }

            // if we do xml processing and something weird happens, defer to the original exception
            return ex;
        }
    }
}
