/*
 * IXmlSigning implementation that signs nothing: it returns no certificate, reports every file as
 * unsigned and fails every user signature check. Its sign and unsign calls do nothing.
 */
namespace ZenlaVo.Common.DinaMap.Interfaces
{
	using System.Security.Cryptography.X509Certificates;
	
	public class DefaultXmlSigning : IXmlSigning
	{
		public string CertName { get; set; }

		public X509Certificate CertPK { get; set; }

		public string DirCert { get; set; }

		public X509Certificate2 GetCert()
		{
			return null;
		}

		public SignedState XmlDocumentIsSigned(string file)
		{
			return SignedState.SIGNED_NO;
		}

		public void SignXmlDocument(string file)
		{
		}

		public void UnsignXmlDocument(string file)
		{
		}

		public bool VerifySignatureForUser(string fileName)
		{
			return false;
		}
	}
}
