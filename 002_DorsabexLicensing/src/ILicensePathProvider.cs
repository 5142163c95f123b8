/*
 * Contract for a component that supplies a single path string.
 */
namespace Dorsabex.Licensing;

internal interface ILicensePathProvider
{
    string GetPath();
}
