/*
 * A session key held as text; FromString wraps a string unchanged.
 */
namespace Dorsabex.Domain
{
    public sealed record SessionKey(string Value)
    {
        public static SessionKey FromString(string value) => new(value);
    }
}
