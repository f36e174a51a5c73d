using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Runtime.CompilerServices;
using System.Xml;
using sollaVel.Utils;

namespace sollaVel.ZALDEZO
{
    public class ZaldezoSignerCustom
    {
        private const string SignedPropertiesType = "http://uri.etsi.org/01903#SignedProperties";

        private XmlDocument document;
        private RSACryptoServiceProvider privateKey;
        private X509Certificate certificate;
        private string digestAlgorithm;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ZaldezoSignerCustom(XmlDocument document, RSACryptoServiceProvider privateKey, X509Certificate certificate, string digestAlgorithm)
        {
            this.document = document;
            this.privateKey = privateKey;
            this.certificate = certificate;
            this.digestAlgorithm = digestAlgorithm;
        }

        /// <summary>
        /// Signs the whole document (enveloped) and appends the Signature to the document element.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SignedXml signDocument()
        {
            SignedXml signedXml = CreateSignedXml();
            signedXml.AddReference(CreateReference(""));
            signedXml.ComputeSignature();
            document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            return signedXml;
        }

        /// <summary>
        /// Builds the XAdES-style signature: a reference to #dataId (or to the whole document, enveloped),
        /// a reference to the SignedProperties, KeyInfo with the certificate, appended inside signTagName.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SignedXml signDocumentV2(string signTagName, string signingTime, string dataId)
        {
            // Whitespace between elements is dropped when the signed XML is loaded again, so it is not signed.
            foreach (XmlNode whitespace in document.SelectNodes("//text()[normalize-space(.) = '']").Cast<XmlNode>().ToList())
            {
                if (whitespace.NodeType == XmlNodeType.Whitespace)
                    whitespace.ParentNode.RemoveChild(whitespace);
            }
            XmlNodeList signNodes = document.GetElementsByTagName(signTagName);
            XmlNode signNode = signNodes.Count > 0 ? signNodes.Item(0) : document.DocumentElement;

            string signatureId = "sigid-" + Guid.NewGuid().ToString();
            PropertiesSignedXml signedXml = (PropertiesSignedXml)CreateSignedXml();
            signedXml.Signature.Id = signatureId;
            signedXml.AddReference(CreateReference(string.IsNullOrEmpty(dataId) ? "" : "#" + dataId));

            XmlElement qualifyingProperties = document.CreateElement("QualifyingProperties");
            qualifyingProperties.SetAttribute("Target", "#" + signatureId);
            XmlElement signedProperties = document.CreateElement("SignedProperties");
            signedProperties.SetAttribute("Id", "SignedProperties-" + signatureId);
            XmlElement signingTimeElement = document.CreateElement("SigningTime");
            signingTimeElement.InnerText = signingTime;
            signedProperties.AppendChild(signingTimeElement);
            signedXml.SignedProperties = signedProperties;
            qualifyingProperties.AppendChild(signedProperties);
            qualifyingProperties.AppendChild(document.CreateElement("UnsignProperties"));
            DataObject dataObject = new DataObject();
            dataObject.Data = qualifyingProperties.SelectNodes(".");
            signedXml.AddObject(dataObject);

            Reference propertiesReference = new Reference("#SignedProperties-" + signatureId);
            propertiesReference.Type = SignedPropertiesType;
            propertiesReference.AddTransform(new XmlDsigExcC14NTransform());
            propertiesReference.DigestMethod = DigestUrl();
            signedXml.AddReference(propertiesReference);

            signedXml.ComputeSignature();
            signNode.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            return signedXml;
        }

        private SignedXml CreateSignedXml()
        {
            SignedXml signedXml = new PropertiesSignedXml(document);
            signedXml.SigningKey = privateKey;
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            signedXml.SignedInfo.SignatureMethod = CONST.HASH_ALGORITHM_SHA256.Equals(digestAlgorithm)
                ? SignedXml.XmlDsigRSASHA256Url : SignedXml.XmlDsigRSASHA1Url;
            KeyInfo keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificate));
            signedXml.KeyInfo = keyInfo;
            return signedXml;
        }

        private Reference CreateReference(string uri)
        {
            Reference reference = new Reference(uri);
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.DigestMethod = DigestUrl();
            return reference;
        }

        /// <summary>
        /// Finds the SignedProperties, which stand in the signature's own Object, not yet in the document.
        /// </summary>
        private class PropertiesSignedXml : SignedXml
        {
            public XmlElement SignedProperties;

            public PropertiesSignedXml(XmlDocument document) : base(document)
            {
            }

            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                if (SignedProperties != null && SignedProperties.GetAttribute("Id") == idValue)
                    return SignedProperties;
                return base.GetIdElement(document, idValue);
            }
        }

        private string DigestUrl()
        {
            return CONST.HASH_ALGORITHM_SHA256.Equals(digestAlgorithm) ? SignedXml.XmlDsigSHA256Url : SignedXml.XmlDsigSHA1Url;
        }
    }
}
