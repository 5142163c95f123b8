/*
 * Abstracts where a license comes from, file or in-memory text.
 */
using System.Threading.Tasks;

namespace Dorsabex.Licensing;

public interface ILicenseProvider
{
    Task<License> GetLicense();
}
