/*
 * The public value the token sends back with its answer, as text.
 */
namespace Dorsabex.Domain
{
    public sealed record PublicA(string Value);
}
