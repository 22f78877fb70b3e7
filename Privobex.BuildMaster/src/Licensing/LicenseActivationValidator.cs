using System;
using System.Management;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Licensing;

namespace Privobex.BuildMaster.Licensing
{
    /// <summary>
    /// Validates keys and activations for non-trial licensed installations.
    /// </summary>
    public static class LicenseActivationValidator
    {
        private static readonly string publicKeyXml = "<RSAKeyValue><Modulus>tyjmrRWwPLBdbWxBlR55OBcZlg+eMzFn2KkoR6XtlmmhfBJkS6CfFOCSs6ouabgy49CvKB7TxG2ZQRivlrTpEBqiCDw4ybltk5N3/ZYqa9ysnGEG/aFVpc/5JPxwj6suzzIth4za31rquk3yuopMbiQV+smBTV8haPktuuDU2Tk=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        /// <summary>
        /// Computed once per process when the class is first used, so hardware changes need a
        /// restart to be seen, and a failure here surfaces as a type initializer error on first
        /// use.
        /// </summary>
        private static readonly string _MachineUID = _GetMachineUID();

        /// <summary>
        /// Validates that the activation code was signed by us, and was
        /// created for the combination of keycode and machine.
        /// </summary>
        public static bool ValidateActivationCode(string activationCode, string licenseKey, string machineUID)
        {
            // Bad Base64, malformed XML, a missing licenseKey or machineUID element (null index
            // result) and key errors all end in the catch and count as invalid.
            try
            {
                // The activation code is a XML document signed with our private key.
                string xmlText = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(activationCode));
                XmlDocument doc = new XmlDocument();
                // No resolver, so external entities and DTD references in the supplied text are
                // not fetched.
                doc.XmlResolver = null;
                doc.LoadXml(xmlText);

                // quick and dirty check.
                if (doc.GetElementsByTagName("licenseKey")[0].InnerText != licenseKey)
                    return false;

                // inside the document is the keycode and machine, make sure those match
                if (doc.GetElementsByTagName("machineUID")[0].InnerText != machineUID)
                    return false;

                // the activation code is verifiable with our public key, which can check the signature to ensure
                // that the document was created by our private key and wasn't changed by the client.
                RSA rsa = RSA.Create();
                rsa.FromXmlString(publicKeyXml);

                // The field comparisons above run before the signature check, so they only reject
                // early; a code is accepted only once the signature verifies.
                if (!VerifyXmlDocumentSignature(doc, rsa))
                    return false;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Validates the activation codes in the database for all license keys.
        /// </summary>
        public static void ValidateCompliance()
        {
            foreach (LicenseKeys licenseKey in StoredProcs.LicenseKeys_GetLicenseKeys().Execute())
            {
                // The UID of the running machine is compared, so a code issued for another machine
                // fails here.
                if (!ValidateActivationCode(licenseKey.ActivationCode_Text, licenseKey.LicenseKey_Text, GetMachineUID()))
                {
                    // this is an additional step created to ease administrator pain - since activation codes are now
                    // hardware dependant, this affects Amazon installations. So we'll give them some leeway, to allow
                    // them to upgrade manually. Also, since sometimes installations may fail, we want to give them
                    // a period of free usage while they contact support.
                    var key = new BuildMasterLicenseKey(licenseKey.LicenseKey_Text);
                    // A failing code is tolerated only while the key's CreatedDate is under six
                    // days old; after that the first failing key throws and stops checking the
                    // rest.
                    if (!(key.CreatedDate > DateTime.Now.AddDays(-6)))
                        throw new ActivationException("The activation code for is invalid for this machine's hardware configuration");
                }
            }
        }

        /// <summary>
        /// Gets a unique identifier for this machine.
        /// </summary>
        public static string GetMachineUID()
        {
            return _MachineUID;
        }

        private static string _GetMachineUID()
        {
            // works with network card hardware ids and CPU serials.
            string hardwareIds = GetMACAddress() + GetCPUId();
            // Empty only when both queries failed or found nothing, since each swallows its own
            // errors and returns an empty string.
            if (string.IsNullOrEmpty(hardwareIds))
                throw new ActivationException("This machine cannot be uniquely identified.");
            
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            byte[] hash = sha1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(hardwareIds));

            // A SHA-1 hash is 20 bytes, so the UID is always a 28-character Base64 string.
            return Convert.ToBase64String(hash);
        }

        private static string GetMACAddress()
        {
            try
            {
                using (ManagementClass mgmt = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                using (ManagementObjectCollection objCol = mgmt.GetInstances())
                {
                    string mac = string.Empty;
                    foreach (ManagementObject obj in objCol)
                    {
                        // Only the first IP-enabled adapter in enumeration order counts, so a
                        // change in that order or in which adapter is enabled changes the machine
                        // UID.
                        if ((bool)obj["IPEnabled"] && mac == string.Empty)
                        {
                            mac = obj["MacAddress"].ToString();
                        }
                        // Every object is disposed, including those skipped after a MAC has been
                        // found.
                        obj.Dispose();
                    }

                    return mac;
                }
            }
            catch
            {
                return String.Empty;
            }
        }

        private static string GetCPUId()
        {
            try
            {
                using (ManagementClass mgmt = new ManagementClass("Win32_Processor"))
                using (ManagementObjectCollection objCol = mgmt.GetInstances())
                {
                    string val = string.Empty;
                    foreach (ManagementObject obj in objCol)
                    {
                        // Only the first processor's id is used on multi-socket machines.
                        if (val == String.Empty)
                        {
                            val = obj.Properties["ProcessorId"].Value.ToString();
                        }
                        obj.Dispose();
                    }
                    return val;
                }
            }
            catch
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Verifies the signature of an XML document against an asymetric algorithm and returns 
        /// a value that indicates whether the document is valid.
        /// </summary>
        private static bool VerifyXmlDocumentSignature(XmlDocument doc, RSA key)
        {
            SignedXml signedXml = new SignedXml(doc);

            // Find the signature node.
            try
            {
                // Only the first Signature element in the XML-DSig namespace is used; if none
                // exists the cast of null gives a null element, LoadXml throws and the code is
                // rejected.
                XmlElement sigElement = (XmlElement)doc
                   .GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
                
                // Load the signature node.
                signedXml.LoadXml(sigElement);
            }
            catch
            {
                return false;
            }

            // Check the signature and return the result.
            return signedXml.CheckSignature(key);
        }
    }
}
