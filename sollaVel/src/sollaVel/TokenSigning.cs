/*
 * Runs one signing request from start to finish. OpenStandardStreamIn parses a JSON message and
 * picks a path. A DISCOVER message shows the certificate picker and replies with the chosen
 * certificate. A signxml or signdata message finds the matching private key in the CurrentUser My
 * store and signs one base64 digest or an array of them. Each reply and each error goes back as a
 * JSON string through the callback given to the constructor, and each reply carries the request's
 * _zlSignature value. The certificate, serial, key and nonce are kept in fields, so each instance
 * serves one request at a time.
 */
using System;
using System.Linq;

using System.Net.Sockets;

using Fleck;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

using System.Threading;
using System.Diagnostics;
using Core.SignServer.JAVA;
using System.Windows;

using System.Net.Security;


namespace sollaVel
{
    public class TokenSigning
    {

        /// <summary>
        /// Set only by GetPrivateKey and used by the two signing methods right after that call.
        /// </summary>
        private RSACryptoServiceProvider rsaCryptoService =null;
        /// <summary>
        /// Comes from the chosen certificate on DISCOVER, or from the request's cert_base64 when
        /// signing; it is also echoed back in every success reply.
        /// </summary>
        private string certBase64;
        private string certSerial;
        /// <summary>
        /// Read from _zlSignature before any reply that can follow it, so the caller can match each
        /// reply to its request.
        /// </summary>
        private string extensionNonce;
        
        /// <summary>
        /// Gets each finished reply string, success or error; nothing is returned to the caller
        /// except the 0/1 status.
        /// </summary>
        private Action<string> _responseCallback =null;

        public TokenSigning(Action<string> responseCallback)
        {
            this._responseCallback = responseCallback;
        }

        #region signature

        /// <summary>
        /// Signing errors from SignXmlArray are mapped here. A message containing the code
        /// 0x8010006B is reported as a user cancel (CKS-0009), and any other message is passed on
        /// as CKS-0008.
        /// </summary>
        private void SignWithJArray(JArray arrayInput)
        {

            try
            {

                SignXmlArray(arrayInput);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("0x8010006B")) OpenErrorStandardStreamOut("Co loi phat sinh: User canceled", "CKS-0009");
                else
                    OpenErrorStandardStreamOut("Co loi phat sinh: " + e.Message, "CKS-0008");
            }

        }
        /// <summary>
        /// Returns 1 for blank input, a missing key or an unknown dataType, and 0 otherwise. A
        /// signing failure still returns 0, because it is reported through the callback.
        /// </summary>
        public int OpenStandardStreamIn(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                return 1;
            }
            else
            {
                // This is a plain substring check, so a message that has these words anywhere
                // passes. Also, the nonce has not been read yet, so this error reply carries
                // whatever nonce the field already holds.
                if (!message.Contains("messageType") || !message.Contains("_zlSignature"))
                {
                    OpenErrorStandardStreamOut("Co loi phat sinh: Dinh dang chuoi msg_data", "CKS-0006");
                    return 1;
                }
            }
            // The ##END## marker is removed from the text before parsing, so a trailing terminator
            // doesn't break the JSON.
            string[] arrayMsg = new string[] { "##END##" };
            foreach (string s in arrayMsg) message = message.Replace(s, string.Empty);

            JObject jMessage = JsonConvert.DeserializeObject<JObject>(message);
            var messageType = jMessage["messageType"].Value<string>();

            this.extensionNonce = jMessage["_zlSignature"].Value<string>();

