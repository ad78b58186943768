// Stand-in for the Mentalis security library (Org.Mentalis.Security.Certificates): a certificate
// store of the current user and its certificates, read through the framework's X509Store.
using System.Security.Cryptography.X509Certificates;

namespace Org.Mentalis.Security.Certificates
{
    public class Certificate
    {
        private readonly X509Certificate2 certificate;

        internal Certificate(X509Certificate2 certificate)
        {
            this.certificate = certificate;
        }

        public X509Certificate ToX509()
        {
            return certificate;
        }
    }

    public class CertificateStore
    {
        private readonly string name;

        public CertificateStore(string store)
        {
            name = store;
        }

        public Certificate[] EnumCertificates()
        {
            X509Store store = new X509Store(name, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                Certificate[] certificates = new Certificate[store.Certificates.Count];
                for (int i = 0; i < certificates.Length; i++)
                    certificates[i] = new Certificate(store.Certificates[i]);
                return certificates;
            }
            finally
            {
                store.Close();
            }
        }
    }
}
