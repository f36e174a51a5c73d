/*
 * Signs XML documents with an RSA private key and certificate held by the instance. Each signing
 * call builds a fresh ZaldezoSignerCustom from the document, the stored key and certificate, and
 * the requested digest algorithm, keeps it in the signer field and returns the SignedXml it
 * produces.
 */
using Org.BouncyCastle.Crypto.Signers;
using System.Security.Cryptography;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Operators;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Macs;
using System.Windows.Forms;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.Asn1;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Runtime.CompilerServices;

namespace sollaVel.ZALDEZO
{
    public class ZaldezoSigner
    {
        private RSACryptoServiceProvider privateKey;
        private X509Certificate certificate;
        /// <summary>
        /// Replaced on every signing call, so it only ever refers to the helper from the latest
        /// call.
        /// </summary>
        private ZaldezoSignerCustom signer;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ZaldezoSigner(RSACryptoServiceProvider privateKey, X509Certificate certificate)
        {
            // Key and certificate are stored as given, with no checks, and reused for every later
            // signature.
            this.privateKey = privateKey;
            this.certificate = certificate;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SignedXml getSignature(XmlDocument document, string digestAlgorithm)
        {
            signer = new ZaldezoSignerCustom(document, privateKey, certificate, digestAlgorithm);
            return signer.signDocument();
        }

        /// <summary>
        /// Like getSignature, but passes signTagName, signingTime and dataId through unchanged to
        /// signDocumentV2.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SignedXml getSignatureV2(XmlDocument document, string signTagName, string signingTime, string dataId, string digestAlgorithm)
        {
            signer = new ZaldezoSignerCustom(document, privateKey, certificate, digestAlgorithm);
            return signer.signDocumentV2(signTagName, signingTime, dataId);
        }
    }
}
