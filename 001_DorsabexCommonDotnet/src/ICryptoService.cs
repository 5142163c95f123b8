/*
 * Declares symmetric encryption and decryption of byte arrays with a key.
 */
namespace Dorsabex.CommonDotnet
{
    public interface ICryptoService
    {
        byte[] EncryptData(byte[] data, byte[] key, bool padding);
        byte[] DecryptData(byte[] encryptedData, byte[] key, bool padding);
    }
}
