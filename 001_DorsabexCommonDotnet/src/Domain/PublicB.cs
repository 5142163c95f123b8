/*
 * The public value the server sends out with each challenge, as text.
 */
namespace Dorsabex.Domain
{
    public sealed record PublicB(string Value)
    {
        public static PublicB FromString(string value) => new(value);
    }
}
