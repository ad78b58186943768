/*
 * SignedState has three states, plus SignedOk, an alias equal to SIGNED_OK. IXmlSigning holds
 * certificate settings and offers sign, unsign, signed-state and user-verification calls, each
 * taking a file string.
 */
using System.Security.Cryptography.X509Certificates;

namespace ZenlaVo.Common.DinaMap.Interfaces
{
    public enum SignedState
    {
        SIGNED_NO,
        SIGNED_OK,
        SIGNED_ERROR,
        SignedOk = SIGNED_OK
    }

    public interface IXmlSigning
    {
        string CertName { get; set; }
        X509Certificate CertPK { get; set; }
        string DirCert { get; set; }

        X509Certificate2 GetCert();
        SignedState XmlDocumentIsSigned(string file);
        void SignXmlDocument(string file);
        void UnsignXmlDocument(string file);
        bool VerifySignatureForUser(string file);
    }
}
