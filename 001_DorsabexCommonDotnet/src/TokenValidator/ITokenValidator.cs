/*
 * Declares creating an SRP challenge for a verifier and checking the response to it.
 */
using Dorsabex.Domain;

namespace Dorsabex.CommonDotnet.TokenValidator
{
    public interface ITokenValidator
    {
        Challenge CreateChallenge(TokenVerifier tokenVerifier);
        (bool isValid, SessionKey sessionKey) ValidateResponse(string challengeId, TokenVerifier tokenVerifier, PrivateB privateB, PublicA publicA, Otp otp);
    }
}
