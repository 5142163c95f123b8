/*
 * Wraps a native Secure Remote Password library behind ISrpService. Most methods turn their string
 * inputs into ASCII bytes and allocate an unmanaged buffer sized from a native length getter or a
 * fixed count. They then call the native function and read the buffer back as a string or bytes.
 * The four AuthStep methods form a chain: AuthStep1 yields private B, AuthStep2 needs it with the
 * verifier to give public B, AuthStep3 needs A and B for the session parameter, and AuthStep4
 * needs all of these for the session key. No state is kept between calls, so callers must carry
 * each value forward.
 */
using System.Runtime.InteropServices;
using System.Text;
using Dorsabex.Domain;

namespace Dorsabex.CommonDotnet
{
    public class SrpService : ISrpService
    {
        /// <summary>
        /// Native entry points; the length getters let buffer sizes follow the native library
        /// instead of fixed values.
        /// </summary>
        private class PInvokeSrpWrapper
        {
            [DllImport("Dorsabex.SecureRemotePassword.PInvoke", EntryPoint = "GenerateRandomData")]
            public static extern int GenerateRandomData(nint returnData, int length);

            [DllImport("Dorsabex.SecureRemotePassword.PInvoke", EntryPoint = "ComputeHash")]
            public static extern int ComputeHash(nint returnData, byte[] input, int length);

            [DllImport("Dorsabex.SecureRemotePassword.PInvoke", EntryPoint = "AuthStep1")]
            public static extern int AuthStep1(nint returnData);

            [DllImport("Dorsabex.SecureRemotePassword.PInvoke", EntryPoint = "AuthStep2")]
            public static extern int AuthStep2(nint returnData, byte[] verifier, byte[] privateB);

            [DllImport("Dorsabex.SecureRemotePassword.PInvoke", EntryPoint = "AuthStep3")]
            public static extern int AuthStep3(nint returnData, byte[] publicA, byte[] publicB);

            [DllImport("Dorsabex.SecureRemotePassword.PInvoke", EntryPoint = "AuthStep4")]
            public static extern int AuthStep4(nint returnData, byte[] publicA, byte[] privateB, byte[] verifier, byte[] sessionParameterU);

            [DllImport("Dorsabex.SecureRemotePassword.PInvoke", EntryPoint = "VerifyOtp")]
            public static extern bool VerifyOtp(byte[] sessionKey, byte[] challenge, byte[] otp);

            [DllImport("Dorsabex.SecureRemotePassword.PInvoke", EntryPoint = "GeneratePassword")]
            public static extern int GeneratePassword(nint returnData, int passwordLength);

            [DllImport("Dorsabex.SecureRemotePassword.PInvoke", EntryPoint = "ToHexStr")]
            public static extern int ToHexStr(nint returnData, byte[] input, int inputLength);

            [DllImport("Dorsabex.SecureRemotePassword.PInvoke", EntryPoint = "FromHexStr")]
            public static extern int FromHexStr(nint returnData, byte[] input, int inputLength);

            [DllImport("Dorsabex.SecureRemotePassword.PInvoke", EntryPoint = "GetPrivateBLength")]
            public static extern int GetPrivateBLength();
            [DllImport("Dorsabex.SecureRemotePassword.PInvoke", EntryPoint = "GetModulusLength")]
            public static extern int GetModulusLength();
            [DllImport("Dorsabex.SecureRemotePassword.PInvoke", EntryPoint = "GetHashLength")]
            public static extern int GetHashLength();
            [DllImport("Dorsabex.SecureRemotePassword.PInvoke", EntryPoint = "GetSessionKeyLength")]
            public static extern int GetSessionKeyLength();
        }

        public string GenerateRandomData(int length)
        {
            // Sizes for the string form of length random bytes, e.g. 32 gives 65.
            var bufferLength = GetMemorySize(length);
            using var returnData = new MemoryPointer(bufferLength);
            PInvokeSrpWrapper.GenerateRandomData(returnData, length);
            return returnData.GetString();
        }

        public string ComputeHash(string input)
        {
            // Uses a fixed 32-byte hash size, not GetHashLength, so the buffer is 65 bytes.
            var bufferLength = GetMemorySize(32);
            using var returnData = new MemoryPointer(bufferLength);
            // Encoding.ASCII turns any non-ASCII character into '?', so such inputs hash as if
            // they held '?'.
            var inputBytes = Encoding.ASCII.GetBytes(input);
            PInvokeSrpWrapper.ComputeHash(returnData, inputBytes, input.Length);
            return returnData.GetString();
        }

        public PrivateB AuthStep1()
        {
            // Private B is read back as a string, so its byte length goes through GetMemorySize.
            var expectedSize = PInvokeSrpWrapper.GetPrivateBLength();
            var bufferLength = GetMemorySize(expectedSize);
            using var returnData = new MemoryPointer(bufferLength);
            PInvokeSrpWrapper.AuthStep1(returnData);
            return PrivateB.FromString(returnData.GetString());
        }

