/*
 * Contract that asynchronously reports whether the current license passes verification.
 */
using System.Threading.Tasks;

namespace Dorsabex.Licensing;

public interface ILicenseValidator
{
    Task<bool> Validate();
}
