using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using System.Security.Cryptography;
using System.Xml;
using System.Net.Sockets;
using iTextSharp.text.pdf;
using System.IO.Packaging;
using System.Diagnostics.Contracts;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.Xml;
using iTextSharp.text.pdf.security;
using iTextSharp.text.xml.xmp;
using Core.SignServer.LibItext;
using Newtonsoft.Json.Linq;
using System.Diagnostics.Eventing.Reader;
using System.Runtime.CompilerServices;

namespace Core.SignServer.Common
{
    public class PDFSignedFile
    {
        public byte[] Content { get; set; }
        public void SaveToDisk(string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                fs.Write(this.Content, 0, this.Content.Length);
                fs.Flush();
                fs.Close();
            }
        }
    }
    public class Utils
    {
        #region Common
        public static readonly string SignatureID = "PackageSignatureId";
        public static readonly string ManifestHashAlgorithmSha1 =
            SignedXml.XmlDsigSHA1Url;

        public static readonly string ManifestHashAlgorithmSha256 =
            "http://www.w3.org/2001/04/xmlenc#sha256";

        public static readonly string OfficeObjectID = "idOfficeObject";
        public static readonly string RT_OfficeDocument = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument";
        private static readonly Random rand = new Random();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddSignableItems(PackageRelationship relationship,
           List<Uri> partsToSign, List<PackageRelationshipSelector> relationshipsToSign)
        {
            // Sign all these relationships, whether internal or external.
            PackageRelationshipSelector selector =
                new PackageRelationshipSelector(relationship.SourceUri,
                    PackageRelationshipSelectorType.Id, relationship.Id);
            relationshipsToSign.Add(selector);

            // If this is an internal relationship, recursively add the relationship
            // target and all of it's relationships...
            if (relationship.TargetMode == TargetMode.Internal)
            {
                PackagePart relationshipPart =
                    relationship.Package.GetPart(
                    PackUriHelper.ResolvePartUri(
                    relationship.SourceUri, relationship.TargetUri));
                if (!(partsToSign.Contains(relationshipPart.Uri)))
                {
                    // The part needs to be signed.
                    partsToSign.Add(relationshipPart.Uri);

                    // Recursively process all the part relationships
                    foreach (PackageRelationship childRelationship in
                        relationshipPart.GetRelationships())
                    {
                        AddSignableItems(childRelationship,
                            partsToSign, relationshipsToSign);
                    }
                }
            }
        }

        /// <summary>
        /// Create the Office object of the Signature from an XML template
        /// </summary>
        /// <param name="signatureID">ID of the Signature</param>
        /// <param name="manifestHashAlgorithm">Hash alg</param>
        /// <param name="signPlaceId">Place of file sign</param>
        /// <param name="pathXml">path of the XML template</param>
        /// <returns>a DataObject</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DataObject CreateOfficeObject(string signatureID,
            string manifestHashAlgorithm, String signPlaceId, string pathXml)
        {
            XmlDocument templateDoc = new XmlDocument();
            templateDoc.XmlResolver = null;
            templateDoc.Load(pathXml);
            string signedPropertiesTemplate = templateDoc.OuterXml;

            XmlDocument doc = new XmlDocument();
            if(string.IsNullOrWhiteSpace(signPlaceId))
            doc.LoadXml(String.Format(
              signedPropertiesTemplate,
              signatureID, manifestHashAlgorithm));
            else doc.LoadXml(String.Format(
              signedPropertiesTemplate,
              signatureID, manifestHashAlgorithm, signPlaceId));

            //create the object
            DataObject dataObject = new DataObject();
            dataObject.LoadXml(doc.DocumentElement);
            dataObject.Id = OfficeObjectID;

            return dataObject;
        }

        /// <summary>
        /// Generate a random string
        /// </summary>
        /// <param name="sizeOfString">lenth of generated string</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string RandomString(int sizeOfString)
        {
            StringBuilder code = new StringBuilder();
            char ch;
            for (int i = 0; i < sizeOfString; i++)
            {
                ch = Convert.ToChar(rand.Next(65, 91));
                code.Append(ch);
            }
            return code.ToString();
        }

        /// <summary>
        /// Convert file to a byte array
        /// </summary>
        /// <param name="fileName">filename</param>
        /// <returns>a byte array</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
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

    /// <summary>
    /// A Hash Object used to store value, path,...
    /// </summary>
    [Serializable]
    public class HashObject
    {
        #region ctor
        [MethodImpl(MethodImplOptions.NoInlining)]
        public HashObject(string HashValue, string FilePath)
        {
            this.HashValue = HashValue;
            this.FilePath = FilePath;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public HashObject()
        {
        }
        #endregion

        /// <summary>
        /// The hash value of a string
        /// </summary>
        public String HashValue { get; set; }

        /// <summary>
        /// File Path
        /// </summary>
        public String FilePath { get; set; }

        /// <summary>
        /// A message (for exmple: sign time)
        /// </summary>
        public String Message { get; set; }

        /// <summary>
        /// Random ID
        /// </summary>
        public String RandomID { get; set; }

        /// <summary>
        /// XML after signing
        /// </summary>
        public String XmlSigned { get; set; }

        /// <summary>
        /// HashAlgorithm
        /// </summary>
        public String HashAlgorithm { get; set; }
    }
}
