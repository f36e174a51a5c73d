using Core.SignServer.Common;
using Core.SignServer.JAVA;
using Core.SignServer.Dto;
using Core.SignServer.LibOffice;
using Core.SignServer.LibPdf;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Configuration;
using System.Security.Cryptography;
using sollaVel.Utils;
using System.Windows.Forms;
using System.Xml;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using sollaVel.ZALDEZO;

namespace sollaVel
{
    public class TokenSigningSHA2
    {
        private Action<string> _responseCallback;

        private IntPtr _hwndParent;

        private static RSACryptoServiceProvider rsaCryptoService = null;
        private static string certBase64;
        private static string certSerial;
        private static string extensionNonce;
        private static string version;
        private static string urlCloudCa;
        private static string serviceEndpointAddress1;
        private static string serviceEndpointAddress2;
        private static List<ClusterConfig> ClusterConfigs;

        private static ServiceReference.ServicesClient client = new ServiceReference.ServicesClient();
        X509Certificate2 certificate = null;
        public TokenSigningSHA2(Action<string> responseCallback, IntPtr hwndParent)
        {
            _responseCallback = responseCallback;
            _hwndParent = hwndParent;
            urlCloudCa = ConfigurationManager.AppSettings["urlCloudCa"];
        }

        private void SignWithJArray(JArray arrayInput)
        {
            try
            {
                SignFileXmlArray(arrayInput);
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("0x80090010"))
                    OpenErrorStandardStreamOut(ErrorMsg.HighSecUnauthorized, ErrorCode.HighSecUnauthorized);
                else
                    OpenErrorStandardStreamOut(ErrorMsg.CommonSignErr + ex.Message, ErrorCode.CommonErr);
            }

        }

        private static string _hashAlgorithmName;

        #region OpenStandardStreamIn
        private string baseUrl = null;
        private string resourceLink = null;
        public int OpenStandardStreamIn(string message)
        {

            if (string.IsNullOrWhiteSpace(message)) return 1;
            if (!message.Contains("nonce") || !message.Contains("initMsg"))
            {
                OpenErrorStandardStreamOut(ErrorMsg.badMessage, ErrorCode.badMessage);
                return 1;
            }

            string[] stringSeparators = new string[] { @"\" };
            foreach (string separator in stringSeparators)
            {
                message = message.Replace(separator, string.Empty);
            }

            JObject msgObject = JsonConvert.DeserializeObject<JObject>(message);

            string messageInit = msgObject["initMsg"].Value<string>();
            extensionNonce = msgObject["nonce"].Value<string>();

            if (messageInit.Contains("00"))
            {
                GetCertSerial();
                return 0;
            }

            string command = msgObject["command"]?.Value<string>();
            switch (command)
            {
                case "01":
                case "02":
                    certBase64 = msgObject["certBase64"].Value<string>();
                    if (msgObject["message"].Type == JTokenType.Array)
                        SignWithJArray(msgObject["message"].Value<JArray>());
                    else if (msgObject["message"].Type == JTokenType.String)
                        SignXMLData(msgObject["message"].Value<string>());
                    break;
                case "14":
                    certBase64 = msgObject["certBase64"].Value<string>();
                    SignXML_PdfWithJArray(msgObject["message"].Value<JArray>());
                    break;
                case "30":
                    certBase64 = msgObject["certBase64"].Value<string>();
                    SignFirstRegistrationArray(msgObject["message"].Value<JArray>());
                    break;
                case "33":
                    SignRegisterCloudCaWithJArray(msgObject["message"].Value<JArray>());
                    break;
                case "34":
                    SignRecordCloudCaWithJArray(msgObject["message"].Value<JArray>());
                    break;
                case "10":
                    GetVersionByWebApp();
                    break;
                default:
                    OpenErrorStandardStreamOut(ErrorMsg.badMessage, ErrorCode.badMessage);
                    return 1;
            }

            return 0;
        }

        #endregion

        #region OpenStandardStreamOut
        private void OpenErrorStandardStreamOut(string msgdata, string result)
        {
            string headerMsg = StreamOut.StreamOutHeaderMsg;
            string contentMsg = StreamOut.StreamOutContentMsg;
            string endMsg = StreamOut.StreamOutEndMsg;
            string message = headerMsg + extensionNonce + contentMsg + result + StreamOut.StreamOutResultMsg + JsonConvert.ToString(msgdata) + endMsg;
            _responseCallback(message);
        }

        private void OpenStandardMessageStreamOut(string message, string result)
        {
            string headerMsg = StreamOut.StreamOutHeaderMsg;
            string contentMsg = StreamOut.StreamOutContentMsg;
            string endMsg = StreamOut.StreamOutEndMsg;
            string msgInfo = headerMsg + extensionNonce + contentMsg + result + StreamOut.StreamOutInfoMsg + message + endMsg;
            _responseCallback(msgInfo);
        }
        #endregion

        #region GetCertSerial
        /// <summary>
        /// Selects an X.509 certificate from the user interface. 
        /// </summary>
        private void SelectCertificate()
        {
            try
            {
                var process = Process.GetCurrentProcess();
                new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;
                    Thread.Sleep(500);
                    ProcessManager.SetProcessAlwaysTop(process);
                }).Start();
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);

                X509Certificate2Collection col = X509Certificate2UI.SelectFromCollection(
                    store.Certificates,
                    ErrorMsg.SelectCert,
                    ErrorMsg.Notification,
                    X509SelectionFlag.SingleSelection,
                    _hwndParent
                );
                if (col.Count <= 0)
                {
                    store.Close();
                    throw new Exception(ErrorMsg.SelectCertErr);
                }

                X509Certificate2Enumerator enumerator = col.GetEnumerator();
                enumerator.MoveNext();
                certSerial = enumerator.Current.SerialNumber;
                certBase64 = Convert.ToBase64String(enumerator.Current.Export(X509ContentType.Cert));

