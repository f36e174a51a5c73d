using System;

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
     
        private static RegistryKey registryKey = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
        public static bool ValidateServerCertificate(
                         object sender,
                         X509Certificate certificate,
                         X509Chain chain,
                         SslPolicyErrors sslPolicyErrors)
        {
            // Chấp nhận chứng chỉ tự ký hoặc không đáng tin cậy
            return true;
        }
        public static void Start(IntPtr hwndParent)
        {
           
            ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;

            FleckLog.Level = LogLevel.Debug;
            WebSocketServer wss = new WebSocketServer("ws://127.0.0.1:2356", false);

            wss.Start(socket =>
            {
                socket.OnOpen = () => Console.WriteLine("Open!");
                socket.OnClose = () => Console.WriteLine("Close!");
                socket.OnMessage = message => { new TokenSigningSHA2((res) =>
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
            registryKey.SetValue("Token Signing Win7", System.Windows.Forms.Application.ExecutablePath.ToString());
        }
    }
}