        public PublicB AuthStep2(TokenVerifier tokenVerifier, PrivateB privateB)
        {
            var expectedSize = PInvokeSrpWrapper.GetModulusLength();
            var bufferLength = GetMemorySize(expectedSize);
            using var returnData = new MemoryPointer(bufferLength);
            // Passes the string forms of the values as ASCII bytes, not decoded numbers.
            var tokenVerifierBytes = Encoding.ASCII.GetBytes(tokenVerifier.Value);
            var privateBBytes = Encoding.ASCII.GetBytes(privateB.Value);

            // The verifier and private B must be the same pair that AuthStep4 later uses, or the
            // session key will not match.
            PInvokeSrpWrapper.AuthStep2(returnData, tokenVerifierBytes, privateBBytes);
            return PublicB.FromString(returnData.GetString());
        }

        public SessionParameter AuthStep3(PublicA publicA, PublicB publicB)
        {
            // The session parameter has hash size, so the buffer follows GetHashLength.
            var expectedSize = PInvokeSrpWrapper.GetHashLength();
            var bufferLength = GetMemorySize(expectedSize);
            using var returnData = new MemoryPointer(bufferLength);
            var publicABytes = Encoding.ASCII.GetBytes(publicA.Value);
            var publicBBytes = Encoding.ASCII.GetBytes(publicB.Value);

            PInvokeSrpWrapper.AuthStep3(returnData, publicABytes, publicBBytes);
            return SessionParameter.FromString(returnData.GetString());
        }

        public SessionKey AuthStep4(PublicA publicA, PrivateB privateB, TokenVerifier tokenVerifier, SessionParameter sessionParameter)
        {
            // Sizes the buffer from the native session-key length, in string form.
            var expectedSize = PInvokeSrpWrapper.GetSessionKeyLength();
            var bufferLength = GetMemorySize(expectedSize);
            using var returnData = new MemoryPointer(bufferLength);
            var publicABytes = Encoding.ASCII.GetBytes(publicA.Value);
            var privateBBytes = Encoding.ASCII.GetBytes(privateB.Value);
            var tokenVerifierBytes = Encoding.ASCII.GetBytes(tokenVerifier.Value);
            var sessionParameterBytes = Encoding.ASCII.GetBytes(sessionParameter.Value);

            PInvokeSrpWrapper.AuthStep4(returnData, publicABytes, privateBBytes, tokenVerifierBytes, sessionParameterBytes);
            return SessionKey.FromString(returnData.GetString());
        }

        public bool VerifyOtp(SessionKey sessionKey, string challenge, Otp otp)
        {
            var sessionKeyBytes = Encoding.ASCII.GetBytes(sessionKey.Value);
            var challengeBytes = Encoding.ASCII.GetBytes(challenge);
            var otpBytes = Encoding.ASCII.GetBytes(otp.Value);

            // Returns the native verdict directly; no buffer is needed because only a bool comes
            // back.
            return PInvokeSrpWrapper.VerifyOtp(sessionKeyBytes, challengeBytes, otpBytes);
        }

        public string GeneratePassword(int passwordLength)
        {
            // One character per password position plus one for the NUL, e.g. 12 gives 13 bytes; no
            // doubling, since the output is not hex.
            var bufferLength = passwordLength + 1;
            using var returnData = new MemoryPointer(bufferLength);
            PInvokeSrpWrapper.GeneratePassword(returnData, passwordLength);

            return returnData.GetString();
        }

        private int GetMemorySize(int length)
        {
            // Two characters per byte plus one for the NUL, as in ToHexStr, e.g. 32 gives 65.
            return length * 2 + 1;
        }

        public byte[] ToHexStr(byte[] input)
        {
            var expectedSize = 2 * input.Length + 1;
            using var returnData = new MemoryPointer(expectedSize);
            PInvokeSrpWrapper.ToHexStr(returnData, input, input.Length);

            // Copies the whole buffer, NUL included, so 3 input bytes give a 7-byte result.
            var copyData = new byte[expectedSize];
            Marshal.Copy(returnData, copyData, 0, expectedSize);

            return copyData;
        }

        public byte[] FromHexStr(byte[] inputHex)
        {
            // Two hex digits make one byte; an odd length drops the last digit from the size. The
            // buffer has one more byte for the NUL that the native call writes.
            var expectedSize = inputHex.Length / 2;
            using var returnData = new MemoryPointer(expectedSize + 1);
            PInvokeSrpWrapper.FromHexStr(returnData, inputHex, inputHex.Length);

            var copyData = new byte[expectedSize];
            // Copies only the decoded bytes and leaves out the NUL, e.g. six hex digits give three
            // bytes.
            Marshal.Copy(returnData, copyData, 0, expectedSize);

            return copyData;
        }
    }
}
