using System;

namespace Dorsabex.Licensing;

/// <summary>
/// The licence fields and the signature over them.
/// </summary>
public record License(Version Version, int MaximumTokens, DateTime Expiration, byte[] Checksum);
