/*
 * A user name linked to a token; EF's convention makes Id the generated key.
 */
namespace Dorsabex.Database
{
    public class DomainUser
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
    }
}
