/*
 * Builds a licence validator through AddLicensing, pointed at a fresh temporary folder. A file
 * named License can be written there first, holding version, maximum tokens, expiration and a
 * base64 signature, one per line. The tests check that a made-up 256-byte signature validates as
 * false, and that a missing file or a non-numeric token count makes Validate throw
 * LicenseLoadException.
 */
using Dorsabex.Licensing;
using Microsoft.Extensions.DependencyInjection;

namespace Dorsabex.Tests;

public class LicensingTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own folder, and Dispose
    /// deletes it.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    private ILicenseValidator CreateValidator(string? licenseText)
    {
        // With null, no file is written and the folder stays empty, which gives the
        // missing-licence case.
        if (licenseText != null)
        {
            File.WriteAllText(Path.Combine(_folder, "License"), licenseText);
        }
        return new ServiceCollection()
            .AddLogging()
            .AddLicensing(_ => _folder)
            .BuildServiceProvider()
            .GetRequiredService<ILicenseValidator>();
    }

    [Fact]
    public async Task ForeignSignatureIsNotValid()
    {
        var signature = Convert.ToBase64String(new byte[256]);
        var validator = CreateValidator($"1.0.0.0\n5\n2030-01-01\n{signature}\n");

        Assert.False(await validator.Validate());
    }

    [Fact]
    public async Task MissingOrMalformedLicenseIsNotLoaded()
    {
        await Assert.ThrowsAsync<LicenseLoadException>(() => CreateValidator(null).Validate());
        // "many" cannot be read as the maximum token count.
        await Assert.ThrowsAsync<LicenseLoadException>(() => CreateValidator("1.0.0.0\nmany\n2030-01-01\nAAAA\n").Validate());
    }

    public void Dispose() => Directory.Delete(_folder, true);
}
