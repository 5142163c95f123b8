/*
 * Parses license text as four lines in fixed order: version, token limit, expiration and a Base64
 * signature. Each line that fails to parse is logged and raised as LicenseLoadException, and any
 * lines after the fourth are ignored.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Dorsabex.Licensing;

public class StringLicenseProvider : ILicenseProvider
{
    private readonly string _licenseText;
    private readonly ILogger _logger;

    public StringLicenseProvider(
        ILogger logger,
        string licenseText
    )
    {
        // Whitespace-only text is rejected here with ArgumentException, before any parsing.
        if (string.IsNullOrWhiteSpace(licenseText))
        {
            throw new ArgumentException("License text cannot be null or empty", nameof(licenseText));
        }
        _logger = logger;
        _licenseText = licenseText;
    }

    public async Task<License> GetLicense()
    {
        using var streamReader = new StringReader(_licenseText);

        // ReadLineAsync yields null once the text runs out, so a missing line fails its TryParse
        // and lands in the matching error branch.
        if(!Version.TryParse(await streamReader.ReadLineAsync(), out var version))
        {
            _logger.LogError("Could not parse version");
            throw new LicenseLoadException("Could not parse version");
        }

        if(!int.TryParse(await streamReader.ReadLineAsync(), out var maximumTokens))
        {
            _logger.LogError("Could not parse tokens");
            throw new LicenseLoadException("Could not parse tokens");
        }

        // Parsed with the current culture's date rules, so the accepted format depends on the
        // machine.
        if(!DateTime.TryParse(await streamReader.ReadLineAsync(), out var expiration))
        {
            _logger.LogError("Could not parse expiration");
            throw new LicenseLoadException("Could not parse expiration");
        }

        if(await streamReader.ReadLineAsync() is not string checksumString)
        {
            _logger.LogError("Could not parse checksum");
            throw new LicenseLoadException("Could not parse checksum");
        }

        // A line that is not valid Base64 throws FormatException here instead of
        // LicenseLoadException.
        var checksum = Convert.FromBase64String(checksumString);

        _logger.LogInformation(
            "Retrieved license {Version}, {MaximumTokens}, {Expiration}",
            version,
            maximumTokens,
            expiration
        );

        return new License(version, maximumTokens, expiration, checksum);
    }
}
