/*
 * Builds insurance dossier XML and signs XML documents with RSA in two ways. Sign_Enveloped_BH
 * signs in one step: it appends an enveloped XML-DSig signature, which also carries the
 * certificate, the public key and a signing time, under a chosen node. CreateDigest and
 * insertSignature split signing into two phases. CreateDigest has ZaldezoSigner build the
 * signature skeleton and returns the hash of the canonicalized last SignedInfo, with the prepared
 * XML passed back by ref. insertSignature later writes a signature value computed elsewhere into
 * that same XML. GetHoSoZALDEZO and GetHoSoDKLD serialize dossier objects to UTF-8 XML bytes, and
 * TaoGiaoDichToKhai builds a "//#"-delimited transaction record.
 */
using Org.BouncyCastle.Asn1.Cms;
using System;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Math;

namespace sollaVel.ZALDEZO
{
    public class ZaldezoSign
    {
        private static CmsSigner signer = null;
        /// <summary>
        /// Log target passed to ErrorLog by every method here that catches or reports a failure.
        /// </summary>
        public static string fileLog = "\\log.txt";
        public static string fileLogDeBug = "logDeBug.txt";
        /// <summary>
        /// Field separator for the positional record built by TaoGiaoDichToKhai.
        /// </summary>
        public static string SPLIT_CONTENT_MESSAGE_CHAR = "//#";
        public static string NEWLINE_SPLIT_CHAR = "\n";