            if (messageType.Contains("DISCOVER"))
            {
                GetCertSerial();
                return 0;
            }
            else
            {
                var dataType = jMessage["dataType"]?.Value<string>() ?? string.Empty;
       
                // The match ignores case, so "SignXML" is accepted. A missing dataType becomes "",
                // falls into the else branch and gets the CKS-0006 reply.
                if (dataType.ToLower().Equals("signxml") || dataType.ToLower().Equals("signdata"))
                {
                    certBase64= jMessage["cert_base64"].Value<string>();

                    // msgData as an array means a batch of digests, and as a string it means a
                    // single digest. Any other token type sends no reply at all but still returns
                    // 0.
                    if (jMessage["msgData"].Type == JTokenType.Array) SignWithJArray(jMessage["msgData"].Value<JArray>());
                    else if (jMessage["msgData"].Type == JTokenType.String) SignXMLData(jMessage["msgData"].Value<string>());
                }
                else
                {
                    OpenErrorStandardStreamOut("Co loi phat sinh: Dinh dang chuoi msg_data", "CKS-0006");
                    return 1;
                }

                return 0;
            }

        }

        /// <summary>
        /// msgdata is escaped as a JSON string, but result is put in raw. For example, result
        /// "CKS-0008" with message "x" gives { "_zlSignature" : "&lt;nonce&gt;", "result":
        /// "CKS-0008", "msgData":"x" }.
        /// </summary>
        private void OpenErrorStandardStreamOut(string msgdata, string result)
        {
            string JsonOpen = "{ ";

            string strs = JsonOpen +
                 "\"_zlSignature\" : " + JsonConvert.ToString(this.extensionNonce) + ", " +
                 "\"result\": \"" + result + "\", " +
                 "\"msgData\":" + JsonConvert.ToString(msgdata)
                 + " }"; 

            _responseCallback.Invoke(strs);
        }

        /// <summary>
        /// message is inserted unquoted as the msgData value, so the caller must pass complete JSON
        /// object text.
        /// </summary>
        private void OpenStandardMessageStreamOut(string message, string result)
        {
            string JsonOpen = "{ ";
           
            string strs = JsonOpen +
                 "\"_zlSignature\" : " + JsonConvert.ToString(this.extensionNonce) + ", " +
                 "\"result\": \"" + result + "\", " +
                 "\"msgData\": "+ message

                 + " }";
            _responseCallback.Invoke(strs);
            
        }

        private void SelectCertificate()
        {
            try
            {
                // The current process is needed twice: its main window owns the picker dialog, and
                // the helper thread raises it.
                var process = Process.GetCurrentProcess();

                // Khởi tạo luồng để kiểm tra cửa sổ và bắt buộc hiển thị form
                Thread thread = new Thread(() =>
                {
                    // SelectFromCollection below blocks this thread until the user answers. This
                    // thread therefore waits 500 ms and then brings the process to the front, so
                    // the dialog is not left hidden behind other windows.
                    Thread.CurrentThread.IsBackground = true;
                    Thread.Sleep(500); // Chờ một chút để đảm bảo form hển thị trước khi kiểm tra

                    ProcessManager.SetProcessAlwaysTop(process);

                });
                thread.Start();


                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection findResult = X509Certificate2UI.SelectFromCollection(store.Certificates, "Select Certificate", "Please select a certificate!", X509SelectionFlag.SingleSelection, process.MainWindowHandle);
           
              
                // An empty result means the user chose nothing. The exception is caught in
                // GetCertSerial and reported as CKS-0008.
                if (findResult.Count <= 0)
                {
                 
                    store.Close();
                    throw new Exception("Khong chon chứng thư số hoặc không tìm thấy chứng thư số");
                }

                X509Certificate2Enumerator enumerator = findResult.GetEnumerator();
                enumerator.MoveNext();
                this.certSerial = enumerator.Current.SerialNumber;
                // Only the public certificate is exported (DER, then base64). The private key
                // stays in the store and is looked up again at signing time by serial number.
                certBase64 = Convert.ToBase64String(enumerator.Current.Export(X509ContentType.Cert));

                store.Close();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private void GetCertSerial()
        {
            try
            {
                SelectCertificate();
            }
            catch (Exception e)
            {
                if (e.Message.Contains("0x8010006B"))
                {
                    OpenErrorStandardStreamOut("Co loi phat sinh: User canceled", "CKS-0009");
                    return;
                }

                OpenErrorStandardStreamOut("Co loi phat sinh: " + e.Message, "CKS-0008");
                return;
            }

            // The JSON is built by string joining. Base64 and the hex serial contain no quotes, so
            // the text stays valid.
            OpenStandardMessageStreamOut("{\"cert_base64\":\"" + certBase64+ "\", \"serialNumber\":\"" + certSerial + "\"}","CKS-0000");
        }

        /// <summary>
        /// Scans the CurrentUser My store for the first certificate whose serial number matches the
        /// given one, ignoring case. Its key must be an RSACryptoServiceProvider, or the cast
        /// throws. Any failure is rethrown to the signing method.
        /// </summary>
        private void GetPrivateKey(string certBase64Input)
        {

            try
            {
              
                X509Certificate certificateToSign = new X509Certificate(Convert.FromBase64String(certBase64Input)); 
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
               
                X509Certificate2Enumerator enumerator = store.Certificates.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    X509Certificate2 tempCert = enumerator.Current;

                     if (tempCert.GetSerialNumberString().ToUpper() == certificateToSign.GetSerialNumberString().ToUpper())
                     {
                        rsaCryptoService = (RSACryptoServiceProvider)tempCert.PrivateKey;
                        this.certSerial = tempCert.SerialNumber;
                        if (rsaCryptoService == null){ throw new Exception("Không tìm thấy chứng thư số trên máy người dùng"); }

                        break;
                    }

                }
                store.Close();
                // This covers the case where no certificate in the store matched the serial.
                if (rsaCryptoService == null) { throw new Exception("Không tìm thấy chứng thư số trên máy người dùng"); }
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Each array element must be base64 of a SHA-256 digest. SignHash signs it as given,
        /// without hashing it again. The signatures are returned in the same order as the input. An
        /// empty array still loads the key and replies with an empty list.
        /// </summary>
        private void SignXmlArray(JArray hashValue)
        {
           

            try
            {

                GetPrivateKey(certBase64);
     
                JArray listSigned = new JArray();
                foreach (var h in hashValue.Children())
                {
                    string hs = (string)h;

                    var data = Convert.FromBase64String(hs);
                    string sin = Convert.ToBase64String(rsaCryptoService.SignHash(data, CryptoConfig.MapNameToOID("SHA256")));

                    listSigned.Add(sin);

                }

                // Removing the line breaks keeps the JSON array from JArray.ToString on one line
                // inside the reply.
                OpenStandardMessageStreamOut("{\"listsigned_base64\": " + listSigned.ToString().Replace("\r\n", string.Empty) + ", \"cert_base64\":\"" + certBase64 + "\", \"serialNumber\":\"" + certSerial + "\"}", "CKS-0000");
            }
            catch (Exception e)
            {
               
                throw e;
            }

        }

        /// <summary>
        /// The single-digest version of SignXmlArray. Whitespace around the base64 is trimmed, and
        /// errors are mapped here in the same way as in SignWithJArray.
        /// </summary>
        private void SignXMLData(string hashValue)
        {
            try
            {
                GetPrivateKey(certBase64);
                OpenStandardMessageStreamOut("{\"m_signature\":\"" + Convert.ToBase64String(rsaCryptoService.SignHash(Convert.FromBase64String(hashValue.Trim()), CryptoConfig.MapNameToOID("SHA256")))
                    + "\",\"cert_base64\":\"" + certBase64 + "\", \"serialNumber\":\"" + certSerial + "\"}", "CKS-0000");
            }
            catch (Exception e)
            {
                if (e.Message.Contains("0x8010006B")) OpenErrorStandardStreamOut("Co loi phat sinh: User canceled", "CKS-0009");
                else
                    OpenErrorStandardStreamOut("Co loi phat sinh: " + e.Message, "CKS-0008");
            }
        }

        #endregion


    }
}
