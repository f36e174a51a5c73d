// Stand-in for PackageDigitalSignatureManager (and the PackageRelationshipSelector it takes), which Mono does not
// implement: there every member throws NotImplementedException. HashDataFile and SignFile(byte[]), for a signer outside
// the program, exist in no framework. Only the members sollaVel calls. It writes an OPC XML signature into the package:
// the origin part, an XML signature part, a package Object (Manifest of the signed parts and relationships,
// SignatureTime), the caller's objects and references, and KeyInfo with the certificate.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace System.IO.Packaging
{
    /// <summary>
    /// Chooses relationships of a part (or of the package, "/") to sign, by Id or by type.
    /// </summary>
    public sealed class PackageRelationshipSelector
    {
        public PackageRelationshipSelector(Uri sourceUri, PackageRelationshipSelectorType selectorType, string selectionCriteria)
        {
            SourceUri = sourceUri;
            SelectorType = selectorType;
            SelectionCriteria = selectionCriteria;
        }

        public Uri SourceUri { get; }

        public PackageRelationshipSelectorType SelectorType { get; }

        public string SelectionCriteria { get; }
    }

    /// <summary>
    /// A signature written into the package.
    /// </summary>
    public class PackageDigitalSignature
    {
    }

    /// <summary>
    /// Signs parts and relationships of a package with an OPC XML signature, at once or through an outside signer.
    /// </summary>
    public class PackageDigitalSignatureManager
    {
        private const string OpcNamespace = "http://schemas.openxmlformats.org/package/2006/digital-signature";
        private const string RelationshipsNamespace = "http://schemas.openxmlformats.org/package/2006/relationships";
        private static readonly Uri OriginUri = new Uri("/package/services/digital-signature/origin.psdsor", UriKind.Relative);

        private readonly Package package;
        private XmlDocument signature;

        public PackageDigitalSignatureManager(Package package)
        {
            this.package = package;
        }

        public CertificateEmbeddingOption CertificateOption { get; set; }

        /// <summary>
        /// The digest method URI (SHA-1 or SHA-256); SHA-256 when not set.
        /// </summary>
        public string HashAlgorithm { get; set; }

        private bool IsSha1 => HashAlgorithm == SignedXml.XmlDsigSHA1Url;

        /// <summary>
        /// Signs with the certificate's private key and writes the signature into the package.
        /// </summary>
        public PackageDigitalSignature Sign(IEnumerable<Uri> parts, X509Certificate certificate, IEnumerable<PackageRelationshipSelector> relationshipSelectors, string signatureId, IEnumerable<DataObject> signatureObjects, IEnumerable<Reference> objectReferences)
        {
            byte[] hash = HashDataFile(parts, certificate, relationshipSelectors, signatureId, signatureObjects, objectReferences);
            RSA key = ((X509Certificate2)certificate).GetRSAPrivateKey();
            return SignFile(key.SignHash(hash, IsSha1 ? HashAlgorithmName.SHA1 : HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        /// <summary>
        /// Builds the signature and keeps it; returns the digest of its canonical SignedInfo, for an RSA PKCS#1 signer.
        /// </summary>
        public byte[] HashDataFile(IEnumerable<Uri> parts, X509Certificate certificate, IEnumerable<PackageRelationshipSelector> relationshipSelectors, string signatureId, IEnumerable<DataObject> signatureObjects, IEnumerable<Reference> objectReferences)
        {
            string digestMethod = IsSha1 ? SignedXml.XmlDsigSHA1Url : SignedXml.XmlDsigSHA256Url;
            XmlDocument doc = new XmlDocument();
            XmlElement packageObject = Element(doc, "Object");
            packageObject.SetAttribute("Id", "idPackageObject");
            XmlElement manifest = Add(packageObject, Element(doc, "Manifest"));
            foreach (Uri uri in parts)
            {
                PackagePart part = package.GetPart(uri);
                using (Stream stream = part.GetStream())
                {
                    AddDigest(Add(manifest, ManifestReference(doc, uri + "?ContentType=" + part.ContentType)), digestMethod, Digest(stream));
                }
            }
            foreach (IGrouping<Uri, PackageRelationshipSelector> selectors in relationshipSelectors.GroupBy(s => s.SourceUri))
            {
                XmlElement reference = Add(manifest, ManifestReference(doc, PackUriHelper.GetRelationshipPartUri(selectors.Key) + "?ContentType=application/vnd.openxmlformats-package.relationships+xml"));
                XmlElement transforms = Add(reference, Element(doc, "Transforms"));
                XmlElement transform = Add(transforms, Element(doc, "Transform"));
                transform.SetAttribute("Algorithm", "http://schemas.openxmlformats.org/package/2006/RelationshipTransform");
                foreach (PackageRelationshipSelector selector in selectors)
                {
                    bool byId = selector.SelectorType == PackageRelationshipSelectorType.Id;
                    Add(transform, Element(doc, byId ? "mdssi:RelationshipReference" : "mdssi:RelationshipsGroupReference", OpcNamespace)).SetAttribute(byId ? "SourceId" : "SourceType", selector.SelectionCriteria);
                }
                Add(transforms, Element(doc, "Transform")).SetAttribute("Algorithm", SignedXml.XmlDsigC14NTransformUrl);
                AddDigest(reference, digestMethod, Digest(Canonical(Relationships(selectors))));
            }
            XmlElement property = Add(Add(packageObject, Element(doc, "SignatureProperties")), Element(doc, "SignatureProperty"));
            property.SetAttribute("Id", "idSignatureTime");
            property.SetAttribute("Target", "#" + signatureId);
            XmlElement time = Add(property, Element(doc, "mdssi:SignatureTime", OpcNamespace));
            Add(time, Element(doc, "mdssi:Format", OpcNamespace)).InnerText = "YYYY-MM-DDThh:mm:ss.sTZD";
            Add(time, Element(doc, "mdssi:Value", OpcNamespace)).InnerText = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.f'Z'", CultureInfo.InvariantCulture);

            DataObject opcObject = new DataObject();
            opcObject.LoadXml(packageObject);
            List<DataObject> objects = new[] { opcObject }.Concat(signatureObjects).ToList();
            SignedXml signedXml = new SignedXml();
            signedXml.Signature.Id = signatureId;
            signedXml.SignedInfo.SignatureMethod = IsSha1 ? SignedXml.XmlDsigRSASHA1Url : SignedXml.XmlDsigRSASHA256Url;
            foreach (Reference reference in new[] { new Reference("#idPackageObject") { Type = SignedXml.XmlDsigNamespaceUrl + "Object" } }.Concat(objectReferences))
            {
                reference.DigestMethod = digestMethod;
                reference.DigestValue = Digest(Canonical(objects.First(o => "#" + o.Id == reference.Uri).GetXml()));
                signedXml.AddReference(reference);
            }
            foreach (DataObject dataObject in objects)
            {
                signedXml.AddObject(dataObject);
            }
            if (CertificateOption == CertificateEmbeddingOption.InSignaturePart)
            {
                signedXml.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
            }
            signedXml.Signature.SignatureValue = new byte[0];
            signature = new XmlDocument { PreserveWhitespace = true };
            signature.LoadXml(signedXml.GetXml().OuterXml);
            return Digest(Canonical((XmlElement)signature.GetElementsByTagName("SignedInfo", SignedXml.XmlDsigNamespaceUrl)[0]));
        }

        /// <summary>
        /// Puts the signature value into the signature HashDataFile built and writes it into the package.
        /// </summary>
        public PackageDigitalSignature SignFile(byte[] signatureValue)
        {
            signature.GetElementsByTagName("SignatureValue", SignedXml.XmlDsigNamespaceUrl)[0].InnerText = Convert.ToBase64String(signatureValue);
            if (!package.PartExists(OriginUri))
            {
                package.CreatePart(OriginUri, "application/vnd.openxmlformats-package.digital-signature-origin");
                package.CreateRelationship(OriginUri, TargetMode.Internal, RelationshipsNamespace + "/digital-signature/origin");
            }
            Uri partUri = new Uri("/package/services/digital-signature/xml-signature/" + Guid.NewGuid().ToString("N") + ".psdsxs", UriKind.Relative);
            PackagePart part = package.CreatePart(partUri, "application/vnd.openxmlformats-package.digital-signature-xmlsignature+xml");
            using (Stream stream = part.GetStream())
            {
                byte[] xml = Encoding.UTF8.GetBytes(signature.OuterXml);
                stream.Write(xml, 0, xml.Length);
            }
            package.GetPart(OriginUri).CreateRelationship(partUri, TargetMode.Internal, RelationshipsNamespace + "/digital-signature/signature");
            return new PackageDigitalSignature();
        }

        /// <summary>
        /// The OPC relationship transform: the selected relationships of one source, sorted by Id, with TargetMode.
        /// </summary>
        private XmlElement Relationships(IGrouping<Uri, PackageRelationshipSelector> selectors)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = Element(doc, "Relationships", RelationshipsNamespace);
            PackageRelationshipCollection relationships = selectors.Key.OriginalString == "/" ? package.GetRelationships() : package.GetPart(selectors.Key).GetRelationships();
            foreach (PackageRelationship relationship in relationships.Where(r => selectors.Any(s => s.SelectionCriteria == (s.SelectorType == PackageRelationshipSelectorType.Id ? r.Id : r.RelationshipType))).OrderBy(r => r.Id, StringComparer.Ordinal))
            {
                XmlElement element = Add(root, Element(doc, "Relationship", RelationshipsNamespace));
                element.SetAttribute("Id", relationship.Id);
                element.SetAttribute("Target", relationship.TargetUri.OriginalString);
                element.SetAttribute("TargetMode", relationship.TargetMode.ToString());
                element.SetAttribute("Type", relationship.RelationshipType);
            }
            return root;
        }

        private static XmlElement Element(XmlDocument doc, string name, string ns = SignedXml.XmlDsigNamespaceUrl)
        {
            return doc.CreateElement(name, ns);
        }

        private static XmlElement Add(XmlElement parent, XmlElement child)
        {
            parent.AppendChild(child);
            return child;
        }

        private static XmlElement ManifestReference(XmlDocument doc, string uri)
        {
            XmlElement reference = Element(doc, "Reference");
            reference.SetAttribute("URI", uri);
            return reference;
        }

        private static void AddDigest(XmlElement reference, string digestMethod, byte[] digest)
        {
            Add(reference, Element(reference.OwnerDocument, "DigestMethod")).SetAttribute("Algorithm", digestMethod);
            Add(reference, Element(reference.OwnerDocument, "DigestValue")).InnerText = Convert.ToBase64String(digest);
        }

        /// <summary>
        /// The inclusive c14n of an element, as it stands in the signature (only the XML-DSig default namespace above it).
        /// </summary>
        private static Stream Canonical(XmlElement element)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(element.OuterXml);
            XmlDsigC14NTransform c14n = new XmlDsigC14NTransform();
            c14n.LoadInput(doc);
            return (Stream)c14n.GetOutput(typeof(Stream));
        }

        private byte[] Digest(Stream data)
        {
            using (System.Security.Cryptography.HashAlgorithm hash = IsSha1 ? (System.Security.Cryptography.HashAlgorithm)SHA1.Create() : SHA256.Create())
            {
                return hash.ComputeHash(data);
            }
        }
    }
}
