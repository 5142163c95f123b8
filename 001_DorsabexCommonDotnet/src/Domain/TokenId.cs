/*
 * A token's identifier as text; the database uses it as the primary key.
 */
namespace Dorsabex.Domain
{
    public sealed record TokenId(string Value);
}
