/*
 * Hosts a local WebSocket endpoint for in-browser signing. Each incoming message has its Origin
 * header checked against the PortalOrigins list. An accepted message is handed to a new
 * TokenSigningSHA2 instance, whose replies are sent back on the same socket. Start also sets a
 * validation rule for outgoing TLS and registers the executable to run at logon.
 */
using System;
using System.Configuration;
using System.Linq;

using System.Net;
using System.Net.Sockets;

using Fleck;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

using System.Diagnostics;
using Core.SignServer.JAVA;
using System.Windows;
using Microsoft.Win32;
using sollaVel.Properties;

using System.Net.Security;


namespace sollaVel
{
    public static class WebSocket
    {
     
        /// <summary>
        /// Opened writable when the class is first used. Values under this Run key are started at
        /// each logon of the current user.
        /// </summary>
        private static RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
        // Only the portal's pages (their origins, in the setting PortalOrigins) may have data signed.
        private static string[] portalOrigins = ConfigurationManager.AppSettings["PortalOrigins"].Split(' ');
        /// <summary>
        /// Used for outgoing HTTPS made through ServicePointManager in this process. It accepts a
        /// server certificate only when chain and name validation both report no errors.
        /// </summary>
        public static bool ValidateServerCertificate(
                         object sender,
                         X509Certificate certificate,
                         X509Chain chain,
                         SslPolicyErrors sslPolicyErrors)
        {
            // Chỉ chấp nhận chứng chỉ hợp lệ và đáng tin cậy
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        public static void Start(IntPtr hwndParent)
        {
           
            ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;

            FleckLog.Level = LogLevel.Debug;
            // The server uses plain ws on the loopback address, so only programs on this machine
            // can connect to port 2356.
            WebSocketServer wss = new WebSocketServer("ws://127.0.0.1:2356", false);

            wss.Start(socket =>
            {
                socket.OnOpen = () => Console.WriteLine("Open!");
                socket.OnClose = () => Console.WriteLine("Close!");
                socket.OnMessage = message => {
                    // The check runs on every message, not only at connect. A disallowed origin
                    // gets its connection closed with no reply.
                    if (!portalOrigins.Contains(socket.ConnectionInfo.Origin)) { socket.Close(); return; }
                    // A new signer is created per message, so fields such as the nonce and key
                    // never carry over between requests. hwndParent is passed through to it.
                    new TokenSigningSHA2((res) =>
                {
                    socket.Send(res);
                }, hwndParent).OpenStandardStreamIn(message); };
                      socket.OnError = ex =>{ 
                          System.Windows.Forms.MessageBox.Show(ex.Message);
                          };
            });
            RegisterInStartup();
        }
        private static void RegisterInStartup()
        {
            // Writing the same value name again replaces the earlier path, so repeated starts
            // leave a single entry.
            registryKey.SetValue("Token Signing Win7", System.Windows.Forms.Application.ExecutablePath);
        }
    }
}
