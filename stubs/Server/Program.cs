// Stand-in for the three servers sollaVel calls, which are not here, on 127.0.0.1 (default http://127.0.0.1:18080):
// - the portal's file API (POST /portal/{resource}, JSON {"duongDan": "..."}): the file's content in base64, from --files;
// - the declaration service (WCF ServiceReference.IServices.Process, SOAP 1.1, POST /Services.svc): gunzips the dossier,
//   stores it in --store (its inputParams beside it, in "stored file.params") and answers the receipt
//   "RECEIVED|functionCode|serviceId|sha256 of the dossier|stored file";
// - the Cloud CA (POST /cloudca/credentials/info, credentials/authorize, signatures/signHash): two RSA-2048 credentials
//   kept in --cloudca, "cloud-user" (valid) and "cloud-expired" (its certificate has expired).
// Options: --files, --store, --cloudca (folders; default <--data>/files, store, cloudca, --data default <temp>/sollavel-server),
// --token (portal's bearer token, default "portal-token"), --cloud-token (Cloud CA's, default "cloud-token"), --urls.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
IConfiguration options = builder.Configuration;
if (options["urls"] == null)
{
    builder.WebHost.UseUrls("http://127.0.0.1:18080");
}
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
string data = options["data"] ?? Path.Combine(Path.GetTempPath(), "sollavel-server");
string filesDir = Path.GetFullPath(options["files"] ?? Path.Combine(data, "files"));
string storeDir = Path.GetFullPath(options["store"] ?? Path.Combine(data, "store"));
string cloudCaDir = Path.GetFullPath(options["cloudca"] ?? Path.Combine(data, "cloudca"));
string portalToken = options["token"] ?? "portal-token";
string cloudToken = options["cloud-token"] ?? "cloud-token";
Directory.CreateDirectory(filesDir);
Directory.CreateDirectory(storeDir);
Directory.CreateDirectory(cloudCaDir);

Dictionary<string, X509Certificate2> credentials = new Dictionary<string, X509Certificate2>
{
    ["cloud-user"] = Credentials.LoadOrCreate(cloudCaDir, "cloud-user", DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(3)),
    ["cloud-expired"] = Credentials.LoadOrCreate(cloudCaDir, "cloud-expired", DateTimeOffset.UtcNow.AddYears(-2), DateTimeOffset.UtcNow.AddYears(-1))
};
byte[] sadKey = RandomNumberGenerator.GetBytes(32);
string Sad(string credentialID, string[] hash) => Convert.ToBase64String(
    HMACSHA256.HashData(sadKey, Encoding.UTF8.GetBytes(credentialID + "|" + string.Join(",", hash))));
bool HasToken(HttpRequest request, string token) => request.Headers.Authorization.ToString() == "Bearer " + token;

WebApplication app = builder.Build();

app.MapPost("/portal/{**resource}", (HttpRequest request, FileRequest body) =>
{
    if (!HasToken(request, portalToken))
    {
        return Results.Unauthorized();
    }
    if (string.IsNullOrEmpty(body?.duongDan))
    {
        return Results.BadRequest("duongDan is missing");
    }
    string path = Path.GetFullPath(Path.Combine(filesDir, body.duongDan.Replace('\\', '/').TrimStart('/')));
    if (!path.StartsWith(filesDir + Path.DirectorySeparatorChar))
    {
        return Results.BadRequest("duongDan is outside the files folder");
    }
    if (!File.Exists(path))
    {
        return Results.NotFound();
    }
    return Results.Text(Convert.ToBase64String(File.ReadAllBytes(path)), "text/plain");
});

