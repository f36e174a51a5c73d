using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Core.SignServer.Dto.SignDataType;

namespace sollaVel.Tests
{
    [Collection("program")]
    public class DossierTests
    {
        private readonly ProgramFixture program;
        private readonly string certBase64 = Convert.ToBase64String(TestCertificate.User.RawData);

        public DossierTests(ProgramFixture program)
        {
            this.program = program;
            program.Send("{\"nonce\":\"n\",\"initMsg\":\"01\",\"command\":\"10\"}");
        }

        internal static string Item(string tag, object content)
        {
            return tag + "`" + Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(content)));
        }

        /// <summary>Puts the file on the portal stand-in (none: a name it does not hold) and describes it as the page does.</summary>
        internal object PortalFile(string sourcePath, string loaiFile, string nodeSign = null)
        {
            string name = Guid.NewGuid() + Path.GetExtension(sourcePath ?? ".pdf");
            Directory.CreateDirectory(Path.Combine(program.Data, "files"));
            if (sourcePath != null)
                File.Copy(sourcePath, Path.Combine(program.Data, "files", name));
            return new { BaseUrl = "http://127.0.0.1:18080/portal", Resource = "files/get", Token = "portal-token", DuongDan = name, MaSoThue = PdfSignerTests.Field, TenCongTy = "Cong ty A", LoaiFile = loaiFile, MaToKhai = "TK1", TenToKhai = "To khai", NodeSign = nodeSign };
        }

        /// <summary>The dossier the declaration service stored for the receipt, with its files by type.</summary>
        internal XmlDocument StoredDossier(string receipt)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(Path.Combine(program.Data, "store", receipt.Split('|').Last()));
            return document;
        }

        [Fact]
        public void FirstLabourRegistrationIsSignedAndSubmitted()
        {
            string xml = Convert.ToBase64String(Utils.CompressFile.Compressbyte(Encoding.UTF8.GetBytes("<ToKhai><A>1</A><CKy/></ToKhai>")));
            var message = new[]
            {
                Item(XmlToKhai, new { DataFile = xml, NodeSign = "CKy", LoaiFile = "XML", MaToKhai = "D02", TenToKhai = "To khai D02" }),
                Item(PdfToKhai, PortalFile(PdfSignerTests.TwoPagePdf(), "PDF")),
                Item(XmlToKhaiThongTinToChuc, new { TenDoiTuong = "Cong ty A", MaSoThue = PdfSignerTests.Field, node_ky = "CKy_Dvi", node_start = "HosoDKLD", noidung = "DKLD" })
            };
            var reply = JObject.Parse(program.Send(JsonConvert.SerializeObject(new { nonce = "n7", initMsg = "01", command = "30", certBase64, message })));

            Assert.Equal("0", (string)reply["result"]);
            string receipt = (string)reply["message"][0];
            Assert.StartsWith("RECEIVED|CA-SmartSign-Cloud-Benh-Duyet-Ho-So|", receipt);
            XmlDocument dossier = StoredDossier(receipt);
            CloudCaTests.AssertSignedBy(dossier, TestCertificate.User, "CKy_Dvi");
            var files = dossier.GetElementsByTagName("NoiDungFile").Cast<XmlNode>().Select(n => Convert.FromBase64String(n.InnerText)).ToArray();
            var signedXml = new XmlDocument { PreserveWhitespace = true };
            signedXml.LoadXml(Encoding.UTF8.GetString(files[0]));
            CloudCaTests.AssertSignedBy(signedXml, TestCertificate.User, "CKy");
            PdfSignerTests.AssertSigned(files[1]);
        }

        private string PortalXml(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        private object Organization()
        {
            return new { ten_to_chuc = "Cong ty A", tax_code = PdfSignerTests.Field, ma_thu_tuc = "600", key = "K1", node_ky = "CKy_Dvi", node_start = "Hoso", username = "u1", password = "p1" };
        }

        /// <summary>The stored ZALDEZO dossier is signed in CKy_Dvi and holds the XML, PDF and .docx, each signed by certificate.</summary>
        private void AssertDossierSigned(string receipt, X509Certificate2 certificate, string xmlSignTag)
        {
            Assert.StartsWith("RECEIVED|CA-SmartSign-Cloud-BH|", receipt);
            XmlDocument dossier = StoredDossier(receipt);
            CloudCaTests.AssertSignedBy(dossier, certificate, "CKy_Dvi");
            var files = dossier.GetElementsByTagName("NoiDungFile").Cast<XmlNode>().Select(n => Convert.FromBase64String(n.InnerText)).ToArray();
            Assert.Equal(3, files.Length);
            var signedXml = new XmlDocument { PreserveWhitespace = true };
            signedXml.LoadXml(Encoding.UTF8.GetString(files[0]));
            CloudCaTests.AssertSignedBy(signedXml, certificate, xmlSignTag);
            PdfSignerTests.AssertSigned(files[1], certificate);
            string docx = Path.GetTempFileName();
            File.WriteAllBytes(docx, files[2]);
            OfficeSigningTests.Verify(docx, certificate);
        }

        [Fact]
        public void XmlPdfAndOfficeFilesFromThePortalAreSignedAndSubmitted()
        {
            var message = new[]
            {
                Item(XmlToKhai, PortalFile(PortalXml("<ToKhai><A>1</A><CKy/></ToKhai>"), "XML", "CKy")),
                Item(PdfToKhai, PortalFile(PdfSignerTests.TwoPagePdf(), "PDF")),
                Item(OfficeToKhai, PortalFile(OfficeSigningTests.MakeDocx(), "OFFICE")),
                Item(XmlToKhaiThongTinToChuc, Organization())
            };
            var reply = JObject.Parse(program.Send(JsonConvert.SerializeObject(new { nonce = "n6", initMsg = "01", command = "14", certBase64, message })));

            Assert.Equal("0", (string)reply["result"]);
            AssertDossierSigned((string)reply["message"][0], TestCertificate.User, "CKy");
            string[] transaction = File.ReadAllText(Path.Combine(program.Data, "store", ((string)reply["message"][0]).Split('|').Last() + ".params")).Split(new[] { "//#" }, StringSplitOptions.None);
            Assert.Equal("ZALDEZO_BHDT_SOCIAL/K1/600", transaction[8]);

            message[1] = Item(PdfToKhai, PortalFile(null, "PDF"));
            Assert.Contains("\"result\":\"102\"", program.Send(JsonConvert.SerializeObject(new { nonce = "n6", initMsg = "01", command = "14", certBase64, message })));

            message[0] = Item(XmlToKhai, PortalFile(PortalXml("To khai"), "XML", "CKy"));
            Assert.Contains("\"result\":\"103\"", program.Send(JsonConvert.SerializeObject(new { nonce = "n6", initMsg = "01", command = "14", certBase64, message }), 20));
        }

        [Fact]
        public void FilesAndDossierAreSignedThroughTheCloudCaAndSubmitted()
        {
            var message = new[]
            {
                Item(CloudCaToKhai, new { IsCloudCa = true, CloudCa = new { credentialID = "cloud-user", token = "cloud-token" } }),
                Item(XmlToKhai, PortalFile(PortalXml("<ToKhai><A>1</A><Signature/></ToKhai>"), "XML")),
                Item(PdfToKhai, PortalFile(PdfSignerTests.TwoPagePdf(), "PDF")),
                Item(OfficeToKhai, PortalFile(OfficeSigningTests.MakeDocx(), "OFFICE")),
                Item(XmlToKhaiThongTinToChuc, Organization())
            };
            var reply = JObject.Parse(program.Send(JsonConvert.SerializeObject(new { nonce = "n9", initMsg = "01", command = "34", message })));

            Assert.Equal("0", (string)reply["result"]);
            string receipt = (string)reply["message"][0];
            var cloudCertificate = new X509Certificate2(Convert.FromBase64String(StoredDossier(receipt).GetElementsByTagName("X509Certificate", SignedXml.XmlDsigNamespaceUrl)[0].InnerText));
            Assert.StartsWith("CN=cloud-user", cloudCertificate.Subject);
            AssertDossierSigned(receipt, cloudCertificate, "Signature");
        }
    }
}
