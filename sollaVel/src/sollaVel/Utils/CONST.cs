namespace sollaVel.Utils
{
    public class CONST
    {
        public const string HASH_ALGORITHM_SHA1 = "sha1";
        public const string HASH_ALGORITHM_SHA256 = "sha256";
        public const string OID_NIST_SHA256 = "2.16.840.1.101.3.4.2.1";
        public const string OID_RSA_RSA = "1.2.840.113549.1.1.1";
        public const string LocalVersionApp = "version.json";
    }
}
