using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using System.IO;

namespace Core.SignServer.LibItext
{
    /// <summary>
    /// Signature container for deferred signing: digests the signed byte ranges and gives back a CMS made outside
    /// (none while the file is only being prepared).
    /// </summary>
    public class ExternalSignatureContainer : IExternalSignatureContainer
    {
        private readonly string hashAlgorithm;
        private readonly byte[] signature;

        /// <summary>
        /// The digest of the signed byte ranges, once the container has signed.
        /// </summary>
        public byte[] Hash { get; private set; }

        /// <summary>
        /// Constructor method.
        /// </summary>
        /// <param name="hashAlgorithm">Digest algorithm ("SHA256", "SHA1")</param>
        /// <param name="signature">The encoded PKCS#7 to insert, or null to leave the reserved space empty</param>
        public ExternalSignatureContainer(string hashAlgorithm, byte[] signature)
        {
            this.hashAlgorithm = hashAlgorithm;
            this.signature = signature;
        }

        /// <summary>
        /// Marks the signature dictionary as a detached PKCS#7 signature.
        /// </summary>
        /// <param name="signDic">The signature dictionary</param>
        public void ModifySigningDictionary(PdfDictionary signDic)
        {
            signDic.Put(PdfName.Filter, PdfName.AdobePpklite);
            signDic.Put(PdfName.Subfilter, PdfName.AdbePkcs7Detached);
        }

        /// <summary>
        /// Digests the signed byte ranges and gives back the signature to insert.
        /// </summary>
        /// <param name="data">The signed byte ranges</param>
        /// <returns>The encoded PKCS#7, or an empty array</returns>
        public byte[] Sign(Stream data)
        {
            Hash = DigestAlgorithms.Digest(data, hashAlgorithm);
            return signature ?? new byte[0];
        }
    }
}
