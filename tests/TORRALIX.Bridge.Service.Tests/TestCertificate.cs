/*
 * Generates a 2048-bit RSA key and signs a SHA-256 certificate for a random subject. That subject
 * is what RunningService writes as certificateSubject.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace TORRALIX.Bridge.Service.Tests;

/// <summary>A self-signed server-authentication certificate in the current user's store, for the service's HTTPS mode; removed on dispose.</summary>
internal sealed class TestCertificate : IDisposable
{
    private readonly X509Certificate2 m_certificate;

    public string Subject { get; } = $"CN=torralix-test-{Guid.NewGuid():N}";

    public TestCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest(Subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
        // The certificate is valid from a day ago to a day ahead, so small clock differences do
        // not matter while the test runs.
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        // Reloading through a PFX export with PersistKeySet stores the private key along with the
        // certificate.
        m_certificate = X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Add(m_certificate);
    }

    public void Dispose()
    {
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Remove(m_certificate);
        m_certificate.Dispose();
    }
}
