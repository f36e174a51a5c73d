using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace sollaVel.Tests
{
    [Collection("program")]
    public class CertificateTests
    {
        private readonly ProgramFixture program;
        private readonly string certBase64 = Convert.ToBase64String(TestCertificate.User.RawData);

        public CertificateTests(ProgramFixture program)
        {
            this.program = program;
            TestCertificate.FromStore("sollaVel Test User 2");
        }

        private string SelectCertificate(string key)
        {
            Task<string> reply = Task.Run(() => program.Send("{\"nonce\":\"n0\",\"initMsg\":\"00\"}"));
            for (int i = 0; i < 100 && !reply.IsCompleted; i++)
            {
                Thread.Sleep(300);
                var search = Process.Start(new ProcessStartInfo("xdotool", "search --name ^Cancel$") { UseShellExecute = false, RedirectStandardOutput = true });
                if (search.StandardOutput.ReadToEnd().Trim().Length > 0)
                {
                    Process.Start("xdotool", "key " + key).WaitForExit();
                    break;
                }
            }
            return reply.Result;
        }

        [Fact]
        public void Command00ReturnsTheChosenCertificateAndCancelAnError()
        {
            var reply = JObject.Parse(SelectCertificate("Return"));
            Assert.Equal("0", (string)reply["result"]);
            var chosen = new X509Certificate2(Convert.FromBase64String((string)reply["cert"]));
            Assert.Equal(chosen.SerialNumber, (string)reply["serial"]);
            Assert.Equal("1.0.0", (string)reply["version"]);

            string cancelled = SelectCertificate("Escape");
            Assert.Contains("\"result\":\"101\"", cancelled);
            Assert.Contains(Core.SignServer.Dto.ErrorMsg.SelectCertErr, cancelled);
        }

        [Fact]
        public void XmlArrayIsSignedWithTheUserCertificate()
        {
            var items = Enumerable.Range(0, 2).Select(i =>
                Convert.ToBase64String(Utils.CompressFile.Compressbyte(Encoding.UTF8.GetBytes(
                    "<HoSo>\n  <NoiDung><A>" + i + "</A><DiaChi>Số 1 Tràng Tiền\nHà Nội</DiaChi></NoiDung>\n  <CKy_Dvi/>\n</HoSo>"))) + "`HoSo`CKy_Dvi").ToArray();
            var reply = JObject.Parse(program.Send(JsonConvert.SerializeObject(new { nonce = "n4", initMsg = "01", command = "01", certBase64, message = items })));

            Assert.Equal("0", (string)reply["result"]);
            Assert.Equal(2, reply["message"].Count());
            foreach (string signed in reply["message"])
            {
                var document = new XmlDocument { PreserveWhitespace = true };
                document.LoadXml(Encoding.UTF8.GetString(Utils.CompressFile.Decompressbyte(Convert.FromBase64String(signed))));
                CloudCaTests.AssertSignedBy(document, TestCertificate.User, "CKy_Dvi");
                Assert.Equal("Số 1 Tràng Tiền\nHà Nội", document.GetElementsByTagName("DiaChi")[0].InnerText);
                Assert.Equal("http://www.w3.org/2001/04/xmldsig-more#rsa-sha256", document.GetElementsByTagName("SignatureMethod", SignedXml.XmlDsigNamespaceUrl)[0].Attributes["Algorithm"].Value);
            }
        }

        [Fact]
        public void HashIsSignedWithTheUserKeyAndAnUnknownCertificateGetsAnError()
        {
            using (RSA publicKey = TestCertificate.User.GetRSAPublicKey())
            {
                foreach (HashAlgorithm algorithm in new HashAlgorithm[] { SHA256.Create(), SHA1.Create() })
                {
                    byte[] hash = algorithm.ComputeHash(Encoding.UTF8.GetBytes("hello"));
                    var reply = JObject.Parse(program.Send(JsonConvert.SerializeObject(new { nonce = "n5", initMsg = "01", command = "01", certBase64, message = Convert.ToBase64String(hash) })));
                    Assert.Equal("0", (string)reply["result"]);
                    Assert.True(publicKey.VerifyHash(hash, Convert.FromBase64String((string)reply["message"]),
                        hash.Length == 32 ? HashAlgorithmName.SHA256 : HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
                }
            }
            string otherCertificate = File.ReadAllText("/etc/ssl/certs/ca-certificates.crt").Split(new[] { "-----" }, StringSplitOptions.None)[2];
            string error = program.Send(JsonConvert.SerializeObject(new { nonce = "n5", initMsg = "01", command = "01", certBase64 = otherCertificate.Replace("\n", ""), message = Convert.ToBase64String(new byte[32]) }));
            Assert.Contains("\"result\":\"101\"", error);

            string hashMessage = JsonConvert.SerializeObject(new { nonce = "n5", initMsg = "01", command = "01", certBase64, message = Convert.ToBase64String(new byte[32]) });
            Assert.Null(program.Send(hashMessage, 5, "http://other-site.example"));
        }

        [Fact]
        public void Sign_Enveloped_BH_SignsInsideNodeKyUnderARelativeStartNode()
        {
            var document = new XmlDocument();
            document.LoadXml("<HoSo><A>1</A><CKy_Dvi/></HoSo>");
            string signed = null;
            ZALDEZO.ZaldezoSign.Sign_Enveloped_BH(document, ref signed, TestCertificate.User, "CKy_Dvi", "sigid", "#sigid", "HoSo");
            var result = new XmlDocument { PreserveWhitespace = true };
            result.LoadXml(signed);
            CloudCaTests.AssertSignedBy(result, TestCertificate.User, "CKy_Dvi");
        }
    }
}
