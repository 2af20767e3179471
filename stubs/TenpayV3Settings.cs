// Stand-in for SKIT.FlurlHttpClient.Wechat.TenpayV3 (not served here): the platform certificate store.
using System.Collections.Concurrent;
using SKIT.FlurlHttpClient.Wechat.TenpayV3.Models;

namespace SKIT.FlurlHttpClient.Wechat.TenpayV3.Settings;

public readonly record struct CertificateEntry(string Algorithm, string SerialNumber, string Certificate, DateTimeOffset ExpireTime)
{
    public static CertificateEntry Parse(string algorithm, QueryCertificatesResponse.Types.Certificate certificate) =>
        new(algorithm, certificate.SerialNumber!, certificate.EncryptCertificate!.CipherText!, certificate.ExpireTime);
}

public interface ICertificateManager
{
    CertificateEntry? GetEntry(string serialNumber);
    void AddEntry(CertificateEntry entry);
}

public class InMemoryCertificateManager : ICertificateManager
{
    private readonly ConcurrentDictionary<string, CertificateEntry> _entries = new();

    public CertificateEntry? GetEntry(string serialNumber) => _entries.TryGetValue(serialNumber, out var entry) ? entry : null;

    public void AddEntry(CertificateEntry entry) => _entries[entry.SerialNumber] = entry;
}
