/*
 * The one-time password that the token sends back to answer a challenge.
 */
namespace Dorsabex.Domain
{
    public sealed record Otp(string Value);
}
