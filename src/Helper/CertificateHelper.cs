using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace QuaviNia.XTime.Common.Helper.Crypt;

public static class CertificateHelper
{
    // pkcsCert: a base64 PKCS#12 certificate; returns [PEM private key, serial number], or [null, null] when it won't open.
    public static string?[] GetPrivateKeyAndSerialNumber(string pkcsCert, string password)
    {
        try
        {
            using var certificate = X509CertificateLoader.LoadPkcs12(Convert.FromBase64String(pkcsCert), password, X509KeyStorageFlags.Exportable);
            using var key = certificate.GetRSAPrivateKey();
            return [key?.ExportPkcs8PrivateKeyPem(), certificate.SerialNumber];
        }
        catch (CryptographicException)
        {
            return [null, null];
        }
    }
}
