/*
 * Encrypts and decrypts byte arrays by calling a native library through P/Invoke. Each method
 * sizes an unmanaged output buffer, passes that buffer's capacity by reference, and throws a
 * CryptographicException when the native call returns a non-zero code. It then copies as many
 * bytes as the native side reports back. The buffer is disposed when the method exits, including
 * when it throws.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Dorsabex.CommonDotnet
{
    public class CryptoService : ICryptoService
    {
        /// <summary>
        /// Native entry points; the library is loaded by name when one of them is first called.
        /// </summary>
        private class PInvokeCryptoWrapper
        {
            [DllImport("Dorsabex.CryptoServices.PInvoke", EntryPoint = "EncryptData")]
            public static extern int EncryptData(nint returnData, ref nint returnDataLength, byte[] data, int dataLength, byte[] key, int keyLength, bool padding);
            [DllImport("Dorsabex.CryptoServices.PInvoke", EntryPoint = "DecryptData")]
            public static extern int DecryptData(nint returnData, ref nint returnDataLength, byte[] encryptedData, int encryptedDataLength, byte[] key, int keyLength, bool padding);
            [DllImport("Dorsabex.CryptoServices.PInvoke", EntryPoint = "GetAesBlockLength")]
            public static extern int GetAesBlockLength();
        }

        public byte[] EncryptData(byte[] data, byte[] key, bool padding)
        {
            // Adds one block to the plaintext length, leaving room for padding, e.g. 20 data bytes
            // with a 16-byte block give a 36-byte buffer.
            var bufferLength = data.Length + PInvokeCryptoWrapper.GetAesBlockLength();
            using var returnData = new MemoryPointer(bufferLength);
            // Starts as the buffer's capacity; its value after the call sets how many bytes are
            // copied into the result.
            nint returnDataLength = bufferLength;
            // A non-zero return code is a failure, and the buffer holds no ciphertext.
            if (PInvokeCryptoWrapper.EncryptData(returnData, ref returnDataLength, data, data.Length, key, key.Length, padding) != 0)
            {
                throw new CryptographicException("Encryption failed.");
            }

            var copyData = new byte[returnDataLength];
            Marshal.Copy(returnData, copyData, 0, (int)returnDataLength);

            return copyData;
        }

        public byte[] DecryptData(byte[] encryptedData, byte[] key, bool padding)
        {
            // The output buffer is the size of the ciphertext; only the length reported back after
            // the call is copied.
            var bufferLength = encryptedData.Length;
            using var returnData = new MemoryPointer(bufferLength);
            nint returnDataLength = bufferLength;
            if (PInvokeCryptoWrapper.DecryptData(returnData, ref returnDataLength, encryptedData, encryptedData.Length, key, key.Length, padding) != 0)
            {
                throw new CryptographicException("Decryption failed.");
            }

            var copyData = new byte[returnDataLength];
            Marshal.Copy(returnData, copyData, 0, (int)returnDataLength);

            return copyData;
        }
    }
}
