using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace sollaVel.Tests
{
    /// <summary>
    /// The user's certificate: made by stubs/make-cert.sh (the USB token's stand-in) into Mono's store "My" once.
    /// </summary>
    public static class TestCertificate
    {
        private static readonly Lazy<X509Certificate2> user = new Lazy<X509Certificate2>(() => FromStore("sollaVel Test User"));

        public static X509Certificate2 User => user.Value;

        public static string RepositoryRoot
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(dir, "stubs")))
                    dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                return dir;
            }
        }

        public static X509Certificate2 FromStore(string name)
        {
            X509Certificate2 found = Find(name);
            if (found == null)
            {
                var make = Process.Start(new ProcessStartInfo("bash", $"stubs/make-cert.sh \"{name}\" \"{Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())}\"")
                { WorkingDirectory = RepositoryRoot, UseShellExecute = false, RedirectStandardOutput = true });
                make.StandardOutput.ReadToEnd();
                make.WaitForExit();
                found = Find(name);
            }
            return found;
        }

        private static X509Certificate2 Find(string name)
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                return store.Certificates.Cast<X509Certificate2>().FirstOrDefault(c => c.Subject == "CN=" + name && c.HasPrivateKey);
            }
            finally
            {
                store.Close();
            }
        }
    }
}