                store.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                throw ex;
            }
        }

        private void GetCertSerial()
        {
            try
            {
                SelectCertificate();
                GetVersionSignTool();
            }
            catch (Exception ex)
            {

                if (ex.Message.Contains("0x80090010"))
                {
                    OpenErrorStandardStreamOut(ErrorMsg.HighSecUnauthorized, ErrorCode.HighSecUnauthorized);
                }
                else
                    OpenErrorStandardStreamOut(ErrorMsg.ShowInfor + ex.Message, ErrorCode.CommonErr);
                return;
            }
            OpenStandardMessageStreamOut($"\"cert\" : \"{certBase64}\",\"serial\" : \"{certSerial}\"," +
                                        $"\"version\":\"{version}\"", ErrorCode.NoError);
        }

        #endregion


        #region GetPrivateKey
        /// <summary>
        /// Finds the X509Certificate2 in the user store that matches a base64 encoded certificate and selects the hash algorithm.
        /// </summary>
        /// <param name="certBase64">Base64 string containing the raw certificate data of a X509Certificate2.</param>
        private void GetPrivateKey(string certBase64, int counter = 0)
        {
            var x509Certificate = new X509Certificate(Convert.FromBase64String(certBase64));

            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                var certificates = store.Certificates;
                var enumerator = certificates.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    X509Certificate2 item = enumerator.Current;
                    if (item.GetSerialNumberString().ToUpper() == x509Certificate.GetSerialNumberString().ToUpper())
                    {
                        certificate = item;
                        certSerial = item.SerialNumber;
                        rsaCryptoService = (RSACryptoServiceProvider)certificate.PrivateKey;
                        var signAlg = certificate.SignatureAlgorithm.FriendlyName;
                        if (signAlg != null)
                        {
                            if (signAlg.ToUpper().Contains("SHA256RSA"))
                            {
                                _hashAlgorithmName = CONST.HASH_ALGORITHM_SHA256;

                            }
                            else
                            {
                                _hashAlgorithmName = CONST.HASH_ALGORITHM_SHA1;
                            }
                        }

                        break;
                    }
                }
                store.Close();
            }
            catch (Exception ex)
            {
                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                if (store != null)
                {
                    store.Close();
                }
                if (!ex.Message.Contains("0x80090010") && counter < 5)
                {
                    GetPrivateKey(certBase64, ++counter);
                }
                else
                    throw ex;
            }
        }
        #endregion

        #region Convert to XML

        private void SignXmlArray(JArray hashValue)
        {
            try
            {
                GetPrivateKey(certBase64);
                JArray jArr = new JArray();
                foreach (string hexBase64Hash in hashValue.Children())
                {
                    int length = Convert.FromBase64String(hexBase64Hash).Length;
                    string oid = GetOID(length);
                    string result = Sign(hexBase64Hash, oid);
                    jArr.Add(result);
                }
                Release();
                OpenStandardMessageStreamOut("\"message\":" + jArr.ToString().Replace("\\", string.Empty) + ",\"cert\" : \"" +
                    certBase64 + "\",\"serial\" : \"" + certSerial + "\"", ErrorCode.NoError);
            }
            catch (Exception ex)
            {
                Release();
                throw new Exception(ex.Message);
            }
        }
        private void SignFileXmlArray(JArray hashValue)
        {
            try
            {
                GetPrivateKey(certBase64);
                JArray jArr = new JArray();
                string errorMsg = "";
                foreach (string base64HashJson in hashValue.Children())
                {
                    string[] strings = base64HashJson.Split('`');
                    XmlDocument xmlDocument = new XmlDocument { PreserveWhitespace = false };
                    string decodeStringFile = Encoding.UTF8.GetString(Utils.CompressFile.Decompressbyte(Convert.FromBase64String(strings[0])));
                    xmlDocument.LoadXml(decodeStringFile);
                    xmlDocument.PreserveWhitespace = true;
                    string xmlSigned = string.Empty;
                    string nodeID = null;

                    X509Certificate x509CertificateFromCert = ZaldezoSign.GetX509Cert(certBase64); ;
                    X509Certificate[] certificates = new[] { x509CertificateFromCert };

                    byte[] digestValue = null;
                    byte[] bytes = null;

                    var dirCompressed = Application.StartupPath
                                                    + ConfigurationManager.AppSettings["FileDirPath"]
                                                    + DateTime.Now.ToString("yyyyMMdd_HH") + @"\";
                    if (!Directory.Exists(dirCompressed))
                    {
                        Directory.CreateDirectory(dirCompressed);
                    }
                    string fileId = Guid.NewGuid().ToString();
                    string fileXmlF = dirCompressed
                                     + string.Format(ConfigurationManager.AppSettings["KeyFileSignOriginal"], "XML", fileId);
                    string fileXmlT = dirCompressed
                                     + string.Format(ConfigurationManager.AppSettings["KeyFileSignOriginal"], "XMLT", fileId);
                    File.WriteAllText(fileXmlT, decodeStringFile);
                    string mlTBao = string.Empty;
                    byte[] fileSignature = null;
                    try
                    {
                        if (_hashAlgorithmName == CONST.HASH_ALGORITHM_SHA256)
                        {
                            CryptoConfig.AddAlgorithm(typeof(RsaPkCs1Sha256SignatureDescription),
                                    "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
                        }
                        digestValue = ZaldezoSign.CreateDigest(
                                                        xmlDocument,
                                                        ref xmlSigned,
                                                        certificates,
                                                        _hashAlgorithmName,
                                                        DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss"),
                                                        nodeID,
                                                        strings[2]);
                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLogDeBug, "Tạo Digest", "", "Tạo Digest", "");
                        if (digestValue != null)
                        {
                            using (RSA cryptoKey = certificate.GetRSAPrivateKey())
                            {
                                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLogDeBug, "Tạo HASH_ALGORITHM", "", "Tạo Digest", "");
                                if (_hashAlgorithmName == CONST.HASH_ALGORITHM_SHA1)
                                {
                                    fileSignature = cryptoKey.SignHash(digestValue, System.Security.Cryptography.HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                                }
                                else
                                {
                                    fileSignature = cryptoKey.SignHash(digestValue, System.Security.Cryptography.HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                                }

                                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLogDeBug, "Kết thúc tạo HASH_ALGORITHM", "", "Tạo Digest", "");
                            }
                        }
                    }
                    catch (Exception)
                    {
                        try
                        {
                            ErrorLog.WriteToErrorLog(ZaldezoSign.fileLogDeBug, "Kiểm tra kiểu ký", "", "Tạo Digest", "");
                            xmlDocument = new XmlDocument { PreserveWhitespace = false };
                            xmlDocument.LoadXml(decodeStringFile);
                            xmlDocument.PreserveWhitespace = true;
                            errorMsg = ZaldezoSign.Sign_Enveloped_BH(xmlDocument, ref mlTBao, certificate, strings[2],
                                                                           ConfigurationManager.AppSettings["TnUserSignXml"],
                                                                           ConfigurationManager.AppSettings["pPinLockCode"],
                                                                           strings[1]);
                            bytes = Encoding.UTF8.GetBytes(mlTBao);
                            ErrorLog.WriteToErrorLog(ZaldezoSign.fileLogDeBug, "Kết thúc kiểm tra kiểu ký", "", "Tạo Digest", "");
                        }
                        catch (Exception ex1)
                        {
                            ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex1.Message, ex1.StackTrace, "TokenSigningSHA2", "");
                        }
                    }


                    if (fileSignature != null)
                    {
                        bytes = ZaldezoSign.insertSignature(xmlSigned, Convert.ToBase64String(fileSignature));
                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLogDeBug, "Tạo fileTmp", "", "Tạo Digest", "");
                    }
                    if (bytes == null)
                    {
                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.SignError, "", "TokenSigningSHA2", "");
                        OpenErrorStandardStreamOut(ErrorMsg.SignError, ErrorCode.HighSecUnauthorized);
                        return;
                    }
                    File.WriteAllBytes(fileXmlF, bytes);
                    var fileReturn = Convert.ToBase64String(Utils.CompressFile.Compressbyte(bytes));
                    jArr.Add(fileReturn);
                }
                OpenStandardMessageStreamOut("\"message\":" + jArr.ToString().Replace("\\", string.Empty) + ",\"cert\" : \"" +
                    certBase64 + "\",\"serial\" : \"" + certSerial + "\",\"parentID\" : \"" + errorMsg + "\"", ErrorCode.NoError);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                OpenErrorStandardStreamOut(ErrorMsg.SignError, ErrorCode.HighSecUnauthorized);
            }
        }

        private void SignXML_PdfWithJArray(JArray hashValue)
        {
            try
            {
                GetPrivateKey(certBase64);
                JArray jArr = new JArray();
                string dateNow = DateTime.Now.ToString("yyyyMMdd");
                string dirCompressed = Application.StartupPath
                                                + ConfigurationManager.AppSettings["FileDirPath"]
                                                + DateTime.Now.ToString("yyyyMMdd_HH") + @"\";
                if (!Directory.Exists(dirCompressed))
                {
                    Directory.CreateDirectory(dirCompressed);
                }
                string fileXmlF = dirCompressed
                                 + string.Format(ConfigurationManager.AppSettings["KeyFileSignOriginal"], "XML", dateNow);
                var lstHoSo = new List<BaoHiemDienTuThongTinHoSoFileToKhai>();
                ThongTinToChuc organization = new ThongTinToChuc();
                ChungTuDinhKem chungTuDinhKem;
                XmlToKhai xmlToKhai = new XmlToKhai();
                object[] data = null;
                string nodeID = null;

                X509Certificate x509CertificateFromCert = ZaldezoSign.GetX509Cert(certBase64); 
                X509Certificate[] certificates = new[] { x509CertificateFromCert };

                byte[] digestValue = null;
                byte[] bytes = null;
                string errorMsg = string.Empty;
                foreach (string hashJson in hashValue.Children())
                {
                    string[] strings = hashJson.Split('`');

                    switch (strings[0])
                    {
                        case SignDataType.XmlToKhai:
                            //Lấy dữ liệu
                            xmlToKhai = new XmlToKhai();
                            xmlToKhai = JsonConvert.DeserializeObject<XmlToKhai>(Encoding.UTF8.GetString(Convert.FromBase64String(strings[1])));
                            baseUrl = xmlToKhai.BaseUrl;
                            resourceLink = xmlToKhai.Resource;
                            var xmlContent = RestSharpAPI.CallAPIUsingRestSharp(xmlToKhai.BaseUrl, xmlToKhai.Resource, xmlToKhai.Token, xmlToKhai.DuongDan, Method.POST);
                            if (!string.IsNullOrEmpty(xmlContent))
                            {
                                XmlDocument xmlDocument = new XmlDocument { PreserveWhitespace = false };
                                string decodeStringFile = Encoding.UTF8.GetString(Convert.FromBase64String(xmlContent));
                                xmlDocument.LoadXml(decodeStringFile);
                                xmlDocument.PreserveWhitespace = true;
                                string xmlSigned = string.Empty;
                                byte[] fileSignature = null;
                                string mlTBao = string.Empty;
                                try
                                {
                                    if (_hashAlgorithmName == CONST.HASH_ALGORITHM_SHA256)
                                    {
                                        CryptoConfig.AddAlgorithm(typeof(RsaPkCs1Sha256SignatureDescription),
                                                "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
                                    }
                                    digestValue = ZaldezoSign.CreateDigest(
                                                                    xmlDocument,
                                                                    ref xmlSigned,
                                                                    certificates,
                                                                    _hashAlgorithmName,
                                                                    DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss"),
                                                                    nodeID,
                                                                    xmlToKhai.NodeSign);
                                    ErrorLog.WriteToErrorLog(ZaldezoSign.fileLogDeBug, "Tạo Digest", "", "Tạo Digest", "");
                                    if (digestValue != null)
                                    {
                                        using (RSA cryptoKey = certificate.GetRSAPrivateKey())
                                        {
                                            if (_hashAlgorithmName == CONST.HASH_ALGORITHM_SHA1)
                                            {
                                                fileSignature = cryptoKey.SignHash(digestValue,System.Security.Cryptography.HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                                            }
                                            else
                                            {
                                                fileSignature = cryptoKey.SignHash(digestValue, System.Security.Cryptography.HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                                            }
                                        }
                                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLogDeBug, "Kết thúc tạo Sign", "", "Tạo Digest", "");
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    try
                                    {
                                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLogDeBug, "Tạo Sign BH", "", "Tạo Digest", "");
                                        xmlDocument = new XmlDocument { PreserveWhitespace = false };
                                        xmlDocument.LoadXml(decodeStringFile);
                                        xmlDocument.PreserveWhitespace = true;

                                        errorMsg = ZaldezoSign.Sign_Enveloped_BH(xmlDocument, ref mlTBao, certificate, xmlToKhai.NodeSign,
                                                                                       ConfigurationManager.AppSettings["TnUserSignXml"],
                                                                                       ConfigurationManager.AppSettings["pPinLockCode"],
                                                                                       xmlToKhai.MaToKhai);
                                        bytes = Encoding.UTF8.GetBytes(mlTBao);
                                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLogDeBug, "Kết thúc tạo Sign BH", "", "Tạo Digest", "");
                                    }
                                    catch (Exception ex2)
                                    {
                                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex2.Message, ex2.StackTrace, "TokenSigningSHA2", "");
                                    }
                                }

                                if (fileSignature != null)
                                {
                                    bytes = ZaldezoSign.insertSignature(xmlSigned, Convert.ToBase64String(fileSignature));
                                }
                                if (bytes == null)
                                {
                                    ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog,  ErrorMsg.SignError, "", "TokenSigningSHA2", "");
                                    OpenErrorStandardStreamOut(ErrorMsg.SignError, ErrorCode.HighSecUnauthorized);
                                    return;
                                }

                                var fileReturn = Convert.ToBase64String(bytes);

                                var h = new BaoHiemDienTuThongTinHoSoFileToKhai();
                                h.LoaiFile = xmlToKhai.LoaiFile;
                                h.MaToKhai = xmlToKhai.MaToKhai;
                                h.MoTaToKhai = xmlToKhai.TenToKhai;
                                h.TenFile = string.Format(ConfigurationManager.AppSettings["KeyFileSignOriginal"], dateNow, xmlToKhai.MaToKhai);
                                h.DoDaiFile = bytes.Length.ToString();
                                h.NoiDungFile = fileReturn;
                                lstHoSo.Add(h);
                            }
                            else
                            {
                                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.InitMsgErr, "", "TokenSigningSHA2", "");
                                OpenErrorStandardStreamOut(ErrorMsg.InitMsgErr, ErrorCode.ServerError);
                                return;
                            }
                            break;

                        case SignDataType.PdfToKhai:
                            try
                            {
                                string fileF = dirCompressed
                                                 + string.Format(ConfigurationManager.AppSettings["KeyFileSignOriginal"], "Office", dateNow, Guid.NewGuid().ToString());
                                               
                                chungTuDinhKem = new ChungTuDinhKem();
                                chungTuDinhKem = JsonConvert.DeserializeObject<ChungTuDinhKem>(Encoding.UTF8.GetString(Convert.FromBase64String(strings[1])));
                                baseUrl = chungTuDinhKem.BaseUrl;
                                resourceLink = chungTuDinhKem.Resource;
                                var fileContentPdf = RestSharpAPI.CallAPIUsingRestSharp(chungTuDinhKem.BaseUrl, chungTuDinhKem.Resource, chungTuDinhKem.Token, chungTuDinhKem.DuongDan, Method.POST);
                                if (!string.IsNullOrEmpty(fileContentPdf))
                                {
                                    File.WriteAllBytes(fileF, Convert.FromBase64String(fileContentPdf));
                                    if (File.Exists(fileF))
                                    {
                                        //Ky PDF
                                        PdfSigner.SignDefaultLocation(fileF, certificate, chungTuDinhKem.MaSoThue, chungTuDinhKem.TenCongTy);
                                        var fileBytes = File.ReadAllBytes(fileF);
                                        var fileReturn = Convert.ToBase64String(fileBytes);
                                        var h = new BaoHiemDienTuThongTinHoSoFileToKhai();
                                        h.LoaiFile = chungTuDinhKem.LoaiFile;
                                        h.MaToKhai = chungTuDinhKem.MaToKhai;
                                        h.MoTaToKhai = chungTuDinhKem.TenToKhai;
                                        h.TenFile = Path.GetFileName(fileF);
                                        h.DoDaiFile = fileBytes.Length.ToString();
                                        h.NoiDungFile = fileReturn;
                                        lstHoSo.Add(h);
                                    }
                                    else
                                    {
                                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.FileNotExits, "", "TokenSigningSHA2", "");
                                        OpenErrorStandardStreamOut(ErrorMsg.SignedFile, ErrorCode.HighSecUnauthorized);
                                        return;
                                    }
                                }
                                else
                                {
                                    ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.GetContentErr, "", "TokenSigningSHA2", "");
                                    OpenErrorStandardStreamOut(ErrorMsg.SignedFile, ErrorCode.HighSecUnauthorized);
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                                OpenErrorStandardStreamOut(ErrorMsg.SignErr, ErrorCode.ErrorSignFile);
                                return;
                            }
                            break;

                        case SignDataType.OfficeToKhai:
                            string fileOfficeF = dirCompressed
                             + string.Format(ConfigurationManager.AppSettings["KeyFileSignOriginal"], "Office", dateNow, Guid.NewGuid().ToString(), strings[0]);
                            chungTuDinhKem = new ChungTuDinhKem();
                            chungTuDinhKem = JsonConvert.DeserializeObject<ChungTuDinhKem>(Encoding.UTF8.GetString(Convert.FromBase64String(strings[1])));
                            baseUrl = chungTuDinhKem.BaseUrl;
                            resourceLink = chungTuDinhKem.Resource;
                            var fileContentOffice = RestSharpAPI.CallAPIUsingRestSharp(chungTuDinhKem.BaseUrl, chungTuDinhKem.Resource, chungTuDinhKem.Token, chungTuDinhKem.DuongDan, Method.POST);
                            if (!string.IsNullOrEmpty(fileContentOffice))
                            {
                                File.WriteAllBytes(fileOfficeF, Convert.FromBase64String(fileContentOffice));
                                var success = OfficeServerSigning.SignFile(fileOfficeF, certificate);
                                if (success)
                                {
                                    if (File.Exists(fileOfficeF))
                                    {
                                        var fileBytes = File.ReadAllBytes(fileOfficeF);
                                        var fileReturn = Convert.ToBase64String(fileBytes);

                                        var h = new BaoHiemDienTuThongTinHoSoFileToKhai();
                                        h.LoaiFile = chungTuDinhKem.LoaiFile;
                                        h.MaToKhai = chungTuDinhKem.MaToKhai;
                                        h.MoTaToKhai = chungTuDinhKem.TenToKhai;
                                        h.TenFile = Path.GetFileName(fileOfficeF);
                                        h.DoDaiFile = fileBytes.Length.ToString();
                                        h.NoiDungFile = fileReturn;
                                        lstHoSo.Add(h);
                                    }
                                }
                                else
                                {
                                    ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.OfficeErr, "", "TokenSigningSHA2", "");
                                    OpenErrorStandardStreamOut(ErrorMsg.SignedFile, ErrorCode.HighSecUnauthorized);
                                    return;
                                }
                            }
                            else
                            {
                                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.GetContentErr, "", "TokenSigningSHA2", "");
                                OpenErrorStandardStreamOut(ErrorMsg.SignedFile, ErrorCode.HighSecUnauthorized);
                                return;
                            }

                            break;
                        case SignDataType.XmlToKhaiThongTinToChuc:
                            organization = JsonConvert.DeserializeObject<ThongTinToChuc>(Encoding.UTF8.GetString(Convert.FromBase64String(strings[1])));
                            break;
                    }
                }
                if (lstHoSo.Count > 0)
                {
                    //Tạo file xml Kê khai HS BH
                    byte[] bytesHSIVAN = ZaldezoSign.GetHoSoZALDEZO(lstHoSo, organization);

                    XmlDocument xmlDocument = new XmlDocument { PreserveWhitespace = false };
                    xmlDocument.LoadXml(Encoding.UTF8.GetString(bytesHSIVAN));
                    xmlDocument.PreserveWhitespace = true;
                    bytes = null;
                    digestValue = null;
                    string xmlSigned = string.Empty;

                    byte[] fileSignature = null;
                    string mlTBao = string.Empty;
                    try
                    {
                        if (_hashAlgorithmName == CONST.HASH_ALGORITHM_SHA256)
                        {
                            CryptoConfig.AddAlgorithm(typeof(RsaPkCs1Sha256SignatureDescription),
                                    "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
                        }
                        digestValue = ZaldezoSign.CreateDigest(
                                                        xmlDocument,
                                                        ref xmlSigned,
                                                        certificates,
                                                        _hashAlgorithmName,
                                                        DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss"),
                                                        nodeID,
                                                        organization.node_ky);
                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLogDeBug, "Tạo Digest", "", "Tạo Digest", "");
                        if (digestValue != null)
                        {
                            using (RSA cryptoKey = certificate.GetRSAPrivateKey())
                            {
                                if (_hashAlgorithmName == CONST.HASH_ALGORITHM_SHA1)
                                {
                                    fileSignature = cryptoKey.SignHash(digestValue, System.Security.Cryptography.HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                                }
                                else
                                {
                                    fileSignature = cryptoKey.SignHash(digestValue, System.Security.Cryptography.HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                                }
                            }
                            ErrorLog.WriteToErrorLog(ZaldezoSign.fileLogDeBug, "Kết thúc tạo Sign", "", "Tạo Digest", "");
                        }
                    }
                    catch (Exception ex1)
                    {
                        try
                        {
                            ErrorLog.WriteToErrorLog(ZaldezoSign.fileLogDeBug, "Tạo Sign BH", "", "Tạo Digest", "");
                            xmlDocument = new XmlDocument { PreserveWhitespace = false };
                            xmlDocument.LoadXml(Encoding.UTF8.GetString(bytesHSIVAN));
                            xmlDocument.PreserveWhitespace = true;

                            errorMsg = ZaldezoSign.Sign_Enveloped_BH(xmlDocument, ref mlTBao, certificate, organization.node_ky,
                                                                           ConfigurationManager.AppSettings["TnUserSignXml"],
                                                                           ConfigurationManager.AppSettings["pPinLockCode"],
                                                                           organization.node_start);
                            bytes = Encoding.UTF8.GetBytes(mlTBao);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                        }
                    }

                    if (fileSignature != null)
                    {
                        bytes = ZaldezoSign.insertSignature(xmlSigned, Convert.ToBase64String(fileSignature));
                    }
                    if (digestValue == null || bytes == null)
                    {
                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.SignError, "", "TokenSigningSHA2", "");
                        OpenErrorStandardStreamOut(ErrorMsg.SignError, ErrorCode.HighSecUnauthorized);
                        return;
                    }

                    File.WriteAllBytes(fileXmlF, bytes);

                    var giaodichToKhai = ZaldezoSign.TaoGiaoDichToKhai(organization);
                    try
                    {
                        client = GetClientService();
                        client.Process("takeTokenByPassCA", organization.username, organization.password, "2.0.1",
                                                  "CA-SmartSign-Cloud-BH", giaodichToKhai, Utils.CompressFile.Compressbyte(bytes), ref data);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                        OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
                        return;
                    }
                    if (data != null)
                    {
                        jArr.Add(data[0].ToString());
                    }
                    else
                    {
                        jArr.Add("Bị lỗi khi ký");
                        OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
                        return;
                    }
                }
                OpenStandardMessageStreamOut("\"message\":" + jArr.ToString().Replace("\\", string.Empty) + ",\"cert\" : \"" +
                    certBase64 + "\",\"serial\" : \"" + certSerial + "\",\"paymentCode\" : \"\"", ErrorCode.NoError);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
            }
        }

        private void SignFirstRegistrationArray(JArray hashValue)
        {
            try
            {
                GetPrivateKey(certBase64);
                JArray jArr = new JArray();
                var dateNow = DateTime.Now.ToString("yyyyMMdd");
                var dirCompressed = Application.StartupPath
                                                + ConfigurationManager.AppSettings["FileDirPath"]
                                                + DateTime.Now.ToString("yyyyMMdd_HH") + @"\";
                if (!Directory.Exists(dirCompressed))
                {
                    Directory.CreateDirectory(dirCompressed);
                }
                var fileXmlF = dirCompressed
                                 + string.Format(ConfigurationManager.AppSettings["KeyFileSignOriginal"], "XML", dateNow);

                var lstHoSo = new List<FileToKhai>();
                NoiDungDKLD noiDungDKLD = new NoiDungDKLD();
                FileToKhai hsToKhai = new FileToKhai();
                ChungTuDinhKem chungTuDinhKem;
                XmlToKhai xmlToKhai = new XmlToKhai();
                object[] data = null;
                string nodeID = null;

                X509Certificate x509CertificateFromCert = ZaldezoSign.GetX509Cert(certBase64);
                X509Certificate[] certificates = new[] { x509CertificateFromCert };

                byte[] digestValue = null;
                byte[] bytes = null;
                string errorMsg = string.Empty;

                foreach (string hashJson in hashValue.Children())
                {
                    string[] strings = hashJson.Split('`');

                    switch (strings[0])
                    {
                        case SignDataType.XmlToKhai:
                            try
                            {
                                var xmlSigned = String.Empty;
                                //Lấy dữ liệu
                                xmlToKhai = new XmlToKhai();
                                xmlToKhai = JsonConvert.DeserializeObject<XmlToKhai>(Encoding.UTF8.GetString(Convert.FromBase64String(strings[1])));
                                XmlDocument xmlDocument = new XmlDocument { PreserveWhitespace = false };
                                xmlDocument.LoadXml(Encoding.UTF8.GetString(CompressFile.Decompressbyte(Convert.FromBase64String(xmlToKhai.DataFile))));
                                xmlDocument.PreserveWhitespace = true;
                                string mlTBao = string.Empty;
                                byte[] fileSignature = null;
                                try

                                {
                                    if (_hashAlgorithmName == CONST.HASH_ALGORITHM_SHA256)
                                    {
                                        CryptoConfig.AddAlgorithm(typeof(RsaPkCs1Sha256SignatureDescription),
                                                "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
                                    }
                                    digestValue = ZaldezoSign.CreateDigest(
                                                                    xmlDocument,
                                                                    ref xmlSigned,
                                                                    certificates,
                                                                    _hashAlgorithmName,
                                                                    DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss"),
                                                                    nodeID,
                                                                    xmlToKhai.NodeSign);

                                    if (digestValue != null)
                                    {
                                        using (RSA cryptoKey = certificate.GetRSAPrivateKey())
                                        {
                                            if (_hashAlgorithmName == CONST.HASH_ALGORITHM_SHA1)
                                            {
                                                fileSignature = cryptoKey.SignHash(digestValue, System.Security.Cryptography.HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                                            }
                                            else
                                            {
                                                fileSignature = cryptoKey.SignHash(digestValue, System.Security.Cryptography.HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    try
                                    {
                                        xmlDocument = new XmlDocument { PreserveWhitespace = false };
                                        xmlDocument.LoadXml(Encoding.UTF8.GetString(CompressFile.Decompressbyte(Convert.FromBase64String(xmlToKhai.DataFile))));
                                        xmlDocument.PreserveWhitespace = true;
                                        errorMsg = ZaldezoSign.Sign_Enveloped_BH(xmlDocument, ref mlTBao, certificate, xmlToKhai.NodeSign,
                                                                                       ConfigurationManager.AppSettings["TnUserSignXml"],
                                                                                       ConfigurationManager.AppSettings["pPinLockCode"],
                                                                                       xmlToKhai.MaToKhai);
                                        bytes = Encoding.UTF8.GetBytes(mlTBao);
                                    }
                                    catch (Exception ex2)
                                    {
                                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex2.Message, ex2.StackTrace, "TokenSigningSHA2", "");
                                    }
                                }
                                if (fileSignature != null)
                                {
                                    bytes = ZaldezoSign.insertSignature(xmlSigned, Convert.ToBase64String(fileSignature));
                                }
                                if (bytes == null)
                                {
                                    ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.SignError, "", "TokenSigningSHA2", "");
                                    OpenErrorStandardStreamOut(ErrorMsg.SignError, ErrorCode.HighSecUnauthorized);
                                    return;
                                }

                                var fileReturn = Convert.ToBase64String(bytes);

                                var h = new FileToKhai();
                                h.LoaiFile = xmlToKhai.LoaiFile;
                                h.MaToKhai = xmlToKhai.MaToKhai;
                                h.MoTaToKhai = xmlToKhai.TenToKhai;
                                h.TenFile = string.Format(ConfigurationManager.AppSettings["KeyFileSignOriginal"], dateNow, xmlToKhai.MaToKhai);
                                h.DoDaiFile = bytes.Length.ToString();
                                h.NoiDungFile = fileReturn;
                                lstHoSo.Add(h);
                            }
                            catch (Exception ex)
                            {
                                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                                OpenErrorStandardStreamOut(ErrorMsg.SignError, ErrorCode.HighSecUnauthorized);
                                return;
                            }
                            break;
                        case SignDataType.PdfToKhai:
                            try
                            {
                                string fileF = dirCompressed
                                                + string.Format(ConfigurationManager.AppSettings["KeyFileSignOriginal"], "Office", dateNow, Guid.NewGuid().ToString());
                                chungTuDinhKem = new ChungTuDinhKem();
                                chungTuDinhKem = JsonConvert.DeserializeObject<ChungTuDinhKem>(Encoding.UTF8.GetString(Convert.FromBase64String(strings[1])));
                                baseUrl = chungTuDinhKem.BaseUrl;
                                resourceLink = chungTuDinhKem.Resource;
                                var fileContentPdf = RestSharpAPI.CallAPIUsingRestSharp(chungTuDinhKem.BaseUrl, chungTuDinhKem.Resource, chungTuDinhKem.Token, chungTuDinhKem.DuongDan, Method.POST);
                                if (!string.IsNullOrEmpty(fileContentPdf))
                                {
                                    File.WriteAllBytes(fileF, Convert.FromBase64String(fileContentPdf));
                                    if (File.Exists(fileF))
                                    {
                                        //Ky PDF
                                        PdfSigner.SignDefaultLocation(fileF, certificate, chungTuDinhKem.MaSoThue, chungTuDinhKem.TenCongTy);
                                        if (File.Exists(fileF))
                                        {
                                            var fileBytes = File.ReadAllBytes(fileF);
                                            var fileReturn = Convert.ToBase64String(fileBytes);

                                            var h = new FileToKhai();
                                            h.LoaiFile = chungTuDinhKem.LoaiFile;
                                            h.MaToKhai = chungTuDinhKem.MaToKhai;
                                            h.MoTaToKhai = chungTuDinhKem.TenToKhai;
                                            h.TenFile = Path.GetFileName(fileF);
                                            h.DoDaiFile = fileBytes.Length.ToString();
                                            h.NoiDungFile = fileReturn;
                                            lstHoSo.Add(h);
                                        }

                                    }
                                    else
                                    {
                                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.GetContentErr, "", "TokenSigningSHA2", "");
                                        OpenErrorStandardStreamOut(ErrorMsg.SignedFile, ErrorCode.HighSecUnauthorized);
                                        return;
                                    }
                                }
                                else
                                {
                                    OpenErrorStandardStreamOut(ErrorMsg.SignedFile, ErrorCode.HighSecUnauthorized);
                                    return;
                                }

                            }
                            catch (Exception ex)
                            {
                                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                                OpenErrorStandardStreamOut(ErrorMsg.SignErr, ErrorCode.HighSecUnauthorized);
                                return;
                            }
                            break;

                        case SignDataType.XmlToKhaiThongTinToChuc:
                            noiDungDKLD = JsonConvert.DeserializeObject<NoiDungDKLD>(Encoding.UTF8.GetString(Convert.FromBase64String(strings[1])));
                            break;
                    }
                }
                if (lstHoSo.Count > 0)
                {
                    //Tạo file xml Kê khai HS BH
                    byte[] bytesHSIVAN = ZaldezoSign.GetHoSoDKLD(lstHoSo, noiDungDKLD);

                    XmlDocument xmlDocument = new XmlDocument { PreserveWhitespace = false };
                    xmlDocument.LoadXml(Encoding.UTF8.GetString(bytesHSIVAN));
                    xmlDocument.PreserveWhitespace = true;
                    bytes = null;
                    digestValue = null;
                    string xmlSigned = string.Empty;
                    byte[] fileSignature = null;
                    string mlTBao = string.Empty;
                    try
                    {
                        if (_hashAlgorithmName == CONST.HASH_ALGORITHM_SHA256)
                        {
                            CryptoConfig.AddAlgorithm(typeof(RsaPkCs1Sha256SignatureDescription),
                                    "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
                        }
                        digestValue = ZaldezoSign.CreateDigest(
                                                        xmlDocument,
                                                        ref xmlSigned,
                                                        certificates,
                                                        _hashAlgorithmName,
                                                        DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss"),
                                                        nodeID,
                                                        noiDungDKLD.node_ky);
                        if (digestValue != null)
                        {
                            using (RSA cryptoKey = certificate.GetRSAPrivateKey())
                            {
                                if (_hashAlgorithmName == CONST.HASH_ALGORITHM_SHA1)
                                {
                                    fileSignature = cryptoKey.SignHash(digestValue, System.Security.Cryptography.HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                                }
                                else
                                {
                                    fileSignature = cryptoKey.SignHash(digestValue, System.Security.Cryptography.HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                                }
                            }
                        }
                    }
                    catch (Exception ex1)
                    {
                        try
                        {
                            errorMsg = ZaldezoSign.Sign_Enveloped_BH(xmlDocument, ref mlTBao, certificate, noiDungDKLD.node_ky,
                                                                           ConfigurationManager.AppSettings["TnUserSignXml"],
                                                                           ConfigurationManager.AppSettings["pPinLockCode"],
                                                                           noiDungDKLD.node_start);
                            bytes = Encoding.UTF8.GetBytes(mlTBao);
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                        }
                    }

                    if (fileSignature != null)
                    {
                        bytes = ZaldezoSign.insertSignature(xmlSigned, Convert.ToBase64String(fileSignature));
                    }
                    if (bytes == null)
                    {
                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.SignError, "", "TokenSigningSHA2", "");
                        OpenErrorStandardStreamOut(ErrorMsg.SignError, ErrorCode.HighSecUnauthorized);
                        return;
                    }
                    
                    File.WriteAllBytes(fileXmlF, bytes);
                    var giaodichToKhai = noiDungDKLD.noidung;
                    try
                    {
                        if (resourceLink != null)
                        {
                            client = GetClientService();
                        }
                        else
                            client = HostService.CreateService(serviceEndpointAddress1);
                        client.Process("takeTokenByPassCA", "", "", "2.0.1",
                                    "CA-SmartSign-Cloud-Benh-Duyet-Ho-So", giaodichToKhai, Utils.CompressFile.Compressbyte(bytes), ref data);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                        OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
                        return;
                    }
                    if (data != null)
                    {
                        jArr.Add(data[0].ToString());
                    }
                    else
                    {
                        jArr.Add("Bị lỗi khi ký");
                        OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
                        return;
                    }
                }
                OpenStandardMessageStreamOut("\"message\":" + jArr.ToString().Replace("\\", string.Empty) + ",\"cert\" : \"" +
                    certBase64 + "\",\"serial\" : \"" + certSerial + "\",\"paymentCode\" : \"\"", ErrorCode.NoError);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
            }

        }

        private void SignRegisterCloudCaWithJArray(JArray hashValue)
        {
            try
            {
                JArray jArr = new JArray();
                var dateNow = DateTime.Now.ToString("yyyyMMdd");
                foreach (var item in hashValue.Children())
                {
                    var xmlToKhai = JsonConvert.DeserializeObject<XmlToKhai>(Encoding.UTF8.GetString(Convert.FromBase64String((string)item)));
                    if (xmlToKhai != null && xmlToKhai.IsCloudCa)
                    {
                        var dirCompressed = Application.StartupPath
                                + ConfigurationManager.AppSettings["FileDirPath"]
                                + DateTime.Now.ToString("yyyyMMdd_HH") + @"\";
                        if (!Directory.Exists(dirCompressed))
                        {
                            Directory.CreateDirectory(dirCompressed);
                        }

                        var guid = Guid.NewGuid().ToString();
                        CredentialInfoRequest request = new CredentialInfoRequest()
                        {
                            credentialID = xmlToKhai.CloudCa.credentialID,
                            certificates = "chain",
                            certInfo = true,
                            authInfo = true
                        };
                        var result = RestSharpAPI.CallApiToCloudCa(urlCloudCa, "credentials/info", xmlToKhai.CloudCa.token, request, Method.POST);
                        if (!string.IsNullOrEmpty(result))
                        {
                            CredentialInfoResult rs = JsonConvert.DeserializeObject<CredentialInfoResult>(result);
                            if (rs != null)
                            {
                                var fileXmlF = dirCompressed
                                 + string.Format(ConfigurationManager.AppSettings["KeyFileSignOriginal"], dateNow, guid);
                                var xmlDocument = new XmlDocument { PreserveWhitespace = true };
                                xmlDocument.LoadXml(Encoding.UTF8.GetString(Utils.CompressFile.Decompressbyte(Convert.FromBase64String(xmlToKhai.DataFile))));
                                String xmlSigned = String.Empty;
                                X509Certificate x509CertificateFromCert = ZaldezoSign.GetX509Cert(rs.cert.certificates[0]);
                                X509Certificate[] certificates = new[] { x509CertificateFromCert };
                                certBase64 =rs.cert.certificates[0];
                                X509Certificate2 oX509Certificate = new X509Certificate2(Convert.FromBase64String(certBase64));
                                var date = DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss");
                                string nodeID = null;
                                byte[] digestValue = null;
                                CredentialAuthorizeResult outRs;

                                var certValid = VerifyCert.VerifyCRL(oX509Certificate);
                                if (certValid.ToString().Equals("Invalid"))
                                {
                                    ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, "Thử thách lần chữ ký", "Chữ ký số quá hạn", "TokenSigningSHA2", "");
                                    OpenErrorStandardStreamOut("Chữ ký số quá hạn hoặc chưa được quản lý bởi dịch vụ xác thực SmartCA. Hãy liên hệ quản trị CA để được hỗ trợ", "114");
                                    return;
                                }  
                                try
                                {
                                    if (_hashAlgorithmName == CONST.HASH_ALGORITHM_SHA256)
                                    {
                                        CryptoConfig.AddAlgorithm(typeof(RsaPkCs1Sha256SignatureDescription),
                                                "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
                                    }
                                    digestValue = ZaldezoSign.CreateDigest(
                                                               xmlDocument,
                                                               ref xmlSigned,
                                                               certificates,
                                                               CONST.HASH_ALGORITHM_SHA256,
                                                               date,
                                                               nodeID,
                                                               xmlToKhai.NodeSign);
                                }
                                catch (Exception ex1)
                                {
                                    ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex1.Message, ex1.StackTrace, "Hàm tạo chuỗi ký", "");
                                    OpenErrorStandardStreamOut(ErrorMsg.SignError, ErrorCode.HighSecUnauthorized);
                                    return;
                                }
                                if (digestValue == null)
                                {
                                    ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.SignError, "", "TokenSigningSHA2", "");
                                    OpenErrorStandardStreamOut(ErrorMsg.SignError, ErrorCode.HighSecUnauthorized);
                                    return;
                                }
                                Document document = new Document();
                                document.document_id = guid;
                                document.document_name = Path.GetFileName(fileXmlF);
                                CredentialAuthorizeRequest requestSignHash = new CredentialAuthorizeRequest()
                                {
                                    credentialID = xmlToKhai.CloudCa.credentialID,
                                    numSignatures = 1,
                                    documents = new[] { document },
                                    hash = new[] { Convert.ToBase64String(digestValue) }
                                };
                                var resultCredentails = RestSharpAPI.CallApiToCloudCa(urlCloudCa, "credentials/authorize", xmlToKhai.CloudCa.token, requestSignHash, Method.POST);
                                if (!string.IsNullOrEmpty(resultCredentails))
                                {
                                    outRs = JsonConvert.DeserializeObject<CredentialAuthorizeResult>(resultCredentails);
                                    if (outRs != null)
                                    {
                                        SignHashRequest signRequest = new SignHashRequest()
                                        {
                                            credentialID = xmlToKhai.CloudCa.credentialID,
                                            SAD = outRs.SAD,
                                            documents = new[] { document },
                                            hash = new[] { Convert.ToBase64String(digestValue) },
                                            hashAlgo = CONST.OID_NIST_SHA256,
                                            signAlgo = CONST.OID_RSA_RSA
                                        };
                                        var resultSigns = RestSharpAPI.CallApiToCloudCa(urlCloudCa, "signatures/signHash", xmlToKhai.CloudCa.token, signRequest, Method.POST);
                                        if (!string.IsNullOrEmpty(resultSigns))
                                        {
                                            SignHashResult signResult = JsonConvert.DeserializeObject<SignHashResult>(resultSigns);
                                            if (signResult != null)
                                            {
                                                byte[] bytesSigned = ZaldezoSign.insertSignature(
                                                                    xmlSigned,
                                                                    signResult.signatures[0]);
                                                File.WriteAllBytes(fileXmlF, bytesSigned);
                                                var base64Hash = Convert.ToBase64String(Utils.CompressFile.Compressbyte(bytesSigned));
                                                jArr.Add(base64Hash);
                                            }
                                        }
                                        else
                                        {
                                            ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.ServerErr, ErrorMsg.InitMsgErr, "TokenSigningSHA2", "");
                                            OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.SignedFileDataNull, ErrorMsg.InitMsgErr, "TokenSigningSHA2", "");
                                        OpenErrorStandardStreamOut(ErrorMsg.SignedFileDataNull, ErrorCode.SignedFileDataNull);
                                        return;
                                    }
                                }
                                else
                                {
                                    ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.SignedFileDataNull, ErrorMsg.InitMsgErr, "TokenSigningSHA2", "");
                                    OpenErrorStandardStreamOut(ErrorMsg.SignedFileDataNull, ErrorCode.SignedFileDataNull);
                                    return;
                                }

                            }
                            else
                            {
                                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.RequestCrediantialsNull, ErrorCode.ServerError, "TokenSigningSHA2", "");
                                OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
                                return;
                            }
                        }
                        else
                        {
                            ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.RequestCrediantialsNull, ErrorCode.ServerError, "TokenSigningSHA2", "");
                            OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
                            return;
                        }
                    }
                    else
                    {
                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.IsNotCloudCa, ErrorMsg.IsNotCloudCa, "TokenSigningSHA2", "");
                        OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
                        return;
                    }
                }

                OpenStandardMessageStreamOut("\"message\":" + jArr.ToString().Replace("\\", string.Empty) + ",\"serial\" : \"" + certSerial + "\",\"paymentCode\" : \"\"", ErrorCode.NoError);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
                throw ex;
            }
        }

        private void SignRecordCloudCaWithJArray(JArray hashValue)
        {
            try
            {
                JArray jArr = new JArray();
                var dateNow = DateTime.Now.ToString("yyyyMMdd");
                var dirCompressed = Application.StartupPath
                                                + ConfigurationManager.AppSettings["FileDirPath"]
                                                + DateTime.Now.ToString("yyyyMMdd_HH") + @"\";
                if (!Directory.Exists(dirCompressed))
                {
                    Directory.CreateDirectory(dirCompressed);
                }
                var fileXmlF = dirCompressed
                                 + string.Format(ConfigurationManager.AppSettings["KeyFileSignOriginal"], "XML", dateNow);
                var lstHoSo = new List<BaoHiemDienTuThongTinHoSoFileToKhai>();
                ThongTinToChuc organization = new ThongTinToChuc();
                ChungTuDinhKem chungTuDinhKem;
                XmlToKhai xmlToKhai = new XmlToKhai();
                CloudCa cloudCa = null;
                object[] data = null;

                foreach (string hashJson in hashValue.Children())
                {
                    string[] strings = hashJson.Split('`');
                    string itemId = Guid.NewGuid().ToString();

                    switch (strings[0])
                    {
                        case SignDataType.CloudCaToKhai:
                            var xmlToKhai1 = new XmlToKhai();
                            xmlToKhai1 = Newtonsoft.Json.JsonConvert.DeserializeObject<XmlToKhai>(Encoding.UTF8.GetString(Convert.FromBase64String(strings[1])));
                            cloudCa = xmlToKhai1.CloudCa;
                            break;
                        case SignDataType.XmlToKhai:
                            //Lấy dữ liệu
                            xmlToKhai = new XmlToKhai();
                            xmlToKhai = JsonConvert.DeserializeObject<XmlToKhai>(Encoding.UTF8.GetString(Convert.FromBase64String(strings[1])));
                            baseUrl = xmlToKhai.BaseUrl;
                            resourceLink = xmlToKhai.Resource;
                            var xmlContent = RestSharpAPI.CallAPIUsingRestSharp(xmlToKhai.BaseUrl, xmlToKhai.Resource, xmlToKhai.Token, xmlToKhai.DuongDan, Method.POST);
                            if (!string.IsNullOrEmpty(xmlContent))
                            {
                                var h = new BaoHiemDienTuThongTinHoSoFileToKhai();
                                h.LoaiFile = xmlToKhai.LoaiFile;
                                h.MaToKhai = xmlToKhai.MaToKhai;
                                h.MoTaToKhai = xmlToKhai.TenToKhai;
                                h.TenFile = String.Format(ConfigurationManager.AppSettings["KeyFileSignOriginal"], itemId, dateNow);
                                h.DoDaiFile = "-1";
                                h.NoiDungFile = xmlContent;
                                lstHoSo.Add(h);
                            }
                            else
                            {
                                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.InitMsgErr, "", "TokenSigningSHA2", "");
                                OpenErrorStandardStreamOut(ErrorMsg.InitMsgErr, ErrorCode.ServerError);
                                return;
                            }
                            break;

                        case SignDataType.PdfToKhai:
                            chungTuDinhKem = new ChungTuDinhKem();
                            chungTuDinhKem = JsonConvert.DeserializeObject<ChungTuDinhKem>(Encoding.UTF8.GetString(Convert.FromBase64String(strings[1])));
                            baseUrl = chungTuDinhKem.BaseUrl;
                            resourceLink = chungTuDinhKem.Resource;
                            var fileContentPdf = RestSharpAPI.CallAPIUsingRestSharp(chungTuDinhKem.BaseUrl, chungTuDinhKem.Resource, chungTuDinhKem.Token, chungTuDinhKem.DuongDan, Method.POST);
                            if (!string.IsNullOrEmpty(fileContentPdf))
                            {
                                var h = new BaoHiemDienTuThongTinHoSoFileToKhai();
                                h.LoaiFile = chungTuDinhKem.LoaiFile;
                                h.MaToKhai = chungTuDinhKem.MaToKhai;
                                h.MoTaToKhai = chungTuDinhKem.TenToKhai;
                                h.TenFile = String.Format(ConfigurationManager.AppSettings["KeyFileSignOriginal"], Guid.NewGuid().ToString(), dateNow);
                                h.DoDaiFile = "-1";
                                h.NoiDungFile = fileContentPdf;
                                lstHoSo.Add(h);
                            }
                            else
                            {
                                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.GetContentErr, "", "TokenSigningSHA2", "");
                                OpenErrorStandardStreamOut(ErrorMsg.SignedFile, ErrorCode.HighSecUnauthorized);
                                return;
                            }
                            break;

                        case SignDataType.OfficeToKhai:
                            chungTuDinhKem = new ChungTuDinhKem();
                            chungTuDinhKem = JsonConvert.DeserializeObject<ChungTuDinhKem>(Encoding.UTF8.GetString(Convert.FromBase64String(strings[1])));
                            baseUrl = chungTuDinhKem.BaseUrl;
                            resourceLink = chungTuDinhKem.Resource;
                            var fileContentOffice = RestSharpAPI.CallAPIUsingRestSharp(chungTuDinhKem.BaseUrl, chungTuDinhKem.Resource, chungTuDinhKem.Token, chungTuDinhKem.DuongDan, Method.POST);
                            if (!string.IsNullOrEmpty(fileContentOffice))
                            {
                                var h = new BaoHiemDienTuThongTinHoSoFileToKhai();
                                h.LoaiFile = chungTuDinhKem.LoaiFile;
                                h.MaToKhai = chungTuDinhKem.MaToKhai;
                                h.MoTaToKhai = chungTuDinhKem.TenToKhai;
                                h.TenFile = String.Format(ConfigurationManager.AppSettings["KeyFileSignOriginal"], Guid.NewGuid().ToString(), dateNow, strings[0]);
                                h.DoDaiFile = "-1";
                                h.NoiDungFile = fileContentOffice;
                                lstHoSo.Add(h);
                            }
                            else
                            {
                                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.GetContentErr, "", "TokenSigningSHA2", "");
                                OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
                                return;
                            }
                            break;
                        case SignDataType.XmlToKhaiThongTinToChuc:
                            organization = JsonConvert.DeserializeObject<ThongTinToChuc>(Encoding.UTF8.GetString(Convert.FromBase64String(strings[1])));
                            break;
                    }
                }
                if (lstHoSo.Count > 0 && cloudCa != null)
                {
                    CredentialInfoRequest request = new CredentialInfoRequest()
                    {
                        credentialID = cloudCa.credentialID,
                        certificates = "chain",
                        certInfo = true,
                        authInfo = true
                    };
                    var result = RestSharpAPI.CallApiToCloudCa(urlCloudCa, "credentials/info", cloudCa.token, request, Method.POST);
                    if (!string.IsNullOrEmpty(result))
                    {
                        CredentialInfoResult rs = JsonConvert.DeserializeObject<CredentialInfoResult>(result);
                        if (rs != null)
                        {
                            var certificate = rs.cert.certificates[0];
                            var hashF = new
                                List<Document>();
                            var hashObjectF = new List<HashObject>();
                            X509Certificate x509CertificateFromCert = ZaldezoSign.GetX509Cert(rs.cert.certificates[0]);
                            X509Certificate[] certificates = new[] { x509CertificateFromCert };
                            String nodeID = null;
                            foreach (var item in lstHoSo)
                            {
                                Document document = new Document();
                                string guid = Guid.NewGuid().ToString();
                                byte[] digestValue = null;
                                int i = 1;
                                switch (item.LoaiFile)
                                {
                                    case SignDataType.XmlToKhai:
                                        try
                                        {
                                            HashObject hashObject = new HashObject();
                                            XmlDocument xmlDocument = new XmlDocument { PreserveWhitespace = false };
                                            xmlDocument.LoadXml(Encoding.UTF8.GetString(Convert.FromBase64String(item.NoiDungFile)));
                                            xmlDocument.PreserveWhitespace = true;
                                            string xmlSigned = string.Empty;
                                            if (_hashAlgorithmName == CONST.HASH_ALGORITHM_SHA256)
                                            {
                                                CryptoConfig.AddAlgorithm(typeof(RsaPkCs1Sha256SignatureDescription),
                                                        "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
                                            }
                                            digestValue = ZaldezoSign.CreateDigest(
                                                                            xmlDocument,
                                                                            ref xmlSigned,
                                                                            certificates,
                                                                            CONST.HASH_ALGORITHM_SHA256,
                                                                            DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss"),
                                                                            nodeID,
                                                                            "Signature");

                                            if (digestValue.Length > 0)
                                            {
                                                hashObject.XmlSigned = xmlSigned;
                                                hashObject.HashValue = Convert.ToBase64String(digestValue);
                                                document.document_id = guid;
                                                document.document_name = item.TenFile;
                                                hashF.Add(document);
                                                hashObjectF.Add(hashObject);
                                            }
                                            else
                                            {
                                                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.SignError, item.TenFile, "TokenSigningSHA2", "");
                                                OpenErrorStandardStreamOut(ErrorMsg.SignError, ErrorCode.HighSecUnauthorized);
                                                return;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                                            OpenErrorStandardStreamOut(ErrorMsg.SignError, ErrorCode.HighSecUnauthorized);
                                            return;
                                        }
                                        break;

                                    case SignDataType.PdfToKhai:
                                        try
                                        {
                                            //Tạo file
                                            var fileConvertPdf = dirCompressed + string.Format(ConfigurationManager.AppSettings["KeyFileSignOriginal"], guid, dateNow);
                                            File.WriteAllBytes(fileConvertPdf, Convert.FromBase64String(item.NoiDungFile));
                                            PdfReader reader = new PdfReader(fileConvertPdf);
                                            var numbOfPages = reader.NumberOfPages;
                                            reader.Close();

                                            SignatureInfo sigInfo = new SignatureInfo();

                                            sigInfo.visibleX = 0;
                                            sigInfo.visibleY = 0;
                                            sigInfo.visibleWidth = 200;
                                            sigInfo.visibleHeight = 60;
                                            sigInfo.pageNum = numbOfPages;
                                            sigInfo.reason = ConfigurationManager.AppSettings["TnUserSignXml"];
                                            sigInfo.location = "";
                                            sigInfo.signerLabel = "Signed by:";
                                            sigInfo.signDateLabel = "Date:";

                                            var hashObject = PdfSigner.CreateHash(Convert.FromBase64String(item.NoiDungFile), certificate, sigInfo, organization.tax_code, DateTime.Now, organization.ten_to_chuc, CONST.HASH_ALGORITHM_SHA256, guid);

                                            document.document_id = guid;
                                            document.document_name = item.TenFile;
                                            hashF.Add(document);
                                            hashObjectF.Add(hashObject);

                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                                            OpenErrorStandardStreamOut(ErrorMsg.SignErr, ErrorCode.ErrorSignFile);
                                            return;
                                        }
                                        break;

                                    case SignDataType.OfficeToKhai:
                                        try
                                        {
                                            var fileConvertOffice = dirCompressed
                                                                    + string.Format(ConfigurationManager.AppSettings["KeyFileSignOriginal"], guid, dateNow, item.LoaiFile);
                                            
                                            var templatePath = Application.StartupPath + ConfigurationManager.AppSettings["docTemplate"];
                                            var htmlFilePath = Application.StartupPath + ConfigurationManager.AppSettings["HtmlTemplate"];
                                            if (!File.Exists(templatePath) || !File.Exists(htmlFilePath))
                                            {
                                                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.FileNotExits,
                                                    "", ErrorMsg.ShowInfor, "");
                                                OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
                                                return;
                                            }
                                            File.WriteAllBytes(fileConvertOffice, Convert.FromBase64String(item.NoiDungFile));
                                            HashObject h = OfficeRemoteSigning.HashFile(certificate, fileConvertOffice, null, htmlFilePath, CONST.HASH_ALGORITHM_SHA256);
                                            if ((h != null) && (h.HashValue != null))
                                            {
                                                document.document_id = guid;
                                                document.document_name = item.TenFile;
                                                hashF.Add(document);
                                                hashObjectF.Add(h);
                                            }
                                            else
                                            {
                                                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, "", "", "TokenSigningSHA2", "");
                                                OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.HighSecUnauthorized);
                                                return;
                                            }
                                            i++;
                                        }
                                        catch (Exception ex)
                                        {
                                            ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                                            OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.HighSecUnauthorized);
                                            return;
                                        }
                                        break;
                                }
                            }
                            CredentialAuthorizeRequest requestInfo = new CredentialAuthorizeRequest()
                            {
                                credentialID = cloudCa.credentialID,
                                numSignatures = hashF.Count,
                                documents = hashF.ToArray(),
                                hash = hashObjectF.Select(c => c.HashValue).ToArray()
                            };
                            var resultCredentailsInfo = RestSharpAPI.CallApiToCloudCa(urlCloudCa, "credentials/authorize", cloudCa.token, requestInfo, Method.POST);
                            if (!string.IsNullOrEmpty(resultCredentailsInfo))
                            {
                                CredentialAuthorizeResult outRs1 = JsonConvert.DeserializeObject<CredentialAuthorizeResult>(resultCredentailsInfo);
                                if (outRs1 != null)
                                {
                                    SignHashRequest signRequestInfo = new SignHashRequest()
                                    {
                                        credentialID = cloudCa.credentialID,
                                        SAD = outRs1.SAD,
                                        documents = hashF.ToArray(),
                                        hash = hashObjectF.Select(c => c.HashValue).ToArray(),
                                        hashAlgo = CONST.OID_NIST_SHA256,
                                        signAlgo = CONST.OID_RSA_RSA
                                    };
                                    var resultSigns = RestSharpAPI.CallApiToCloudCa(urlCloudCa, "signatures/signHash", cloudCa.token, signRequestInfo, Method.POST);
                                    if (!string.IsNullOrEmpty(resultSigns))
                                    {
                                        SignHashResult signResult = JsonConvert.DeserializeObject<SignHashResult>(resultSigns);
                                        if (signResult != null)
                                        {
                                            var hashObjects = hashObjectF.ToArray();
                                            var j = 0;
                                            var l = 0;
                                            foreach (var item in lstHoSo)
                                            {
                                                if (item.LoaiFile == SignDataType.XmlToKhai)
                                                {
                                                    try
                                                    {
                                                        var bytesSigned = ZaldezoSign.insertSignature(
                                                                                    hashObjects[j].XmlSigned,
                                                                                    signResult.signatures[l]);
                                                        item.DoDaiFile = bytesSigned.Length.ToString();
                                                        item.NoiDungFile = Convert.ToBase64String(bytesSigned);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                                                        OpenErrorStandardStreamOut(ErrorMsg.SignError, ErrorCode.HighSecUnauthorized);
                                                        return;
                                                    }
                                                }
                                                if (item.LoaiFile == SignDataType.PdfToKhai)
                                                {
                                                    try
                                                    {
                                                        var signedPdfPath = dirCompressed + string.Format(ConfigurationManager.AppSettings["KeyFileSignOriginal"], hashObjects[j].RandomID, dateNow);
                                                        PdfSigner.InsertSignature(hashObjects[j].RandomID, Convert.FromBase64String(signResult.signatures[l])).SaveToDisk(signedPdfPath);
                                                        if (File.Exists(signedPdfPath))
                                                        {
                                                            var bytesSigned = File.ReadAllBytes(signedPdfPath);
                                                            item.DoDaiFile = bytesSigned.Length.ToString();
                                                            item.NoiDungFile = Convert.ToBase64String(bytesSigned);
                                                        }
                                                        else
                                                        {
                                                            OpenErrorStandardStreamOut(ErrorMsg.SignErr, ErrorCode.ErrorSignFile);
                                                            return;
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                                                        OpenErrorStandardStreamOut(ErrorMsg.SignErr, ErrorCode.ErrorSignFile);
                                                        return;
                                                    }
                                                }
                                                if (item.LoaiFile == SignDataType.OfficeToKhai)
                                                {
                                                    try
                                                    {
                                                        if (OfficeRemoteSigning.SignFile(hashObjects[j], certificate, signResult.signatures[l], CONST.HASH_ALGORITHM_SHA256)
                                                            && File.Exists(hashObjects[j].FilePath))
                                                        {
                                                            File.SetAttributes(hashObjects[j].FilePath, FileAttributes.ReadOnly);
                                                            var bytesSigned = File.ReadAllBytes(hashObjects[j].FilePath);
                                                            item.DoDaiFile = bytesSigned.Length.ToString();
                                                            item.NoiDungFile = Convert.ToBase64String(bytesSigned);
                                                        }
                                                        else
                                                        {
                                                            ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.FileNotExits, "", "TokenSigningSHA2", "");
                                                            OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.HighSecUnauthorized);
                                                            return;
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                                                        OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.HighSecUnauthorized);
                                                        return;
                                                    }
                                                }
                                                j++;
                                                l++;
                                            }
                                            byte[] bytesHSIVAN = ZaldezoSign.GetHoSoZALDEZO(lstHoSo, organization);
                                            XmlDocument xmlDocument = new XmlDocument { PreserveWhitespace = false };
                                            xmlDocument.LoadXml(Encoding.UTF8.GetString(bytesHSIVAN));
                                            xmlDocument.PreserveWhitespace = true;
                                            String xmlSigned = string.Empty;
                                            byte[] digestValue = null;
                                            if (_hashAlgorithmName == CONST.HASH_ALGORITHM_SHA256)
                                            {
                                                CryptoConfig.AddAlgorithm(typeof(RsaPkCs1Sha256SignatureDescription),
                                                        "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256");
                                            }
                                            digestValue = ZaldezoSign.CreateDigest(
                                                                            xmlDocument,
                                                                            ref xmlSigned,
                                                                            certificates,
                                                                            CONST.HASH_ALGORITHM_SHA256,
                                                                            DateTime.Now.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss"),
                                                                            nodeID,
                                                                            organization.node_ky);
                                            if (digestValue == null)
                                            {
                                                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.SignError, "", "TokenSigningSHA2", "");
                                                OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.HighSecUnauthorized);
                                                return;
                                            }
                                            Document document = new Document();
                                            document.document_id = Guid.NewGuid().ToString();
                                            document.document_name = Path.GetFileName(fileXmlF);
                                            CredentialAuthorizeRequest requestSignHash = new CredentialAuthorizeRequest()
                                            {
                                                credentialID = cloudCa.credentialID,
                                                numSignatures = 1,
                                                documents = new[] { document },
                                                hash = new[] { Convert.ToBase64String(digestValue) }
                                            };
                                            var resultCredentails = RestSharpAPI.CallApiToCloudCa(urlCloudCa, "credentials/authorize", cloudCa.token, requestSignHash, Method.POST);
                                            if (!string.IsNullOrEmpty(resultCredentails))
                                            {
                                                CredentialAuthorizeResult outRs = JsonConvert.DeserializeObject<CredentialAuthorizeResult>(resultCredentails);
                                                if (outRs != null)
                                                {
                                                    SignHashRequest requestSign = new SignHashRequest()
                                                    {
                                                        credentialID = cloudCa.credentialID,
                                                        SAD = outRs.SAD,
                                                        documents = new[] { document },
                                                        hash = new[] { Convert.ToBase64String(digestValue) },
                                                        hashAlgo = CONST.OID_NIST_SHA256,
                                                        signAlgo = CONST.OID_RSA_RSA
                                                    };
                                                    var resultSigns1 = RestSharpAPI.CallApiToCloudCa(urlCloudCa, "signatures/signHash", cloudCa.token, requestSign, Method.POST);
                                                    if (!string.IsNullOrEmpty(resultSigns1))
                                                    {
                                                        SignHashResult signResult1 = JsonConvert.DeserializeObject<SignHashResult>(resultSigns1);
                                                        if (signResult1 != null)
                                                        {
                                                            byte[] bytesSigned1 = ZaldezoSign.insertSignature(
                                                                                        xmlSigned,
                                                                                        signResult1.signatures[0]);
                                                            File.WriteAllBytes(fileXmlF, bytesSigned1);
                                                            var giaodichToKhai = ZaldezoSign.TaoGiaoDichToKhai(organization);
                                                            try
                                                            {
                                                                client = GetClientService();
                                                                client.Process("takeTokenByPassCA", organization.username, organization.password, "2.0.1",
                                                                                    "CA-SmartSign-Cloud-BH", giaodichToKhai, Utils.CompressFile.Compressbyte(bytesSigned1), ref data);

                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                                                                OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
                                                                return;
                                                            }
                                                            if (data != null)
                                                            {
                                                                jArr.Add(data[0].ToString());
                                                            }
                                                            else
                                                            {
                                                                jArr.Add("Bị lỗi khi ký");
                                                                OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
                                                                return;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.ServerErr, ErrorMsg.InitMsgErr, "TokenSigningSHA2", "");
                                                        OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
                                                        return;
                                                    }
                                                }
                                                else
                                                {
                                                    ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.SignedFileDataNull, ErrorMsg.InitMsgErr, "TokenSigningSHA2", "");
                                                    OpenErrorStandardStreamOut(ErrorMsg.SignedFileDataNull, ErrorCode.SignedFileDataNull);
                                                    return;
                                                }
                                            }
                                            else
                                            {
                                                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.SignedFileDataNull, ErrorMsg.InitMsgErr, "TokenSigningSHA2", "");
                                                OpenErrorStandardStreamOut(ErrorMsg.SignedFileDataNull, ErrorCode.SignedFileDataNull);
                                                return;
                                            }


                                        }
                                    }
                                    else
                                    {
                                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.ServerErr, ErrorCode.ServerError, "TokenSigningSHA2", "");
                                        OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
                                        return;
                                    }
                                }
                                else
                                {
                                    ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.SignedFileDataNull, ErrorMsg.InitMsgErr, "TokenSigningSHA2", "");
                                    OpenErrorStandardStreamOut(ErrorMsg.SignedFileDataNull, ErrorCode.SignedFileDataNull);
                                    return;
                                }

                            }
                            else
                            {
                                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.SignedFileDataNull, ErrorMsg.InitMsgErr, "TokenSigningSHA2", "");
                                OpenErrorStandardStreamOut(ErrorMsg.SignedFileDataNull, ErrorCode.SignedFileDataNull);
                                return;
                            }
                        }
                        else
                        {
                            ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.RequestCrediantialsNull, ErrorCode.ServerError, "TokenSigningSHA2", "");
                            OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
                            return;
                        }
                    }
                    else
                    {
                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ErrorMsg.RequestCrediantialsNull, "", "TokenSigningSHA2", "");
                        OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
                        return;
                    }
                }
                else
                {
                    ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, "Nhận được file rỗng", "", "TokenSigningSHA2", "");
                    OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
                    return;
                }
                OpenStandardMessageStreamOut("\"message\":" + jArr.ToString().Replace("\\", string.Empty) + ",\"serial\" : \"" + certSerial + "\",\"paymentCode\" : \"\"", ErrorCode.NoError);
            }
            catch (Exception ex)
            {
                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                OpenErrorStandardStreamOut(ErrorMsg.ServerErr, ErrorCode.ServerError);
                throw ex;
            }
        }
        #endregion
        #region GetVersion

        private void GetVersionByWebApp()
        {
            GetVersionSignTool();
            OpenStandardMessageStreamOut($"\"version\":\"{version}\"", ErrorCode.NoError);
        }

        private void GetVersionSignTool()
        {
            try
            {
                VersionApp versionApp = JsonConvert.DeserializeObject<VersionApp>(File.ReadAllText(Path.Combine(Application.StartupPath, CONST.LocalVersionApp)));
                if (versionApp != null)
                {
                    version = versionApp.vrs == null ? "" : versionApp.vrs;
                    urlCloudCa = versionApp.urlCloudCa == null ? "" : versionApp.urlCloudCa;
                    serviceEndpointAddress1 = versionApp.serviceEndpointAddress1 == null ? "" : versionApp.serviceEndpointAddress1;
                    serviceEndpointAddress2 = versionApp.serviceEndpointAddress2 == null ? "" : versionApp.serviceEndpointAddress2;
                    ClusterConfigs = versionApp.clusters == null ? new List<ClusterConfig>() : versionApp.clusters;
                        
                }
                else
                {
                    version = "";
                    urlCloudCa = "http://cloudca.example:8088/api/cloudca/v1/";
                }
            }
            catch (Exception ex)
            {
                ErrorLog.WriteToErrorLog(ZaldezoSign.fileLog, ex.Message, ex.StackTrace, "TokenSigningSHA2", "");
                throw new Exception(ex.Message);
            }
        }
        #endregion

        private void SignXMLData(string hashValue)
        {
            try
            {
                int length = Convert.FromBase64String(hashValue).Length;
                string oid = GetOID(length);
                GetPrivateKey(certBase64);
                string result = Sign(hashValue, oid);
                OpenStandardMessageStreamOut("\"message\":" + "\"" + result + "\"" + ",\"cert\" : \"" +
                certBase64 + "\",\"serial\" : \"" + certSerial + "\"", ErrorCode.NoError);
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("0x80090010"))
                    OpenErrorStandardStreamOut(ErrorMsg.HighSecUnauthorized, ErrorCode.HighSecUnauthorized);
                else
                    OpenErrorStandardStreamOut(ErrorMsg.CommonSignErr + ex.Message, ErrorCode.CommonErr);

            }
            Release();
        }

        /// <summary>
        /// Generates the OID (Object Identifier) for the hash algorithm used given a binary hash value.
        /// </summary>
        /// <param name="lengthHash">Amount of bytes of the binary hash value</param>
        /// <returns>A string representing the OID of the hash algorithm.</returns>
        private string GetOID(int lengthHash = 0)
        {
            string outPut;
            if (lengthHash == 0)
            {
                outPut = "1.3.14.3.2.26";//sha1

                X509Certificate2 oX509Certificate = new X509Certificate2(Convert.FromBase64String(certBase64));

                var signAlg = oX509Certificate.SignatureAlgorithm.FriendlyName;

                if (signAlg.ToUpper().Contains("SHA256RSA"))
                {
                    outPut = CONST.OID_NIST_SHA256;//sha256
                }
            }
            else
            {
                switch (lengthHash)
                {
                    case 20:
                        outPut = "1.3.14.3.2.26";//sha1
                        break;
                    case 32:
                        outPut = CONST.OID_NIST_SHA256;//sha256
                        break;
                    case 48:
                        outPut = "2.16.840.1.101.3.4.2.2";//sha384
                        break;
                    case 64:
                        outPut = "2.16.840.1.101.3.4.2.3";
                        break;
                    default:
                        outPut = "1.3.14.3.2.26";//sha1
                        break;
                }
            }
            return outPut;
        }

        /// <summary>
        /// Signs a hash using a given hash algorithm using an asymmetric key.
        /// </summary>
        /// <param name="oid">The hash algorithm to be used.</param>
        /// <returns>The signed hash in the form of a base64 encoded string.</returns>
        private string Sign(String base64Hash, String oid)
        {
            String retVal = null;
            int counter = 0;
            Exception exception;
            do
            {
                try
                {
                    counter++;
                    retVal = Convert.ToBase64String(rsaCryptoService.SignHash(Convert.FromBase64String(base64Hash), oid));
                    exception = null;
                }
                catch (Exception ex)
                {
                    exception = ex;
                    if (ex.Message.Contains("0x80090010"))
                    {
                        break;
                    }
                }
            }
            while (counter < 5 && retVal == null);
            if (exception != null)
            {
                throw exception;
            }
            return retVal;
        }

        /// <summary>
        /// Releases the cryptographic provider instantiated at the signing process.
        /// </summary>
        private static void Release()
        {
            try { if (rsaCryptoService != null) rsaCryptoService.Dispose(); }
            catch (Exception) { }
        }

        private ServiceReference.ServicesClient GetClientService()
        {
            if (ClusterConfigs != null && ClusterConfigs.Any())
            {
                var config = ClusterConfigs.FirstOrDefault(c => resourceLink.Contains(c.name));
                if (config != null)
                {
                    ErrorLog.WriteToErrorLog(ZaldezoSign.fileLogDeBug, config.name + " url kê khai: " + config.url, "", "SignFirstRegistrationArray", "");
                    return HostService.CreateService(config.url);
                }
                else
                {
                    if (baseUrl.Contains(ZaldezoPortal.ws2))
                    {
                        var config1 = ClusterConfigs.FirstOrDefault(c => c.name == ZaldezoPortal.ws2);
                        ErrorLog.WriteToErrorLog(ZaldezoSign.fileLogDeBug, config1.name + " url kê khai: " + config1.url, "", "SignFirstRegistrationArray", "");
                        return HostService.CreateService(config1.url);
                    }
                }
            }
            else
            {
                if (resourceLink.Contains(ConfigurationManager.AppSettings["Ws1"]))
                {
                    ErrorLog.WriteToErrorLog(ZaldezoSign.fileLogDeBug, "Call service url1 kê khai: " + serviceEndpointAddress1, "", "SignFirstRegistrationArray", "");
                    return HostService.CreateService(serviceEndpointAddress1);
                }
                else if (resourceLink.Contains(ZaldezoPortal.ws2) || baseUrl.Contains(ZaldezoPortal.ws2))
                {
                    ErrorLog.WriteToErrorLog(ZaldezoSign.fileLogDeBug, "Call service url2 kê khai: " + serviceEndpointAddress2, "", "SignFirstRegistrationArray", "");
                    return HostService.CreateService(serviceEndpointAddress2);
                }
            }

            ErrorLog.WriteToErrorLog(ZaldezoSign.fileLogDeBug, "Call service url1 kê khai: " + serviceEndpointAddress1, "", "SignFirstRegistrationArray", "");
            return HostService.CreateService(serviceEndpointAddress1);
        }
    }
}
