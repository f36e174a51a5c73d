using Core.SignServer.Common;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Core.SignServer.LibPdf
{
    public class PdfSigner
    {
        /// <summary>
        /// Hashes and signs a PDF file (original function used with the library), inserting the signature within the file.
        /// </summary>
        /// <param name="sourcePath">Path to the PDF file to sign.</param>
        /// <param name="cert">Certificate with which to sign the file.</param>        
        /// <returns>Signed file.</returns>
        public static PDFSignedFile SignFile(string sourcePath, X509Certificate2 cert, SignatureInfo sigInfo, string signFieldName, DateTime signDate, string companyName)
        {
            string certInBase64 = Convert.ToBase64String(cert.RawData);
            string hashAlgorithm = cert.SignatureAlgorithm.FriendlyName;
            HashObject hashObject = CreateHash(sourcePath, certInBase64, sigInfo, signFieldName, signDate, companyName, hashAlgorithm);
            byte[] textToSign = Convert.FromBase64String(hashObject.HashValue);
            byte[] signedInfo = null;
            try
            {
                using (RSA rsa = cert.GetRSAPrivateKey())
                {
                    if (hashAlgorithm.Contains("256"))
                    {
                        signedInfo = rsa.SignHash(textToSign, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    }
                    else
                    {
                        signedInfo = rsa.SignHash(textToSign, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    File.Delete(Path.GetTempPath() + hashObject.RandomID + ".tmp");
                    File.Delete(Path.GetTempPath() + hashObject.RandomID + ".info");
                    //Old mode for older hash algorithms
                    hashAlgorithm = "1.3.14.3.2.26";
                    hashObject = CreateHash(sourcePath, certInBase64, sigInfo, signFieldName, signDate, companyName, hashAlgorithm);
                    textToSign = Convert.FromBase64String(hashObject.HashValue);
                    RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)cert.PrivateKey;
                    signedInfo = rsa.SignHash(textToSign, CryptoConfig.MapNameToOID(hashObject.HashAlgorithm));
                }
                catch (Exception ex2)
                {
                    throw ex2;
                }
            }
            return InsertSignature(hashObject.RandomID, signedInfo);
        }
        public static PDFSignedFile SignFile(byte[] content, X509Certificate2 cert, SignatureInfo sigInfo, string signFieldName, DateTime signDate, string companyName)
        {
            string certInBase64 = Convert.ToBase64String(cert.RawData);
            string hashAlgorithm = cert.SignatureAlgorithm.FriendlyName;
            HashObject hashObject = CreateHash(content, certInBase64, sigInfo, signFieldName, signDate, companyName, hashAlgorithm);
            byte[] textToSign = Convert.FromBase64String(hashObject.HashValue);
            byte[] signedInfo = null;

            using (RSA rsa = cert.GetRSAPrivateKey())
            {
                if (hashAlgorithm.Contains("256"))
                    signedInfo = rsa.SignHash(textToSign, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                else
                    signedInfo = rsa.SignHash(textToSign, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            }

            return InsertSignature(hashObject.RandomID, signedInfo);
        }

        /// <summary>
        /// Signs the file at the default location (last page) and saves it in place.
        /// </summary>
        /// <param name="urlFile">Path to the file</param>
        /// <param name="cert">Certificate with which to sign the file</param>
        /// <param name="MST">MST Code to search within the file.</param>
        /// <param name="companyName">The company name</param>
        public static void SignDefaultLocation(string urlFile, X509Certificate2 cert, string MST, string companyName)
        {
            PdfReader iTextReader = new PdfReader(urlFile);
            int pageNum = iTextReader.NumberOfPages;
            iTextReader.Close();

            SignatureInfo sigInfo = new SignatureInfo
            {
                visibleX = 0,
                visibleY = 0,
                visibleWidth = 200,
                visibleHeight = 60,
                pageNum = pageNum,
                reason = "Autenticity certificate",
                location = "",
                signerLabel = "Signed by",
                signDateLabel = "Signing date"
            };

            LibPdf.PdfSigner.SignFile(urlFile, cert, sigInfo, MST, DateTime.Now, companyName).SaveToDisk(urlFile);
        }

        /// <summary>
        /// Gets the hash from the file (SignTool mode)
        /// </summary>
        /// <param name="urlFile">Path to the file</param>
        /// <param name="base64Cert">Certificate in Base64</param>
        /// <param name="MST">MST Code to search within the file.</param>
        /// <param name="companyName">The company name</param>
        /// <returns>Hashing data</returns>
        public static HashObject SignToolDefaultLocation(string urlFile, string base64Cert, string MST, string companyName)
        {
            PdfReader iTextReader = new PdfReader(urlFile);
            int pageNum = iTextReader.NumberOfPages;
            iTextReader.Close();

            SignatureInfo sigInfo = new SignatureInfo
            {
                visibleX = 0,
                visibleY = 0,
                visibleWidth = 200,
                visibleHeight = 70,
                pageNum = pageNum,
                reason = "Autenticity certificate",
                location = "",
                signerLabel = "Signed by",
                signDateLabel = "Signing date"
            };


            HashObject hashObject = CreateHash(urlFile, base64Cert, sigInfo, MST, DateTime.Now, companyName);
            hashObject.FilePath = urlFile;
            return hashObject;
        }

        /// <summary>
        /// Hashes a PDF file.
        /// </summary>
        /// <param name="sourceContent">Content of the PDF file to hash.</param>
        /// <param name="base64Cert">Certificate in Base64.</param>
        /// <param name="sigInfo">Signature information</param>        
        /// <param name="signFieldName">Name of the signature field.</param>
        /// <param name="signDate">The signing date</param>
        /// <param name="hashAlgorithm">Hash algorithm</param>
        /// <param name="key">Unique key for file identification</param>
        /// <returns>Hashing data</returns>
        public static HashObject CreateHash(byte[] sourceContent, string base64Cert, SignatureInfo sigInfo, string signFieldName, DateTime signDate, string companyName, string hashAlgorithm = null, string key = "")
        {
            if (String.IsNullOrEmpty(key))
                key = Guid.NewGuid().ToString();
            string tempPath = Path.GetTempPath() + key + ".tmp";
            PdfSignature sigObject = new PdfSignature(hashAlgorithm);

            X509Certificate2 cert;
            try
            {
                cert = new X509Certificate2(Convert.FromBase64String(base64Cert));
            }
            catch (Exception ex)
            {
                throw new Exception("ERROR: The certificate is not valid");
            }

            Dictionary<string, byte[]> outData = new Dictionary<string, byte[]>();
            string newHashAlgorithm;
            outData = sigObject.CreateHash(sourceContent, tempPath, signFieldName, cert, sigInfo, signDate, companyName, out newHashAlgorithm);

            HashObject hashObject = new HashObject
            {
                RandomID = key,
                HashValue = Convert.ToBase64String(outData["hashValue"]),
                HashAlgorithm = newHashAlgorithm
            };

            try
            {
                string tempPathInfo = Path.GetTempPath() + key + ".info";
                string jsonString = JsonConvert.SerializeObject(new SavedInfo
                {
                    base64Hash = Convert.ToBase64String(outData["hash"]),
                    base64Cert = base64Cert,
                    signDateString = signDate.ToString("yyyyMMddHHmmss"),
                    hashAlgorithmName = newHashAlgorithm,
                    signFieldName = signFieldName
                });

                File.WriteAllText(tempPathInfo, jsonString);
            }
            catch (Exception ex)
            {
                throw new Exception("ERROR: Error to write temporary data.");
            }

            return hashObject;
        }

        /// <summary>
        /// Hashes a PDF file.
        /// </summary>
        /// <param name="sourcePath">Path to the PDF file to hash.</param>
        /// <param name="base64Cert">Certificate in Base64.</param>
        /// <param name="sigInfo">Signature information</param>        
        /// <param name="signFieldName">Name of the signature field.</param>
        /// <param name="signDate">The signing date</param>
        /// <param name="hashAlgorithm">Hash algorithm</param>
        /// <returns>Hashing data</returns>
        public static HashObject CreateHash(string sourcePath, string base64Cert, SignatureInfo sigInfo, string signFieldName, DateTime signDate, string companyName, string hashAlgorithm = null)
        {
            byte[] sourceContent;
            try
            {
                sourceContent = File.ReadAllBytes(sourcePath);
            }
            catch (Exception)
            {
                throw new Exception("ERROR: Unable to read source file for signing.");
            }

            return CreateHash(sourceContent, base64Cert, sigInfo, signFieldName, signDate, companyName, hashAlgorithm);
        }

        /// <summary>
        /// Inserts the signature within the file.
        /// </summary>
        /// <param name="key">The key obtained when the file was hashed</param>
        /// <param name="externalSignature">The external signature</param>
        /// <returns>File with the signature</returns>
        public static PDFSignedFile InsertSignature(string key, byte[] externalSignature)
        {
            string tempPath = Path.GetTempPath() + key + ".tmp";
            string tempPathInfo = Path.GetTempPath() + key + ".info";

            DateTime dateSigned;
            byte[] hash;
            X509Certificate2 cert;
            SavedInfo si;
            try
            {
                string strJson = File.ReadAllText(tempPathInfo);
                si = JsonConvert.DeserializeObject<SavedInfo>(strJson);
                hash = Convert.FromBase64String(si.base64Hash);
                dateSigned = DateTime.ParseExact(si.signDateString, "yyyyMMddHHmmss", null);
                cert = new X509Certificate2(Convert.FromBase64String(si.base64Cert));
            }
            catch (Exception ex)
            {
                throw new Exception("ERROR: Failed to recover temporary data." + ex.Message);
            }
            
            byte[] sourceContent;
            try
            {
                sourceContent = File.ReadAllBytes(tempPath);
            }
            catch (Exception)
            {
                throw new Exception("ERROR: Unable to read source file for signing.");
            }

            PdfSignature sigObject = new PdfSignature(null);
            PDFSignedFile signedFile = sigObject.InsertSignature(sourceContent, hash, externalSignature, new List<X509Certificate2>() { cert }, dateSigned, si.signFieldName);

            try
            {
                File.Delete(tempPath);
                File.Delete(tempPathInfo);
            }
            catch (Exception ex)
            {
                throw new Exception("ERROR: Failed to erase temporary data.");
            }
            
            return signedFile;
        }
    }
}
