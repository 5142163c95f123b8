/*
 * A stored token: its id as the key, its verifier, and the user names allowed to log in with it.
 */
using Dorsabex.Domain;

namespace Dorsabex.Database
{
    public class Token
    {
        public TokenId TokenKey { get; set; } = null!;
        public TokenVerifier VerifierKey { get; set; } = null!;
        public ICollection<DomainUser> DomainUsers { get; set; } = new List<DomainUser>();
    }
}
