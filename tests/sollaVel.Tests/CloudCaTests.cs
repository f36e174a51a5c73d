using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace sollaVel.Tests
{
    [Collection("program")]
    public class CloudCaTests
    {
        private readonly ProgramFixture program;

        public CloudCaTests(ProgramFixture program)
        {
            this.program = program;
        }

        private static string Declaration(string credentialID, int i)
        {
            var xmlToKhai = new
            {
                IsCloudCa = true,
                CloudCa = new { credentialID, token = "cloud-token" },
                DataFile = Convert.ToBase64String(Utils.CompressFile.Compressbyte(Encoding.UTF8.GetBytes("<HoSo>\n  <NoiDung><A>" + i + "</A></NoiDung>\n  <CKy_Dvi/>\n</HoSo>"))),
                NodeSign = "CKy_Dvi"
            };
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(xmlToKhai)));
        }

        internal static void AssertSignedBy(XmlDocument document, X509Certificate2 certificate, string signTagName)
        {
            var signature = (XmlElement)document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
            var signedXml = new SignedXml(document);
            signedXml.LoadXml(signature);
            Assert.True(signedXml.CheckSignature(certificate, true));
            Assert.Equal(signTagName, signature.ParentNode.Name);
        }

        [Fact]
        public void XmlIsSignedThroughTheCloudCaAndAnExpiredCertificateGetsError114()
        {
            var reply = JObject.Parse(program.Send(JsonConvert.SerializeObject(new { nonce = "n8", initMsg = "01", command = "33", message = new[] { Declaration("cloud-user", 0), Declaration("cloud-user", 1) } })));

            Assert.Equal("0", (string)reply["result"]);
            Assert.Equal(2, reply["message"].Count());
            foreach (string signed in reply["message"])
            {
                var document = new XmlDocument { PreserveWhitespace = true };
                document.LoadXml(Encoding.UTF8.GetString(Utils.CompressFile.Decompressbyte(Convert.FromBase64String(signed))));
                var certificate = new X509Certificate2(Convert.FromBase64String(document.GetElementsByTagName("X509Certificate", SignedXml.XmlDsigNamespaceUrl)[0].InnerText));
                Assert.StartsWith("CN=cloud-user", certificate.Subject);
                AssertSignedBy(document, certificate, "CKy_Dvi");
            }

            string expired = program.Send(JsonConvert.SerializeObject(new { nonce = "n8", initMsg = "01", command = "33", message = new[] { Declaration("cloud-expired", 0) } }));
            Assert.Contains("\"result\":\"114\"", expired);

            string notGzipped = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { IsCloudCa = true, CloudCa = new { credentialID = "cloud-user", token = "cloud-token" }, DataFile = Convert.ToBase64String(Encoding.UTF8.GetBytes("<HoSo><CKy_Dvi/></HoSo>")), NodeSign = "CKy_Dvi" })));
            Assert.Contains("\"result\":\"103\"", program.Send(JsonConvert.SerializeObject(new { nonce = "n8", initMsg = "01", command = "33", message = new[] { notGzipped } }), 20));
        }
    }
}
