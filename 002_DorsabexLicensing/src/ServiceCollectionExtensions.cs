/*
 * Registers the file-based provider and the validator as singletons. The basePath callback runs
 * once, when ILicenseProvider is first resolved, and supplies the folder holding the License file.
 */
using System;
using Microsoft.Extensions.DependencyInjection;

namespace Dorsabex.Licensing;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddLicensing(
        this IServiceCollection services,
        Func<IServiceProvider, string> basePath
    )
    {
        services.AddSingleton<ILicenseProvider>(provider =>
        {
            return new FileLicenseProvider(
                provider.GetRequiredService<Microsoft.Extensions.Logging.ILogger<FileLicenseProvider>>(),
                basePath(provider)
            );
        });
        // The container injects the provider registered above and disposes the validator at
        // shutdown.
        services.AddSingleton<ILicenseValidator, LicenseValidator>();

        return services;
    } 

}
