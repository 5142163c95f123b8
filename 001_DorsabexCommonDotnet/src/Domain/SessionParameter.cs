/*
 * A session parameter held as text; FromString wraps a string unchanged.
 */
namespace Dorsabex.Domain
{
    public sealed record SessionParameter(string Value)
    {
        public static SessionParameter FromString(string value) => new(value);
    }
}