        /// <summary>
        /// Static and shared by every CreateDigest call: it is created on the first call and reused
        /// by all later calls in the process.
        /// </summary>
        private static RSACryptoServiceProvider privateKey = null;
        /// <summary>
        /// Returns "" on success and throws on failure. xmlSigned first receives the unsigned text
        /// and is overwritten with the signed document only after the signature has been appended.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Sign_Enveloped_BH(XmlDocument document, ref string xmlSigned, X509Certificate2 cert, string nodeKy, string sigId, string sigIdProperty, string nodeStart)
        {
            try
            {
                XmlElement QualifyingProperties = null;
                xmlSigned = document.OuterXml;
                RSA rsa = cert.GetRSAPrivateKey();
                document.PreserveWhitespace = true;
                // The lookup goes through GetXmlNode, so each step of nodeStart/nodeKy gets the ns
                // prefix. If nothing matches, a plain element is created under nodeStart; if
                // nodeStart itself does not match, AppendChild is called on null and the exception
                // is rethrown.
                XmlNode nodeKys = GetXmlNode(document, "", nodeStart + "/" + nodeKy);
                if (nodeKys == null)
                {

                    nodeKys = document.CreateNode(XmlNodeType.Element, nodeKy, null);
                    document.SelectSingleNode(nodeStart).AppendChild(nodeKys);
                }

                // Create a SignedXml object.
                SignedXml signedXml = new SignedXml(document);
                signedXml.SigningKey = rsa;
                Signature XMLSignature = signedXml.Signature;

                XMLSignature.Id = sigId;

                Reference reference = new Reference();
                // An empty Uri references the whole document. The enveloped transform below
                // removes the Signature element from that digest, so appending the signature at
                // the end does not change the signed content.
                reference.Uri = "";

                XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
                reference.AddTransform(env);
                // This is the only Reference added to SignedInfo.
                XMLSignature.SignedInfo.AddReference(reference);

                KeyInfo keyInfo = new KeyInfo();
                // KeyInfo carries both the raw RSA public key and the X.509 data, which holds the
                // certificate plus its subject name.
                keyInfo.AddClause(new RSAKeyValue(rsa));
                KeyInfoX509Data x509Data = new KeyInfoX509Data(cert);
                x509Data.AddSubjectName(cert.Subject);
                keyInfo.AddClause(x509Data);

                XMLSignature.KeyInfo = keyInfo;

                QualifyingProperties = document.CreateElement("QualifyingProperties");
                QualifyingProperties.SetAttribute("Target", sigIdProperty);

                DataObject dataObject = new DataObject();
                XmlElement signingTime = document.CreateElement("SigningTime", "");
                // The time is converted to UTC first, so the K specifier emits a "Z" suffix after
                // the millisecond field.
                signingTime.InnerText = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss.fffK"); ;
                XmlElement signedProperties = document.CreateElement("SignedProperties");
                signedProperties.SetAttribute("Id", "SignedProperties-" + sigId);
                signedProperties.AppendChild(signingTime);

                QualifyingProperties.AppendChild(signedProperties);
                // SelectNodes(".") wraps the single QualifyingProperties element in the
                // XmlNodeList type that DataObject.Data takes.
                dataObject.Data = QualifyingProperties.SelectNodes(".");

                XMLSignature.AddObject(dataObject);
                // This hashes the referenced content and then signs the resulting SignedInfo with
                // the certificate's RSA private key.
                signedXml.ComputeSignature();
                XmlElement xmlSignature = signedXml.GetXml();
                nodeKys.AppendChild(xmlSignature);
                xmlSigned = document.OuterXml;
                return "";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Prefixes each path step with ns bound to the namespace given by name. For example "A/B"
        /// becomes "/ns:A/ns:B". Every "/" is rewritten, so "//" or a predicate containing "/" also
        /// gets prefixes inserted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static XmlNode GetXmlNode(XmlDocument xDoc, string name, string xPath)
        {
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xDoc.NameTable);
            nsmgr.AddNamespace("ns", name);
            if (!xPath.StartsWith("/"))
                xPath = "/" + xPath;
            return xDoc.SelectSingleNode(xPath.Replace("/", "/ns:"), nsmgr);
        }


        /// <summary>
        /// Copies organisation and dossier fields into a Hoso tree with a fixed service code,
        /// LoaiDoiTuong "NOP" and empty CKy_Dvi and QuyTrinhISO, then serializes it. Any exception,
        /// including a null thongTinToChuc, is logged and turns into a null return, so callers must
        /// check for null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] GetHoSoZALDEZO(List<BaoHiemDienTuThongTinHoSoFileToKhai> dsToKhai, ThongTinToChuc thongTinToChuc)
        {
            try
            {
                NoiDung noiDung = new NoiDung();
                BaoHiemDienTuThongTinZALDEZO thongtinvan = new BaoHiemDienTuThongTinZALDEZO();
                thongtinvan.MaZALDEZO = "ZALDEZO_BHDT_SOCIAL";
                thongtinvan.TenZALDEZO = "Bảo hiểm điện tử";

                noiDung.ThongTinZALDEZO = thongtinvan;
                BaoHiemDienTuThongTinDonVi thongtindonvi = new BaoHiemDienTuThongTinDonVi();
                thongtindonvi.TenDoiTuong = thongTinToChuc.ten_to_chuc;
                thongtindonvi.MaSoBHXH = thongTinToChuc.ma_don_vi;
                thongtindonvi.LoaiDoiTuong = "NOP";
                thongtindonvi.MaSoThue = thongTinToChuc.tax_code;
                thongtindonvi.NguoiKy = thongTinToChuc.ten_nguoi_ky;
                thongtindonvi.DienThoai = thongTinToChuc.dien_thoai;
                thongtindonvi.CoQuanQuanLy = thongTinToChuc.ma_cqql;

                noiDung.ThongTinDonVi = thongtindonvi;

                BaoHiemDienTuThongTinHoSo thongtinhoso = new BaoHiemDienTuThongTinHoSo();
                thongtinhoso.TenThuTuc = thongTinToChuc.ten_thu_tuc;
                thongtinhoso.MaThuTuc = thongTinToChuc.ma_thu_tuc;
                thongtinhoso.KyKeKhai = thongTinToChuc.ky_ke_khai;
                thongtinhoso.NgayLap = thongTinToChuc.ngay_lap;
                thongtinhoso.SoLuongFile = thongTinToChuc.so_luong_file;
                thongtinhoso.QuyTrinhISO = "";
                thongtinhoso.ToKhais = dsToKhai;

                noiDung.ThongTinHoSo = thongtinhoso;

                Hoso hoso = new Hoso();
                hoso.CKy_Dvi = "";
                hoso.NoiDung = noiDung;

                return System.Text.Encoding.UTF8.GetBytes(sollaVel.Utils.CompressFile.GenerateXML(hoso));
            }
            catch (Exception e)
            {
                sollaVel.Utils.ErrorLog.WriteToErrorLog(fileLog, e.Message, e.StackTrace, "NULL", "");
                return null;
            }
        }

        /// <summary>
        /// Produces 18 positional fields joined by 17 "//#" separators; the three separators after
        /// key leave two empty fields. For example, key "K1" and ma_thu_tuc "600" give
        /// "K1//#//#//#600//#…", and the ninth field is "ZALDEZO_BHDT_SOCIAL/K1/600". Null values
        /// concatenate as empty strings. A value containing "//#" or an inserted field would shift
        /// every later position.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string TaoGiaoDichToKhai(ThongTinToChuc thongTinToChuc)
        {
            string input = string.Empty;

            input = input + thongTinToChuc.key + SPLIT_CONTENT_MESSAGE_CHAR
                + SPLIT_CONTENT_MESSAGE_CHAR
                + SPLIT_CONTENT_MESSAGE_CHAR +
                thongTinToChuc.ma_thu_tuc + SPLIT_CONTENT_MESSAGE_CHAR
                + thongTinToChuc.ten_thu_tuc + SPLIT_CONTENT_MESSAGE_CHAR
                + thongTinToChuc.ky_ke_khai + SPLIT_CONTENT_MESSAGE_CHAR
                + "BH" + SPLIT_CONTENT_MESSAGE_CHAR
                + thongTinToChuc.so_luong_file + SPLIT_CONTENT_MESSAGE_CHAR
                + string.Format("{0}/{1}/{2}", "ZALDEZO_BHDT_SOCIAL", thongTinToChuc.key, thongTinToChuc.ma_thu_tuc) + SPLIT_CONTENT_MESSAGE_CHAR
                + thongTinToChuc.username + SPLIT_CONTENT_MESSAGE_CHAR
                + thongTinToChuc.to_chuc_id + SPLIT_CONTENT_MESSAGE_CHAR
                + thongTinToChuc.ten_to_chuc + SPLIT_CONTENT_MESSAGE_CHAR
                + DateTime.Now.ToString() + SPLIT_CONTENT_MESSAGE_CHAR
                + "BHXH Almenia" + SPLIT_CONTENT_MESSAGE_CHAR
                + thongTinToChuc.ma_don_vi + SPLIT_CONTENT_MESSAGE_CHAR
                + thongTinToChuc.tax_code + SPLIT_CONTENT_MESSAGE_CHAR
                + thongTinToChuc.ma_cqql + SPLIT_CONTENT_MESSAGE_CHAR
                + thongTinToChuc.email;
            return input;
        }

        ///------------Đăng ký lao động
        ///

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] GetHoSoDKLD(List<FileToKhai> dsToKhai, NoiDungDKLD noiDungDKLD)
        {
            try
            {
                // Copies the registration fields one by one; a field added to NoiDungDKLD is not
                // carried over unless it is copied here too.
                NoiDungDK noiDung = new NoiDungDK();
                noiDung.TenCoQuan = noiDungDKLD.TenCoQuan;
                noiDung.MaCoQuan = noiDungDKLD.MaCoQuan;
                noiDung.LoaiDoiTuong = noiDungDKLD.LoaiDoiTuong;
                noiDung.TenDoiTuong = noiDungDKLD.TenDoiTuong;
                noiDung.MaSoThue = noiDungDKLD.MaSoThue;
                noiDung.MaSoBHXH = noiDungDKLD.MaSoBHXH;
                noiDung.DienThoai = noiDungDKLD.DienThoai;
                noiDung.Email = noiDungDKLD.Email;
                noiDung.NguoiLienHe = noiDungDKLD.NguoiLienHe;
                noiDung.DiaChi = noiDungDKLD.DiaChi;
                noiDung.DiaChiLienHe = noiDungDKLD.DiaChiLienHe;
                noiDung.DienThoaiLienHe = noiDungDKLD.DienThoaiLienHe;
                noiDung.NgayLap = noiDungDKLD.NgayLap;
                noiDung.NgayDangKy = noiDungDKLD.NgayDangKy;    
                noiDung.MaZaldeZo = noiDungDKLD.MaZaldeZo;    
                noiDung.TenZaldeZo = noiDungDKLD.TenZaldeZo;  
                noiDung.PTNhanKetQua = noiDungDKLD.PTNhanKetQua;
                noiDung.ToKhais = dsToKhai;

                HosoDKLD hoso = new HosoDKLD();
                hoso.CKy_Dvi = "";
                hoso.NoiDung = noiDung;
                string temp = sollaVel.Utils.CompressFile.GenerateXML(hoso);

                // Rewrites the self-closing element ending in this marker as a start tag followed
                // by an explicit HoSoKhac end tag. If the serialized text lacks the marker, it is
                // left unchanged.
                temp = temp.Replace("mRNGHQFK38/>", "mRNGHQFK38></HoSoKhac>");
                return System.Text.Encoding.UTF8.GetBytes(temp);
            }
            catch (Exception e)
            {
                sollaVel.Utils.ErrorLog.WriteToErrorLog(fileLog, e.Message, e.StackTrace, "NULL", "");
                return null;
            }
        }