app.MapPost("/Services.svc", async (HttpRequest request) =>
{
    XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
    XNamespace tempuri = "http://tempuri.org/";
    XNamespace arrays = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";
    XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
    XNamespace xsd = "http://www.w3.org/2001/XMLSchema";
    IResult Soap(XElement body, int status) => Results.Text(
        new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", soap), new XElement(soap + "Body", body)).ToString(SaveOptions.DisableFormatting),
        "text/xml; charset=utf-8", Encoding.UTF8, status);
    IResult Fault(string message) => Soap(new XElement(soap + "Fault",
        new XElement("faultcode", "s:Client"), new XElement("faultstring", message)), 500);

    XElement process;
    try
    {
        process = (await XDocument.LoadAsync(request.Body, LoadOptions.None, CancellationToken.None)).Root?.Element(soap + "Body")?.Element(tempuri + "Process");
    }
    catch (Exception ex)
    {
        return Fault("not a SOAP message: " + ex.Message);
    }
    if (process == null || request.Headers["SOAPAction"].ToString().Trim('"') != "http://tempuri.org/IServices/Process")
    {
        return Fault("expected the action http://tempuri.org/IServices/Process with a Process body");
    }
    string serviceId = process.Element(tempuri + "serviceId")?.Value ?? "";
    string functionCode = process.Element(tempuri + "functionCode")?.Value ?? "";
    byte[] dossier;
    try
    {
        using MemoryStream gunzipped = new MemoryStream();
        using (GZipStream gzip = new GZipStream(new MemoryStream(Convert.FromBase64String(process.Element(tempuri + "fileAttachment")?.Value ?? "")), CompressionMode.Decompress))
        {
            gzip.CopyTo(gunzipped);
        }
        dossier = gunzipped.ToArray();
        XDocument.Load(new MemoryStream(dossier));
    }
    catch (Exception ex)
    {
        return Fault("fileAttachment is not gzip'd XML: " + ex.Message);
    }
    string safeCode = string.Concat(functionCode.Select(c => char.IsLetterOrDigit(c) || c == '-' || c == '.' ? c : '_'));
    string fileName = DateTime.Now.ToString("yyyyMMdd-HHmmss-fffffff") + "_" + safeCode + ".xml";
    await File.WriteAllBytesAsync(Path.Combine(storeDir, fileName), dossier);
    await File.WriteAllTextAsync(Path.Combine(storeDir, fileName + ".params"), process.Element(tempuri + "inputParams")?.Value ?? "");
    string receipt = string.Join("|", "RECEIVED", functionCode, serviceId, Convert.ToHexStringLower(SHA256.HashData(dossier)), fileName);
    return Soap(new XElement(tempuri + "ProcessResponse",
        new XElement(tempuri + "ProcessResult", "0"),
        new XElement(tempuri + "outputVal", new XAttribute(XNamespace.Xmlns + "a", arrays), new XAttribute(XNamespace.Xmlns + "i", xsi),
            new XElement(arrays + "anyType", new XAttribute(XNamespace.Xmlns + "b", xsd), new XAttribute(xsi + "type", "b:string"), receipt))), 200);
});

app.MapPost("/cloudca/credentials/info", (HttpRequest request, CredentialInfoRequest body) =>
{
    if (!HasToken(request, cloudToken))
    {
        return Results.Unauthorized();
    }
    if (body?.credentialID == null || !credentials.TryGetValue(body.credentialID, out X509Certificate2 cert))
    {
        return Results.BadRequest("unknown credentialID");
    }
    bool valid = DateTime.Now >= cert.NotBefore && DateTime.Now <= cert.NotAfter;
    return Results.Json(new
    {
        description = "stand-in Cloud CA credential " + body.credentialID,
        key = new { status = "enabled", algo = new[] { "1.2.840.113549.1.1.1" }, len = 2048 },
        cert = new
        {
            status = valid ? "valid" : "expired",
            certificates = new[] { Convert.ToBase64String(cert.RawData) },
            issuerDN = cert.Issuer,
            serialNumber = cert.SerialNumber,
            subjectDN = cert.Subject,
            validFrom = cert.NotBefore.ToUniversalTime().ToString("yyyyMMddHHmmss'Z'"),
            validTo = cert.NotAfter.ToUniversalTime().ToString("yyyyMMddHHmmss'Z'")
        },
        authMode = "explicit",
        SCAL = "1",
        multisign = 100
    });
});

