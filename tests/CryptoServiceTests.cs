/*
 * Round-trips data through CryptoService with a fixed 32-byte key under both values of the boolean
 * flag. It then checks that decrypting with a different key, or encrypting with a 5-byte key,
 * throws CryptographicException.
 */
using System.Security.Cryptography;
using System.Text;
using Dorsabex.CommonDotnet;

namespace Dorsabex.Tests;

public class CryptoServiceTests
{
    private readonly CryptoService _cryptoService = new();
    private readonly byte[] _key = Encoding.ASCII.GetBytes("0123456789abcdef0123456789abcdef");

    [Fact]
    public void DecryptGivesBackWhatWasEncrypted()
    {
        var data = Encoding.ASCII.GetBytes("twenty bytes of text");
        // The flag-false round trip uses only this input, whose length is an exact multiple of 16
        // bytes; the 20-byte text is used only with true.
        var blocks = Encoding.ASCII.GetBytes("thirty-two bytes, two AES blocks");

        Assert.Equal(data, _cryptoService.DecryptData(_cryptoService.EncryptData(data, _key, true), _key, true));
        Assert.Equal(blocks, _cryptoService.DecryptData(_cryptoService.EncryptData(blocks, _key, false), _key, false));
    }

    [Fact]
    public void WrongKeyAndUnsupportedKeyThrow()
    {
        var data = Encoding.ASCII.GetBytes("twenty bytes of text");
        var wrongKey = Encoding.ASCII.GetBytes("fedcba9876543210fedcba9876543210");

        // The decrypt must throw with a different key of the same length, rather than return
        // altered bytes.
        Assert.Throws<CryptographicException>(() => _cryptoService.DecryptData(_cryptoService.EncryptData(data, _key, true), wrongKey, true));
        Assert.Throws<CryptographicException>(() => _cryptoService.EncryptData(data, new byte[5], true));
    }
}
