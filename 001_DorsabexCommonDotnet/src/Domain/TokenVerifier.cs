/*
 * A token's stored verifier, as text, used to make and check challenges.
 */
namespace Dorsabex.Domain
{
    public sealed record TokenVerifier(string Value);
}
