/*
 * Hashing state CreateHash saves as JSON in the key's temporary .info file, read back by
 * InsertSignature.
 */
namespace Core.SignServer.LibPdf
{
    public class SavedInfo
    {
        public string base64Hash { get; set; }
        public string base64Cert { get; set; }
        /// <summary>
        /// Kept as yyyyMMddHHmmss text; InsertSignature parses it with ParseExact, so the format
        /// must match.
        /// </summary>
        public string signDateString { get; set; }
        public string hashAlgorithmName { get; set; }
        public string signFieldName { get; set; }
    }
}
