/*
 * Signs an Office Open XML package in place. Utils.AddSignableItems collects the parts and
 * relationships reachable from the package's officeDocument relationships.
 * Utils.CreateOfficeObject builds a custom Office object from an XML template.
 * PackageDigitalSignatureManager then signs the collected items with that object, embedding the
 * certificate in the signature part. The package is closed whether signing succeeds or throws.
 */
using System;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Security.Cryptography.X509Certificates;
using Core.SignServer.Common;
using System.Xml;
using System.Security.Cryptography.Xml;
using System.Runtime.CompilerServices;

namespace Core.SignServer.LibOffice
{
    public class OfficeServerSigning
    {
        /// <summary>
        /// This function Sign the file
        /// </summary>
        /// <param name="filePath">file path</param>
        /// <param name="Cert">certificate</param>
        /// <param name="signPlaceId">Place of file sign</param>
        /// <param name="digestAlg">digest alg SHA1 - SHA256</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Boolean SignFile(string filePath, X509Certificate2 Cert, string signPlaceId = null, string digestAlg = "")
        {
            Boolean isSigned = false;
            Package pac = null;
            try
            {
                List<Uri> partsToSign = new List<Uri>();
                List<PackageRelationshipSelector> relationshipsToSign = new List<PackageRelationshipSelector>();
                // Opening with only a path gives read-write access, so the signature is written
                // back into the same file when the package is closed.
                pac = Package.Open(filePath);
                // Both lists are shared across iterations, and AddSignableItems skips parts it has
                // already listed, so a part reached twice is signed once.
                foreach (PackageRelationship relationship in pac.GetRelationshipsByType(Utils.RT_OfficeDocument))
                {
                    Utils.AddSignableItems(relationship, partsToSign, relationshipsToSign);
                }
                PackageDigitalSignatureManager dsm = new PackageDigitalSignatureManager(pac);

                dsm.CertificateOption = CertificateEmbeddingOption.InSignaturePart;
                // Select the manifest hash algorithm from the requested digest.
                string signatureID = Utils.SignatureID;
                // Any digestAlg other than exactly "SHA1" or "SHA256" (case-sensitive, including
                // the default) leaves this value unchanged when it is formatted into the template.
                string manifestHashAlgorithm = "";
                if (digestAlg == "SHA1")
                {
                    manifestHashAlgorithm = Utils.ManifestHashAlgorithmSha1;
                }
                else if (digestAlg == "SHA256")
                {
                    manifestHashAlgorithm = Utils.ManifestHashAlgorithmSha256;
                }
                // The template path joins the startup folder and the HtmlTemplate setting with no
                // separator, so the setting must supply its own leading separator.
                System.Security.Cryptography.Xml.DataObject dataObject = Utils.CreateOfficeObject(signatureID, manifestHashAlgorithm, signPlaceId, System.Windows.Forms.Application.StartupPath + System.Configuration.ConfigurationManager.AppSettings["HtmlTemplate"]);
                // Targets the Id that CreateOfficeObject assigns, so the Office object itself is
                // covered by the signature.
                Reference dataObjectReference = new Reference("#" + Utils.OfficeObjectID);


                // Always sign with the PackageRelationshipSelector List made in AddSignableItems.
                dsm.Sign(partsToSign, Cert, relationshipsToSign, signatureID, new
                                                                    DataObject[] { dataObject }, new Reference[] { dataObjectReference });

                isSigned = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (pac != null)
                {
                    pac.Close();
                }
            }
            // True only after Sign completes; any failure reaches the caller as an exception,
            // never as false.
            return isSigned;
        }
    }
}
