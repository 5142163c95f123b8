/*
 * The server's private challenge value, as text; FromString wraps a string unchanged.
 */
namespace Dorsabex.Domain
{
    public sealed record PrivateB(string Value)
    {
        public static PrivateB FromString(string value) => new(value);
    }
}
