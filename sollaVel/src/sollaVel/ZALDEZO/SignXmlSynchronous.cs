using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace sollaVel.ZALDEZO
{
    /// <summary>
    /// Tidies a document after ZaldezoSigner has added its signature.
    /// </summary>
    public class SignXmlSynchronous
    {
        /// <summary>
        /// Replaces oldValue with newValue in the XML text of the elements named tagName (when empty, of the
        /// signature last added: the data it signed stays as it was digested).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void replace(XmlDocument document, string oldValue, string newValue, string tagName)
        {
            if (string.IsNullOrEmpty(tagName))
            {
                XmlNodeList signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
                if (signatures.Count > 0)
                {
                    XmlElement signature = (XmlElement)signatures.Item(signatures.Count - 1);
                    signature.InnerXml = signature.InnerXml.Replace(oldValue, newValue);
                }
                return;
            }
            foreach (XmlElement element in document.GetElementsByTagName(tagName))
            {
                element.InnerXml = element.InnerXml.Replace(oldValue, newValue);
            }
        }

        /// <summary>
        /// Gives each element named tagName that has no Id the Id prefix + a new GUID.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void addId(XmlDocument document, string tagName, string prefix)
        {
            foreach (XmlElement element in document.GetElementsByTagName(tagName))
            {
                if (string.IsNullOrEmpty(element.GetAttribute("Id")))
                    element.SetAttribute("Id", prefix + Guid.NewGuid().ToString());
            }
        }

        /// <summary>
        /// Declares the default namespace xmlns on the elements named tagName.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void addXmlns(XmlDocument document, string tagName, string xmlns)
        {
            foreach (XmlElement element in document.GetElementsByTagName(tagName))
            {
                element.SetAttribute("xmlns", xmlns);
            }
        }
    }
}
