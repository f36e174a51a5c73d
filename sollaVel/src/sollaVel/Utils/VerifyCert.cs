using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace sollaVel.Utils
{
    public enum CertStatus
    {
        Valid,
        Invalid
    }

    public class VerifyCert
    {
        /// <summary>
        /// Invalid when the certificate is outside its validity dates or its chain reports it revoked.
        /// </summary>
        public static CertStatus VerifyCRL(X509Certificate2 certificate)
        {
            if (DateTime.Now < certificate.NotBefore || DateTime.Now > certificate.NotAfter)
                return CertStatus.Invalid;
            using (X509Chain chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Offline;
                chain.Build(certificate);
                if (chain.ChainStatus.Any(s => s.Status == X509ChainStatusFlags.Revoked))
                    return CertStatus.Invalid;
            }
            return CertStatus.Valid;
        }
    }
}
