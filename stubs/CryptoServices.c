/* Stand-in for the maker's native library Dorsabex.CryptoServices.PInvoke, which is not to be had:
 * the entry points that CryptoService declares, AES in ECB mode over OpenSSL's libcrypto. */
#include <stdint.h>
#include <openssl/evp.h>

#define AES_BLOCK_LENGTH 16

int GetAesBlockLength(void)
{
    return AES_BLOCK_LENGTH;
}

static const EVP_CIPHER *cipher_for(int keyLength)
{
    switch (keyLength)
    {
    case 16: return EVP_aes_128_ecb();
    case 24: return EVP_aes_192_ecb();
    case 32: return EVP_aes_256_ecb();
    default: return NULL;
    }
}

/* *returnDataLength is the buffer's capacity going in and the bytes written coming out. */
static int aes_ecb(int encrypt, unsigned char *returnData, intptr_t *returnDataLength,
                 const unsigned char *data, int dataLength, const unsigned char *key, int keyLength, int padding)
{
    const EVP_CIPHER *cipher = cipher_for(keyLength);
    intptr_t capacity = *returnDataLength;
    int written = 0, finalWritten = 0, ok = 0;
    *returnDataLength = 0;
    if (cipher == NULL || dataLength < 0 || capacity < (intptr_t)dataLength + (encrypt && padding ? AES_BLOCK_LENGTH : 0))
        return 1;

    EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
    if (ctx != NULL
        && EVP_CipherInit_ex(ctx, cipher, NULL, key, NULL, encrypt)
        && EVP_CIPHER_CTX_set_padding(ctx, padding != 0)
        && EVP_CipherUpdate(ctx, returnData, &written, data, dataLength)
        && EVP_CipherFinal_ex(ctx, returnData + written, &finalWritten))
    {
        *returnDataLength = written + finalWritten;
        ok = 1;
    }
    EVP_CIPHER_CTX_free(ctx);
    return ok ? 0 : 1;
}

int EncryptData(unsigned char *returnData, intptr_t *returnDataLength, const unsigned char *data, int dataLength,
                const unsigned char *key, int keyLength, int padding)
{
    return aes_ecb(1, returnData, returnDataLength, data, dataLength, key, keyLength, padding);
}

int DecryptData(unsigned char *returnData, intptr_t *returnDataLength, const unsigned char *encryptedData,
                int encryptedDataLength, const unsigned char *key, int keyLength, int padding)
{
    return aes_ecb(0, returnData, returnDataLength, encryptedData, encryptedDataLength, key, keyLength, padding);
}