        /// <summary>
        /// The first phase of two-phase signing. chain[0] must exist, and an empty chain fails
        /// inside the try, is logged, and yields null. The method returns null when a required tag
        /// is missing, when no SignedInfo exists, or on any exception. An unrecognised digestAlg
        /// also yields null, but in that case xmlSigned has already been updated.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] CreateDigest(XmlDocument xmlDocument, ref string xmlSigned, X509Certificate[] chain,
            string digestAlg, string signingTime, string dataTag, string signatureTag)
        {
            if (privateKey == null)
            {
                privateKey = new RSACryptoServiceProvider(1024);
            }


            string dataId = null;
            // With an empty or null dataTag both tag checks are skipped and dataId stays null.
            if (dataTag != null && !(dataTag.Length == 0))
            {
                if (xmlDocument.GetElementsByTagName(dataTag) == null ||
                    xmlDocument.GetElementsByTagName(dataTag).Count == 0)
                {
                    sollaVel.Utils.ErrorLog.WriteToErrorLog(fileLog,
                        "Không tìm thấy thẻ dữ liệu được yêu cầu ký", "", "NULL", "");
                    return null;
                }

                if (xmlDocument.GetElementsByTagName(signatureTag) == null ||
                    xmlDocument.GetElementsByTagName(signatureTag).Count == 0)
                {
                    sollaVel.Utils.ErrorLog.WriteToErrorLog(fileLog,
                        "Không tìm thấy thẻ chữ ký cần được thêm", "", "NULL", "");
                    return null;
                }

                XmlNode dataObj = xmlDocument.GetElementsByTagName(dataTag).Item(0);
                // GetAttribute returns "" when Id is absent, so the first dataTag element then
                // gets a fresh GUID Id, and the signature can reference that Id.
                dataId = ((XmlElement)dataObj).GetAttribute("Id");
                if (dataId == null || dataId.Trim().Length == 0)
                {
                    dataId = Guid.NewGuid().ToString();
                    ((XmlElement)dataObj).SetAttribute("Id", dataId);
                }
            }

            try
            {
                ZaldezoSigner zaldezoSigner = new ZaldezoSigner(privateKey, chain[0]);
                SignedXml signedXml = zaldezoSigner.getSignatureV2(xmlDocument, signatureTag, signingTime, dataId, digestAlg);
                // These calls, with the carriage-return/indent and newline patterns, strip
                // whitespace from the document text before its SignedInfo is hashed, so the XML
                // that is later re-signed has the same layout.
                SignXmlSynchronous.replace(xmlDocument, "&#xD;\n      ", "", "");
                SignXmlSynchronous.replace(xmlDocument, "\n", "", "");
                SignXmlSynchronous.addId(xmlDocument, "UnsignProperties", "xades-");
                SignXmlSynchronous.addXmlns(xmlDocument, "QualifyingProperties", "");
                XmlNodeList nodeList = xmlDocument.GetElementsByTagName("SignedInfo");

                XmlNode node = null;
                if (nodeList.Count > 0)
                {
                    // The last SignedInfo is taken, so with several signatures the digest covers
                    // the most recently appended one. insertSignature picks the same element.
                    node = nodeList.Item(nodeList.Count - 1);

                    byte[] digest = GetDigest(node, digestAlg);
                    // The caller must keep this exact text and pass it to insertSignature with the
                    // externally computed signature value.
                    xmlSigned = xmlDocument.OuterXml;
                    return digest;
                }
            }
            catch (Exception e)
            {
                sollaVel.Utils.ErrorLog.WriteToErrorLog(fileLog, e.Message, e.StackTrace, "NULL", "");
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] GetDigest(XmlNode signedInfoNode,
            string digestAlgorithm)
        {
            XmlDocument xmlSignedInfo = new XmlDocument();
            // SignedInfo is reloaded as a standalone document and canonicalized with inclusive
            // C14N (without comments), and the resulting text is hashed.
            xmlSignedInfo.LoadXml(signedInfoNode.OuterXml);
            XmlDsigC14NTransform transform = new XmlDsigC14NTransform();
            transform.LoadInput(xmlSignedInfo);

            string input = new StreamReader((transform.GetOutput(typeof(Stream))) as Stream).ReadToEnd();
            // Every "<QualifyingProperties" in the canonical text gets the XAdES namespace
            // declaration inserted right after the tag name, so the hash is computed over that
            // declared form.
            input = input.Replace("<QualifyingProperties",
                "<QualifyingProperties xmlns=\"http://uri.etsi.org/01903/v1.3.2#\"");
            return encodeData(Encoding.UTF8.GetBytes(input), digestAlgorithm);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] encodeData(byte[] orginalData, string algorithm)
        {
            byte[] digest = null;
            // SHA-1 gives 20 bytes and SHA-256 gives 32; any other algorithm string returns null.
            if (sollaVel.Utils.CONST.HASH_ALGORITHM_SHA1.Equals(algorithm))
            {
                SHA1 md = new SHA1Managed();
                digest = md.ComputeHash(orginalData);
            }
            else if (sollaVel.Utils.CONST.HASH_ALGORITHM_SHA256.Equals(algorithm))
            {
                SHA256 md = new SHA256Managed();
                digest = md.ComputeHash(orginalData);
            }

            return digest;
        }

        /// <summary>
        /// The second phase of two-phase signing: xmlSigned should be the text produced by
        /// CreateDigest. A missing SignedInfo throws. A missing SignatureValue returns null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] insertSignature(string xmlSigned, string signHash)
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xmlSigned);

