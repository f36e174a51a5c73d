using Core.SignServer.Common;
using Core.SignServer.LibPdf;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace sollaVel.Tests
{
    public class PdfSignerTests
    {
        internal const string Field = "0101234567";

        internal static string TwoPagePdf()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            using (var fs = new FileStream(path, FileMode.Create))
            {
                var document = new Document();
                PdfWriter.GetInstance(document, fs);
                document.Open();
                document.Add(new Paragraph("Page 1"));
                document.NewPage();
                document.Add(new Paragraph("Page 2"));
                document.Close();
            }
            return path;
        }

        internal static void AssertSigned(byte[] pdf, X509Certificate2 certificate = null)
        {
            var fields = new PdfReader(pdf).AcroFields;
            var pkcs7 = fields.VerifySignature(Field);
            Assert.True(pkcs7.Verify());
            Assert.True(fields.SignatureCoversWholeDocument(Field));
            Assert.Equal(2f, fields.GetFieldPositions(Field)[0]);
            Assert.Equal((certificate ?? TestCertificate.User).RawData, pkcs7.SigningCertificate.GetEncoded());
        }

        private static byte[] SignOutside(HashObject hashObject, HashAlgorithmName algorithm)
        {
            using (RSA rsa = TestCertificate.User.GetRSAPrivateKey())
                return rsa.SignHash(Convert.FromBase64String(hashObject.HashValue), algorithm, RSASignaturePadding.Pkcs1);
        }

        [Fact]
        public void SignDefaultLocation_SignsTheFileInPlaceOnTheLastPage()
        {
            string path = TwoPagePdf();
            PdfSigner.SignDefaultLocation(path, TestCertificate.User, Field, "Cong ty A");
            AssertSigned(File.ReadAllBytes(path));
        }

        [Fact]
        public void SignFile_SignsContentWithTheCertificatesAlgorithm()
        {
            var sigInfo = new SignatureInfo { pageNum = 2 };
            AssertSigned(PdfSigner.SignFile(File.ReadAllBytes(TwoPagePdf()), TestCertificate.User, sigInfo, Field, DateTime.Now, "Cong ty A").Content);
        }

        [Fact]
        public void SignToolDefaultLocation_ThenInsertSignature_SignsTheFile()
        {
            string base64Cert = Convert.ToBase64String(TestCertificate.User.RawData);
            HashObject hashObject = PdfSigner.SignToolDefaultLocation(TwoPagePdf(), base64Cert, Field, "Cong ty A");
            AssertSigned(PdfSigner.InsertSignature(hashObject.RandomID, SignOutside(hashObject, HashAlgorithmName.SHA256)).Content);
        }

        [Theory]
        [InlineData("sha256", "SHA256")]
        [InlineData("1.3.14.3.2.26", "SHA1")]
        public void CreateHash_ThenInsertSignature_SignsWithTheAskedAlgorithm(string asked, string expected)
        {
            var sigInfo = new SignatureInfo { pageNum = 2 };
            string base64Cert = Convert.ToBase64String(TestCertificate.User.RawData);
            HashObject hashObject = PdfSigner.CreateHash(File.ReadAllBytes(TwoPagePdf()), base64Cert, sigInfo, Field, DateTime.Now, "Cong ty A", asked);
            Assert.Equal(expected, hashObject.HashAlgorithm);
            AssertSigned(PdfSigner.InsertSignature(hashObject.RandomID, SignOutside(hashObject, new HashAlgorithmName(expected))).Content);
        }

        [Fact]
        public void SignFile_UnreadableSource_ThrowsUnableToRead()
        {
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            var ex = Assert.Throws<Exception>(() => PdfSigner.SignFile(missing, TestCertificate.User, new SignatureInfo(), Field, DateTime.Now, "Cong ty A"));
            Assert.Contains("Unable to read source file", ex.Message);
        }
    }
}
