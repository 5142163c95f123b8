/*
 * Reads tokens through the injected Entity Framework Core context, either to return a token's
 * verifier or to check that a token is linked to a user with a given name.
 */
using Microsoft.EntityFrameworkCore;
using Dorsabex.CommonDotnet;
using Dorsabex.Database;
using Dorsabex.Domain;

namespace Dorsabex.LoginService.Server
{
    public class TokenRepository : ITokenRepository
    {
        private readonly DefaultDbContext _dbContext;

        public TokenRepository(DefaultDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<TokenVerifier?> GetTokenVerifier(TokenId tokenId, CancellationToken cancellationToken)
        {
            Token? token = await _dbContext.Token.Where(t => t.TokenKey == tokenId).FirstOrDefaultAsync(cancellationToken);

            // Yields null when no token has the given identifier.
            return token?.VerifierKey;
        }

        public async Task<bool> VerifyUserName(TokenId tokenId, string userName, CancellationToken cancellationToken)
        {
            // The user-name match is part of the query, so a token that exists but has no linked
            // user with that name also gives false.
            Token? token = await _dbContext.Token.Where(t => t.TokenKey == tokenId && t.DomainUsers.Any(u => u.Name == userName)).Include(t => t.DomainUsers).FirstOrDefaultAsync(cancellationToken);
            
            return token != null;
        }
    }
}
