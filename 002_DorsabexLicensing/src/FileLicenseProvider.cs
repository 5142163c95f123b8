/*
 * Loads a license from a file named License in a configured folder, reading it as text and handing
 * parsing to StringLicenseProvider.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Dorsabex.Licensing;

public class FileLicenseProvider : ILicenseProvider
{
    private readonly string _licenseFilePath;
    private readonly ILogger<FileLicenseProvider> _logger;

    public FileLicenseProvider(
        ILogger<FileLicenseProvider> logger,
        string licenseFolder
    )
    {
        _logger = logger;
        _licenseFilePath = Path.Combine(licenseFolder, "License");
    }

    public async Task<License> GetLicense()
    {
        if (!File.Exists(_licenseFilePath))
        {
            _logger.LogError("License file does not exist");
            // A missing file is logged and raised as LicenseLoadException, the same type the
            // parser throws.
            throw new LicenseLoadException("License file does not exist");
        }

        using var licenseStream = File.OpenRead(_licenseFilePath);

        // An empty file gets past the existence check but then fails with ArgumentException in the
        // StringLicenseProvider constructor.
        var licenseContent = await new StreamReader(licenseStream).ReadToEndAsync();

        var licenseProvider = new StringLicenseProvider(_logger, licenseContent);
        return await licenseProvider.GetLicense();
    }
}
