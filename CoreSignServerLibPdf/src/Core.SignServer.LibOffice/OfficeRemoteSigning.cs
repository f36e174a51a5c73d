using System;
using System.Collections.Generic;
using System.IO.Packaging;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.IO;
using System.Linq;
using Core.SignServer.LibOffice;
using System.Runtime.Caching;
using Core.SignServer.Common;

namespace Core.SignServer.LibOffice
{
    /// <summary>
    ///     Server side signing
    /// </summary>
    public class OfficeRemoteSigning
    {

        private static readonly Random random = new Random();

        #region Functions

        /// <summary>
        /// Creates de hash value to be sent to the client for signing.
        /// </summary>
        /// <param name="CertBase64">The certificate in Base 64</param>
        /// <param name="filePath">The path to the file</param>
        /// <param name="signPlaceId">The unique ID for the list of SignatureLine.xml items within the zip</param>
        /// <param name="pathXml">The path within the zip for the SignatureLine.xml file</param>
        /// <param name="digestAlg">The digest algortithm, can be sha1 or sha256</param>
        public static HashObject HashFile(string CertBase64, string filePath, string signPlaceId = null, string pathXml = "", string digestAlg = "")
        {
            byte[] hash = null;
            Package package = null;
            PackageDigitalSignatureManager dsm = null;

            try
            {
                package = Package.Open(filePath);

                X509Certificate2 signingCert = new X509Certificate2(Convert.FromBase64String(CertBase64));

                List<Uri> toSign = new List<Uri>();
                List<PackageRelationshipSelector> selectors = new List<PackageRelationshipSelector>();
                foreach (PackageRelationship r in
                         package.GetRelationshipsByType(Utils.RT_OfficeDocument))
                {
                    Utils.AddSignableItems(r, toSign, selectors);
                }

                dsm = new PackageDigitalSignatureManager(package);
                dsm.CertificateOption = CertificateEmbeddingOption.InSignaturePart;

                string sigId = Utils.SignatureID;
                string alg = "";
                if (digestAlg == "sha1")
                {
                    alg = Utils.ManifestHashAlgorithmSha1;
                    dsm.HashAlgorithm = Utils.ManifestHashAlgorithmSha1;
                }
                else if (digestAlg == "sha256")
                {
                    alg = Utils.ManifestHashAlgorithmSha256;
                    dsm.HashAlgorithm = Utils.ManifestHashAlgorithmSha256;
                }

                DataObject dataObject = Utils.CreateOfficeObject(sigId, alg, signPlaceId, pathXml);

                Reference dataObjectReference = new Reference("#" + Utils.OfficeObjectID);

                hash = dsm.HashDataFile(toSign,
                    signingCert,
                    selectors,
                    sigId,
                    new DataObject[] { dataObject },
                    new Reference[] { dataObjectReference });
            }
            catch (Exception ex)
            {
                if (package != null)
                    package.Close();

                throw ex;
            }

            Dictionary<string, object> cacheStuff = new Dictionary<string, object>();
            cacheStuff.Add("package", package);
            cacheStuff.Add("pdsm", dsm);
            ObjectCache cache = MemoryCache.Default;
            CacheItemPolicy policy = new CacheItemPolicy();
            policy.AbsoluteExpiration = DateTime.Now.AddSeconds(30);
            // Expired or evicted before SignFile took it: the package is closed, so the file is free again.
            policy.RemovedCallback = removed => { if (removed.RemovedReason != CacheEntryRemovedReason.Removed) package.Close(); };
            cache.Add(filePath, cacheStuff, policy);
            
            HashObject ho = new HashObject();
            ho.HashValue = Convert.ToBase64String(hash);
            ho.FilePath = filePath;
            return ho;
        }

        /// <summary>
        /// Embeds the signature into the file
        /// </summary>
        /// <param name="hashObject">The hashing data</param>
        /// <param name="CertBase64">The certificate in Base 64</param>
        /// <param name="signatureBase64">The signature in Base 64</param>
        /// <param name="digestAlg">The digest algortithm, can be sha1 or sha256</param>
        public static bool SignFile(HashObject hashObject, string CertBase64, string signatureBase64, string digestAlg)
        {
            bool result = false;

            Package package = null;
            try
            {
                X509Certificate2 signingCert = new X509Certificate2(Convert.FromBase64String(CertBase64));
                byte[] signatureBytes = Convert.FromBase64String(signatureBase64);
                RSACryptoServiceProvider provider =
                    (RSACryptoServiceProvider)signingCert.PublicKey.Key;
                bool sigOk = provider.VerifyHash(Convert.FromBase64String(hashObject.HashValue), CryptoConfig.MapNameToOID(digestAlg), signatureBytes);

                if (!sigOk)
                    throw new Exception("Invalid signature value");

                ObjectCache cache = MemoryCache.Default;
                Dictionary<string, object> cacheStuff = (Dictionary<string, object>)cache.Remove(hashObject.FilePath);

                package = (Package)cacheStuff?["package"];
                PackageDigitalSignatureManager dsm = (PackageDigitalSignatureManager)cacheStuff?["pdsm"];

                if (package == null || dsm == null)
                    throw new Exception("Values not cached");

                PackageDigitalSignature signature = dsm.SignFile(signatureBytes);

                package.Close();
                result = true;
            }
            catch (Exception ex)
            {
                if (package != null)
                    package.Close();

                throw ex;
            }
            finally
            {
                if (package != null)
                    package.Close();
            }

            return result;
        }

        /// <summary>
        /// Generates a random string of the given length.
        /// </summary>
        /// <param name="sizeOfString">The length of the string.</param>
        /// <returns>The random string.</returns>
        public static string RandomString(int sizeOfString)
        {
            StringBuilder sb = new StringBuilder();
            char ch;
            for (int i = 0; i < sizeOfString; i++)
            {
                ch = Convert.ToChar(random.Next(65, 91));
                sb.Append(ch);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Converts a file to byte arrays.
        /// </summary>
        /// <param name="fileName">The file path.</param>
        /// <returns>Byte array of the file.</returns>
        public static byte[] FileToByteArray(string fileName)
        {
            byte[] buff = null;
            using (FileStream fs = new FileStream(fileName,
                                           FileMode.Open,
                                           FileAccess.Read))
            using (BinaryReader br = new BinaryReader(fs))
            {
                long numBytes = new FileInfo(fileName).Length;
                buff = br.ReadBytes((int)numBytes);
                fs.Close();
                br.Close();
            }
            return buff;
        }
        #endregion        
    }
}