app.MapPost("/cloudca/credentials/authorize", (HttpRequest request, CredentialAuthorizeRequest body) =>
{
    if (!HasToken(request, cloudToken))
    {
        return Results.Unauthorized();
    }
    if (body?.credentialID == null || !credentials.TryGetValue(body.credentialID, out X509Certificate2 cert))
    {
        return Results.BadRequest("unknown credentialID");
    }
    if (DateTime.Now > cert.NotAfter)
    {
        return Results.BadRequest("the credential's certificate has expired");
    }
    if (body.hash == null || body.hash.Length == 0 || body.numSignatures != body.hash.Length)
    {
        return Results.BadRequest("numSignatures must be the number of hashes");
    }
    return Results.Json(new { SAD = Sad(body.credentialID, body.hash) });
});

app.MapPost("/cloudca/signatures/signHash", (HttpRequest request, SignHashRequest body) =>
{
    if (!HasToken(request, cloudToken))
    {
        return Results.Unauthorized();
    }
    if (body?.credentialID == null || !credentials.TryGetValue(body.credentialID, out X509Certificate2 cert))
    {
        return Results.BadRequest("unknown credentialID");
    }
    if (body.hash == null || body.hash.Length == 0 || body.SAD != Sad(body.credentialID, body.hash))
    {
        return Results.BadRequest("the SAD does not match the credential and hashes");
    }
    (HashAlgorithmName name, int length) = body.hashAlgo switch
    {
        "2.16.840.1.101.3.4.2.1" => (HashAlgorithmName.SHA256, 32),
        "1.3.14.3.2.26" => (HashAlgorithmName.SHA1, 20),
        _ => (default, 0)
    };
    if (length == 0 || body.signAlgo != "1.2.840.113549.1.1.1")
    {
        return Results.BadRequest("hashAlgo must be SHA-256 or SHA-1 and signAlgo RSA (by OID)");
    }
    byte[][] hashes = body.hash.Select(Convert.FromBase64String).ToArray();
    if (hashes.Any(h => h.Length != length))
    {
        return Results.BadRequest("a hash's length does not fit hashAlgo");
    }
    using RSA key = cert.GetRSAPrivateKey();
    return Results.Json(new { signatures = hashes.Select(h => Convert.ToBase64String(key.SignHash(h, name, RSASignaturePadding.Pkcs1))).ToArray() });
});

app.Run();

public record FileRequest(string duongDan);

public record CredentialInfoRequest(string credentialID, string certificates, bool certInfo, bool authInfo);

public record CredentialAuthorizeRequest(string credentialID, int numSignatures, string[] hash);

public record SignHashRequest(string credentialID, string SAD, string[] hash, string hashAlgo, string signAlgo);

public static class Credentials
{
    /// <summary>
    /// The credential's certificate with its RSA key, from dir/name.pem; made (self-signed, sha256RSA) and saved there if missing.
    /// </summary>
    public static X509Certificate2 LoadOrCreate(string dir, string name, DateTimeOffset notBefore, DateTimeOffset notAfter)
    {
        string path = Path.Combine(dir, name + ".pem");
        if (!File.Exists(path))
        {
            using RSA rsa = RSA.Create(2048);
            CertificateRequest request = new CertificateRequest("CN=" + name + ", O=sollaVel Cloud CA stand-in", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using X509Certificate2 cert = request.CreateSelfSigned(notBefore, notAfter);
            File.WriteAllText(path, cert.ExportCertificatePem() + "\n" + rsa.ExportRSAPrivateKeyPem() + "\n");
        }
        return X509Certificate2.CreateFromPemFile(path);
    }
}
