using Core.SignServer.Common;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Core.SignServer.LibPdf
{
    // PLACEHOLDER (issue C fills it)
    public class PdfSignature
    {
        public PdfSignature(string hashAlgorithm)
        {
        }

        public Dictionary<string, byte[]> CreateHash(byte[] content, string tempPath, string signFieldName, X509Certificate2 cert, SignatureInfo sigInfo, DateTime signDate, string companyName, out string newHashAlgorithm)
        {
            throw new NotImplementedException();
        }

        public PDFSignedFile InsertSignature(byte[] preparedPdf, byte[] hash, byte[] externalSignature, List<X509Certificate2> chain, DateTime signDate, string signFieldName)
        {
            throw new NotImplementedException();
        }
    }
}