            XmlNodeList nodes = xmlDocument.GetElementsByTagName("SignedInfo");
            if (nodes.Count == 0)
            {
                throw new Exception("Không tìm thấy thẻ SignedInfo");
            }

            XmlNode node = nodes.Item(nodes.Count - 1);
            // SignatureValue is searched among SignedInfo's siblings by exact Name, so a prefixed
            // name such as "ds:SignatureValue" would not match.
            XmlNodeList signedInfoChildNodes = node.ParentNode.ChildNodes;
            XmlNode signatureValueNode = null;
            for (int i = 0; i < signedInfoChildNodes.Count; i++)
            {
                XmlNode tempNode = signedInfoChildNodes.Item(i);
                if ("SignatureValue".Equals(tempNode.Name))
                {
                    signatureValueNode = tempNode;
                    break;
                }
            }

            if (signatureValueNode != null)
            {
                signatureValueNode.InnerText = signHash;
                // For an XmlDocument, InnerXml is the full document text, encoded here as UTF-8.
                return Encoding.UTF8.GetBytes(xmlDocument.InnerXml);
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static X509Certificate GetX509Cert(string CertStr)
        {
            try
            {
                byte[] crtArray = Convert.FromBase64String(CertStr);
                return new X509Certificate(crtArray);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error in getX509Cert: " + ex.Message);
                return null;
            }
        }

    }
}
