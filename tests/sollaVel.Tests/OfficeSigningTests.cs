using System;
using System.Configuration;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Runtime.Caching;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Core.SignServer.Common;
using Core.SignServer.LibOffice;
using Xunit;

namespace sollaVel.Tests
{
    /// <summary>
    /// Office signing on a .docx made here: each signed package must still open and hold one XML signature
    /// whose SignatureValue, references and manifest digests verify, with the Office object.
    /// </summary>
    public class OfficeSigningTests
    {
        private const string Dsig = "http://www.w3.org/2000/09/xmldsig#";
        private const string Rels = "http://schemas.openxmlformats.org/package/2006/relationships";
        private readonly string template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OfficeSignature.xml");
        private readonly string certBase64 = Convert.ToBase64String(TestCertificate.User.RawData);

        [Fact]
        public void OfficeServerSigningSignsWithTheUsersCertificate()
        {
            string configured = System.Windows.Forms.Application.StartupPath + ConfigurationManager.AppSettings["HtmlTemplate"];
            File.Copy(template, configured, true);
            string path = MakeDocx();
            try
            {
                Assert.True(OfficeServerSigning.SignFile(path, TestCertificate.User));
            }
            finally
            {
                File.Delete(configured);
            }
            Verify(path);
        }

        [Fact]
        public void OfficeRemoteSigningHashFileThenSignFileWithASignatureMadeOutside()
        {
            string path = MakeDocx();
            HashObject hash = OfficeRemoteSigning.HashFile(certBase64, path, null, template, "sha256");
            byte[] signature = TestCertificate.User.GetRSAPrivateKey().SignHash(Convert.FromBase64String(hash.HashValue), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            Assert.True(OfficeRemoteSigning.SignFile(hash, certBase64, Convert.ToBase64String(signature), "sha256"));
            Verify(path);
        }

        [Fact]
        public void OfficeRemoteSigningRefusesAWrongSignatureValue()
        {
            string path = MakeDocx();
            HashObject hash = OfficeRemoteSigning.HashFile(certBase64, path, null, template, "sha256");
            byte[] wrong = TestCertificate.User.GetRSAPrivateKey().SignData(Encoding.UTF8.GetBytes("other"), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            Exception error = Assert.ThrowsAny<Exception>(() => OfficeRemoteSigning.SignFile(hash, certBase64, Convert.ToBase64String(wrong), "sha256"));
            Assert.Equal("Invalid signature value", error.Message);
            File.Delete(path);
        }

        [Fact]
        public void OfficeRemoteSigningFreesTheFileWhenItsHashIsNeverSigned()
        {
            string path = MakeDocx();
            OfficeRemoteSigning.HashFile(certBase64, path, null, template, "sha256");
            Thread.Sleep(TimeSpan.FromSeconds(31));
            Assert.Null(MemoryCache.Default.Get(path));
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }
            File.Delete(path);
        }

        internal static string MakeDocx()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".docx");
            using (Package package = Package.Open(path, FileMode.Create))
            {
                Uri uri = new Uri("/word/document.xml", UriKind.Relative);
                PackagePart part = package.CreatePart(uri, "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml");
                using (StreamWriter writer = new StreamWriter(part.GetStream()))
                {
                    writer.Write("<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body><w:p/></w:body></w:document>");
                }
                package.CreateRelationship(uri, TargetMode.Internal, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument", "rId1");
            }
            return path;
        }

        internal static void Verify(string path, X509Certificate2 certificate = null)
        {
            using (Package package = Package.Open(path, FileMode.Open, FileAccess.Read))
            {
                PackagePart origin = package.GetPart(package.GetRelationshipsByType(Rels + "/digital-signature/origin").Single().TargetUri);
                PackageRelationship signaturePart = origin.GetRelationshipsByType(Rels + "/digital-signature/signature").Single();
                XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
                using (Stream stream = package.GetPart(PackUriHelper.ResolvePartUri(origin.Uri, signaturePart.TargetUri)).GetStream())
                {
                    doc.Load(stream);
                }
                SignedXml signedXml = new SignedXml(doc);
                signedXml.LoadXml(doc.DocumentElement);
                Assert.True(signedXml.CheckSignature(certificate ?? TestCertificate.User, true));

                XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
                ns.AddNamespace("ds", Dsig);
                ns.AddNamespace("mdssi", "http://schemas.openxmlformats.org/package/2006/digital-signature");
                Assert.NotNull(doc.SelectSingleNode("/ds:Signature/ds:Object[@Id='idOfficeObject']", ns));
                Assert.NotNull(doc.SelectSingleNode("//ds:Object[@Id='idPackageObject']//mdssi:SignatureTime/mdssi:Value", ns));
                XmlNodeList references = doc.SelectNodes("//ds:Object[@Id='idPackageObject']/ds:Manifest/ds:Reference", ns);
                Assert.Equal(new[] { "/word/document.xml", "/_rels/.rels" }, references.Cast<XmlElement>().Select(r => r.GetAttribute("URI").Split('?')[0]));
                foreach (XmlElement reference in references)
                {
                    string[] uri = reference.GetAttribute("URI").Split('?');
                    PackagePart part = package.GetPart(new Uri(uri[0], UriKind.Relative));
                    Assert.Equal("ContentType=" + part.ContentType, uri[1]);
                    string[] ids = reference.SelectNodes(".//mdssi:RelationshipReference/@SourceId", ns).Cast<XmlAttribute>().Select(a => a.Value).ToArray();
                    byte[] data;
                    using (Stream stream = part.GetStream())
                    {
                        data = ids.Length > 0 ? CanonicalRelationships(stream, ids) : new BinaryReader(stream).ReadBytes((int)stream.Length);
                    }
                    Assert.Equal(SignedXml.XmlDsigSHA256Url, ((XmlElement)reference.SelectSingleNode("ds:DigestMethod", ns)).GetAttribute("Algorithm"));
                    Assert.Equal(Convert.ToBase64String(SHA256.Create().ComputeHash(data)), reference.SelectSingleNode("ds:DigestValue", ns).InnerText);
                }
            }
            File.Delete(path);
        }

        /// <summary>
        /// The OPC relationship transform then c14n, written out by hand from the relationship part as saved.
        /// </summary>
        private static byte[] CanonicalRelationships(Stream part, string[] ids)
        {
            XNamespace rels = Rels;
            var selected = XDocument.Load(part).Root.Elements(rels + "Relationship").Where(e => ids.Contains((string)e.Attribute("Id"))).OrderBy(e => (string)e.Attribute("Id"), StringComparer.Ordinal);
            string xml = string.Concat(selected.Select(e => $"<Relationship Id=\"{e.Attribute("Id").Value}\" Target=\"{e.Attribute("Target").Value}\" TargetMode=\"{(string)e.Attribute("TargetMode") ?? "Internal"}\" Type=\"{e.Attribute("Type").Value}\"></Relationship>"));
            return Encoding.UTF8.GetBytes("<Relationships xmlns=\"" + Rels + "\">" + xml + "</Relationships>");
        }
    }
}
