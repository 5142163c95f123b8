/*
 * Checks a license's signature: it fetches the license from the injected provider, rebuilds the
 * signed bytes with SerializeLicense, and verifies the stored Checksum against them with an
 * embedded RSA public key. The key is parsed lazily and released in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Dorsabex.Licensing;

public class LicenseValidator : ILicenseValidator, IDisposable
{
    private readonly ILicenseProvider _licenseProvider;
    private readonly ILogger<LicenseValidator> _logger;

    private const string _publicKey = """
        -----BEGIN PUBLIC KEY-----
        MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAmmLzyFYgBpTbyq8tMJUm
        d25uFKoWBxLXqeQMvSaws0+UXoSr7LMBkTjCoF2j/U0tAmileo76Og0fJpuCzjAk
        yM9xlErb+UVxo3rafYGa48j60YyWdLuFPJvo9TpuCu0bsKfcciicAY6i2abn7F7N
        zv3+qSILe6NyKyyxB0LWgvlQZKN4PEDHPmiYEpOOecuoMYxB49uW0GEvoM4ivwhO
        tL0Bx++Rap9th8anQCSqUnfebKRM2kOsH0sy/aTNgoIL4FruBImfJVMJHfA/LiKc
        moDGIrfOI5I2aUYYMpRvc3X/rpevmIe/b2A6Z67p5Pe6RHom4TJWfQFrfhJt4JKe
        IQIDAQAB
        -----END PUBLIC KEY-----
        """;

    /// <summary>
    /// Created on the first Validate call, so constructing the validator never parses the PEM.
    /// </summary>
    private readonly Lazy<System.Security.Cryptography.RSA> _rsa = new(() => {
        var rsa = System.Security.Cryptography.RSA.Create();
        rsa.ImportFromPem(_publicKey);
        return rsa;
    });

    public LicenseValidator(ILicenseProvider licenseProvider, ILogger<LicenseValidator> logger)
    {
        _licenseProvider = licenseProvider;
        _logger = logger;
    }


    public async Task<bool> Validate()
    {
        var license = await _licenseProvider.GetLicense();
        var data = SerializeLicense(license);

        // Checksum holds the signature itself, not a hash; verification uses SHA-256 with PKCS#1
        // v1.5 padding and returns false rather than throwing on a mismatch.
        var result = _rsa.Value.VerifyData(
            data,
            license.Checksum,
            System.Security.Cryptography.HashAlgorithmName.SHA256,
            System.Security.Cryptography.RSASignaturePadding.Pkcs1
        );

        _logger.LogInformation("License validation result: {ValidationResult}", result);

        return result;
    }

    /// <summary>
    /// Field order and types fix the signed byte layout, so reordering them makes every existing
    /// license fail verification. A version parsed from 1.2 writes -1 for Build and Revision.
    /// </summary>
    public static byte[] SerializeLicense(License license)
    {
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);

        writer.Write(license.Version.Major);
        writer.Write(license.Version.Minor);
        writer.Write(license.Version.Build);
        writer.Write(license.Version.Revision);

        writer.Write(license.MaximumTokens);
        writer.Write(license.Expiration.Ticks);

        return stream.ToArray();
    }

    public void Dispose()
    {
        // Avoids creating the key only to dispose it.
        if (_rsa.IsValueCreated)
        {
            _rsa.Value.Dispose();
        }
    }
}
