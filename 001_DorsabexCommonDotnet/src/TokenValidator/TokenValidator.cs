/*
 * Runs the server side of an SRP login over ISrpService. CreateChallenge makes a random challenge,
 * a new private B and the matching public B, and returns all three in a Challenge.
 * ValidateResponse takes that same private B and the challenge back. It recomputes public B, then
 * derives the session parameter and session key, and checks the OTP against the key and challenge.
 * Nothing is stored between the two calls, so the caller must keep private B and pass it back.
 */
using Microsoft.Extensions.Logging;
using Dorsabex.Domain;

namespace Dorsabex.CommonDotnet.TokenValidator
{
    public class TokenValidator : ITokenValidator
    {
        private const int CHALLENGE_LENGTH = 32;

        private readonly ISrpService _srpService;
        private readonly ILogger<TokenValidator> _logger;

        public TokenValidator(
            ISrpService srpService,
            ILogger<TokenValidator> logger)
        {
            _srpService = srpService;
            _logger = logger;
        }

        public Challenge CreateChallenge(TokenVerifier tokenVerifier)
        {
            _logger.LogInformation("Creating challenge for token verifier {TokenVerifier}", tokenVerifier);
            // 32 random bytes, returned in string form (65-byte native buffer).
            var challenge = _srpService.GenerateRandomData(CHALLENGE_LENGTH);
            _logger.LogDebug("Generated challenge {Challenge}", challenge);
            var privateB = _srpService.AuthStep1();
            _logger.LogDebug("Generated private B");
            var publicB = _srpService.AuthStep2(tokenVerifier, privateB);
            _logger.LogDebug("Generated public B {PublicB}", publicB);

            return new Challenge(challenge, publicB, privateB);
        }

        public (bool isValid, SessionKey sessionKey) ValidateResponse(
            string challengeId,
            TokenVerifier tokenVerifier,
            PrivateB privateB,
            PublicA publicA,
            Otp otp)
        {
            _logger.LogInformation("Validating response for challenge {ChallengeId} and token verifier {TokenVerifier}", challengeId, tokenVerifier);
            // Public B is rebuilt from the verifier and private B instead of being passed in, so a
            // different private B gives a different B and the OTP check fails.
            var publicB = _srpService.AuthStep2(tokenVerifier, privateB);
            _logger.LogDebug("Generated public B {PublicB}", publicB);
            // Each step needs the result of the one before: u from A and B, then the key from A,
            // private B, the verifier and u.
            var sessionU = _srpService.AuthStep3(publicA, publicB);
            _logger.LogDebug("Generated session parameter U {SessionParameterU}", sessionU);
            var sessionKey = _srpService.AuthStep4(publicA, privateB, tokenVerifier, sessionU);
            _logger.LogDebug("Generated session key");

            // The challenge id is used as the OTP challenge string. The session key is returned
            // even when the check fails.
            var result = (isValid: _srpService.VerifyOtp(sessionKey, challengeId, otp), sessionKey);

            _logger.LogInformation("Response validation result {IsValid} for challenge {ChallengeId}", result.isValid, challengeId);

            return result;
        }
    }
}
