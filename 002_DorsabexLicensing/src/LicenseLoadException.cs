/*
 * Loading a licence throws this when the file is missing or a field cannot be parsed.
 */
using System;

namespace Dorsabex.Licensing;

public class LicenseLoadException : Exception
{
    public LicenseLoadException(string message) : base(message)
    {
    }
}
