using Core.SignServer.Common;
using Core.SignServer.LibItext;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Core.SignServer.LibPdf
{
    /// <summary>
    /// Deferred PDF signing: prepares the signature field and hashes, then inserts the signature made outside.
    /// </summary>
    public class PdfSignature
    {
        private const int SignatureSize = 8192;
        private readonly string hashAlgorithm;

        /// <summary>
        /// Constructor method.
        /// </summary>
        /// <param name="hashAlgorithm">Hash algorithm (name, certificate algorithm name or OID); null follows the certificate</param>
        public PdfSignature(string hashAlgorithm)
        {
            this.hashAlgorithm = hashAlgorithm;
        }

        /// <summary>
        /// Writes the PDF with a visible, empty signature field to tempPath and hashes it.
        /// </summary>
        /// <param name="content">Content of the PDF file to sign.</param>
        /// <param name="tempPath">Path where the prepared PDF is written.</param>
        /// <param name="signFieldName">Name of the signature field.</param>
        /// <param name="cert">Certificate with which the file will be signed.</param>
        /// <param name="sigInfo">Signature information</param>
        /// <param name="signDate">The signing date</param>
        /// <param name="companyName">The company name</param>
        /// <param name="newHashAlgorithm">The hash algorithm used ("SHA256" or "SHA1")</param>
        /// <returns>"hash": the document's digest; "hashValue": the digest of the signed attributes, to sign.</returns>
        public Dictionary<string, byte[]> CreateHash(byte[] content, string tempPath, string signFieldName, X509Certificate2 cert, SignatureInfo sigInfo, DateTime signDate, string companyName, out string newHashAlgorithm)
        {
            string algorithm = hashAlgorithm ?? cert.SignatureAlgorithm.FriendlyName ?? "";
            newHashAlgorithm = algorithm == "1.3.14.3.2.26" || algorithm.StartsWith("sha1", StringComparison.OrdinalIgnoreCase) ? "SHA1" : "SHA256";

            ExternalSignatureContainer container = new ExternalSignatureContainer(newHashAlgorithm, null);
            using (FileStream os = new FileStream(tempPath, FileMode.Create))
            {
                PdfStamper stamper = PdfStamper.CreateSignature(new PdfReader(content), os, '\0');
                PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                appearance.Reason = sigInfo.reason;
                appearance.Location = sigInfo.location;
                appearance.SignDate = signDate;
                appearance.Acro6Layers = true;
                appearance.Layer2Text = sigInfo.signerLabel + ": " + companyName + "\n" + sigInfo.signDateLabel + ": " + signDate.ToString("dd/MM/yyyy HH:mm:ss");
                appearance.SetVisibleSignature(new Rectangle(sigInfo.visibleX, sigInfo.visibleY, sigInfo.visibleX + sigInfo.visibleWidth, sigInfo.visibleY + sigInfo.visibleHeight), sigInfo.pageNum, signFieldName);
                MakeSignature.SignExternalContainer(appearance, container, SignatureSize);
            }

            byte[] attributes = PdfPkcs7.GetAuthenticatedAttributeBytes(container.Hash, signDate, null);
            return new Dictionary<string, byte[]>
            {
                { "hash", container.Hash },
                { "hashValue", DigestAlgorithms.Digest(newHashAlgorithm, attributes) }
            };
        }

        /// <summary>
        /// Inserts the external signature into the prepared PDF.
        /// </summary>
        /// <param name="preparedPdf">The PDF written by CreateHash.</param>
        /// <param name="hash">The document's digest returned by CreateHash.</param>
        /// <param name="externalSignature">The RSA PKCS#1 signature of the signed attributes' digest.</param>
        /// <param name="chain">The signer's certificate chain, signer first.</param>
        /// <param name="signDate">The signing date given to CreateHash</param>
        /// <param name="signFieldName">Name of the signature field.</param>
        /// <returns>Signed file.</returns>
        public PDFSignedFile InsertSignature(byte[] preparedPdf, byte[] hash, byte[] externalSignature, List<X509Certificate2> chain, DateTime signDate, string signFieldName)
        {
            // The digest's length tells its algorithm: PdfSigner gives none here.
            string algorithm = hash.Length == 20 ? "SHA1" : "SHA256";
            X509CertificateParser parser = new X509CertificateParser();
            PdfPkcs7 pkcs7 = new PdfPkcs7(chain.Select(c => parser.ReadCertificate(c.RawData)).ToList(), algorithm, false);
            pkcs7.SetExternalDigest(externalSignature, null, "RSA");
            ExternalSignatureContainer container = new ExternalSignatureContainer(algorithm, pkcs7.GetEncodedPkcs7(hash, signDate));

            using (MemoryStream os = new MemoryStream())
            {
                MakeSignature.SignDeferred(new PdfReader(preparedPdf), signFieldName, os, container);
                return new PDFSignedFile { Content = os.ToArray() };
            }
        }
    }
}
