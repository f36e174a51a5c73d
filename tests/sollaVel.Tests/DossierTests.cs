using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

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

        internal object PortalFile(string sourcePath, string loaiFile)
        {
            string name = Guid.NewGuid() + Path.GetExtension(sourcePath);
            Directory.CreateDirectory(Path.Combine(program.Data, "files"));
            File.Copy(sourcePath, Path.Combine(program.Data, "files", name));
            return new { BaseUrl = "http://127.0.0.1:18080/portal", Resource = "files/get", Token = "portal-token", DuongDan = name, MaSoThue = PdfSignerTests.Field, TenCongTy = "Cong ty A", LoaiFile = loaiFile, MaToKhai = "TK1", TenToKhai = "To khai" };
        }

        /// <summary>The dossier the declaration service stored for the receipt, with its files by type.</summary>
        internal XmlDocument StoredDossier(string receipt)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(Path.Combine(program.Data, "store", receipt.Split('|').Last()));
            return document;
        }

        [Fact]
        public void J7_FirstLabourRegistrationIsSignedAndSubmitted()
        {
            string xml = Convert.ToBase64String(Utils.CompressFile.Compressbyte(Encoding.UTF8.GetBytes("<ToKhai><A>1</A><CKy/></ToKhai>")));
            var message = new[]
            {
                Item(Core.SignServer.Dto.SignDataType.XmlToKhai, new { DataFile = xml, NodeSign = "CKy", LoaiFile = "XML", MaToKhai = "D02", TenToKhai = "To khai D02" }),
                Item(Core.SignServer.Dto.SignDataType.PdfToKhai, PortalFile(PdfSignerTests.TwoPagePdf(), "PDF")),
                Item(Core.SignServer.Dto.SignDataType.XmlToKhaiThongTinToChuc, new { TenDoiTuong = "Cong ty A", MaSoThue = PdfSignerTests.Field, node_ky = "CKy_Dvi", node_start = "HosoDKLD", noidung = "DKLD" })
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
    }
}
