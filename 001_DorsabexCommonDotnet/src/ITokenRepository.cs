/*
 * Declares an async lookup by token id that may return no verifier.
 */
using Dorsabex.Domain;

namespace Dorsabex.CommonDotnet
{
    public interface ITokenRepository
    {
        Task<TokenVerifier?> GetTokenVerifier(TokenId tokenId, CancellationToken cancellationToken);
    }
}
