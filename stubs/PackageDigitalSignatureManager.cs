// PLACEHOLDER (issue D fills it): stand-in for PackageDigitalSignatureManager, which Mono does not implement.
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;

namespace System.IO.Packaging
{
    public class PackageDigitalSignature
    {
    }

    public class PackageDigitalSignatureManager
    {
        public PackageDigitalSignatureManager(Package package)
        {
        }

        public CertificateEmbeddingOption CertificateOption { get; set; }

        public string HashAlgorithm { get; set; }

        public PackageDigitalSignature Sign(IEnumerable<Uri> parts, X509Certificate certificate, IEnumerable<PackageRelationshipSelector> relationshipSelectors, string signatureId, IEnumerable<DataObject> signatureObjects, IEnumerable<Reference> objectReferences)
        {
            throw new NotImplementedException();
        }

        public byte[] HashDataFile(IEnumerable<Uri> parts, X509Certificate certificate, IEnumerable<PackageRelationshipSelector> relationshipSelectors, string signatureId, IEnumerable<DataObject> signatureObjects, IEnumerable<Reference> objectReferences)
        {
            throw new NotImplementedException();
        }

        public PackageDigitalSignature SignFile(byte[] signatureValue)
        {
            throw new NotImplementedException();
        }
    }
}
