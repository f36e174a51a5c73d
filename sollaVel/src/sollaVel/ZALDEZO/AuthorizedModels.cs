/*
 * Data shapes for a remote signing exchange, with no logic of their own. There is a credential
 * lookup request and its result holding key and certificate details, and an authorization request
 * whose result is a SAD string. A hash-signing request carries a SAD, hashes and algorithm names,
 * and its result returns signatures. CertFormat is a flat certificate row, and Hoso wraps a
 * NoiDung with a CKy_Dvi string. With default settings, Newtonsoft.Json uses these exact member
 * names as JSON keys.
 */
using Newtonsoft.Json;
using sollaVel;
using sollaVel.ZALDEZO;

namespace sollaVel.ZALDEZO;
public class CredentialInfoRequest
{
	public string credentialID { get; set; }

	public string certificates { get; set; }

	public bool certInfo { get; set; }

	public bool authInfo { get; set; }
}
public class CredentialInfoResult
{
	public string description { get; set; }

	public Key key { get; set; }

	public Cert cert { get; set; }

	public string authMode { get; set; }

	public string SCAL { get; set; }

	public int multisign { get; set; }
}
public class Key
{
	public string status { get; set; }

	public string[] algo { get; set; }

	public int len { get; set; }
}
public class Cert
{
	public string status { get; set; }

	public string[] certificates { get; set; }

	public string issuerDN { get; set; }

	public string serialNumber { get; set; }

	public string subjectDN { get; set; }

	public string validFrom { get; set; }

	public string validTo { get; set; }
}
public class CertFormat
{
	public int Stt { get; set; }

	public string status { get; set; }

	public string serialNumber { get; set; }

	public string name { get; set; }

	public string email { get; set; }

	public string validFrom { get; set; }

	public string validTo { get; set; }

	/// <summary>
	/// With default Newtonsoft settings the JSON key keeps this exact spelling, so it won't match a
	/// key spelled credentialID.
	/// </summary>
	public string cerdentialID { get; set; }
}
public class CredentialAuthorizeRequest
{
	public string credentialID { get; set; }

	public int numSignatures { get; set; }

	public Document[] documents { get; set; }

	public string[] hash { get; set; }
}
public class Document
{
	public string document_id { get; set; }

	public string document_name { get; set; }
}
public class CredentialAuthorizeResult
{
	public string SAD { get; set; }
}
public class SignHashRequest
{
	public string credentialID { get; set; }

	public string SAD { get; set; }

	public Document[] documents { get; set; }

	public string[] hash { get; set; }

	public string hashAlgo { get; set; }

	public string signAlgo { get; set; }
}
public class SignHashResult
{
	public string[] signatures { get; set; }
}
public class Hoso
{
	/// <summary>
	/// NoiDung is a public field, not a property; Newtonsoft still serializes public fields by
	/// default.
	/// </summary>
	public NoiDung NoiDung;

	public string CKy_Dvi { get; set; }

	/// <summary>
	/// Creating NoiDung here means a new Hoso, including one built during deserialization, starts
	/// with a non-null NoiDung.
	/// </summary>
	public Hoso()
	{
		NoiDung = new NoiDung();
	}
}
