/*
 * Declares the server side of a Secure Remote Password exchange: private B, public B from the
 * verifier, session parameter from A and B, then session key. It also declares OTP checking,
 * hashing, random data, password generation and hex conversion.
 */
using Dorsabex.Domain;

namespace Dorsabex.CommonDotnet
{
    public interface ISrpService
    {
        PrivateB AuthStep1();
        PublicB AuthStep2(TokenVerifier tokenVerifier, PrivateB privateB);
        SessionParameter AuthStep3(PublicA publicA, PublicB publicB);
        SessionKey AuthStep4(PublicA publicA, PrivateB privateB, TokenVerifier tokenVerifier, SessionParameter sessionParameter);
        string ComputeHash(string input);
        string GenerateRandomData(int length);
        bool VerifyOtp(SessionKey sessionKey, string challenge, Otp otp);
        string GeneratePassword(int passwordLength);
        byte[] ToHexStr(byte[] input);
        byte[] FromHexStr(byte[] inputHex);
    }
}
