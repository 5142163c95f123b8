/* Stand-in for the maker's native library Dorsabex.SecureRemotePassword.PInvoke, which is not to be
 * had: the entry points that SrpService declares, SRP-6a over the 2048-bit group of RFC 5054 (g = 2)
 * with H = SHA-256, on OpenSSL's libcrypto. Every SRP value goes in and out as fixed-width lowercase
 * hex; PAD(x) is x left-padded with zeros to the modulus length. */
#define OPENSSL_SUPPRESS_DEPRECATED
#include <stdlib.h>
#include <string.h>
#include <openssl/bn.h>
#include <openssl/crypto.h>
#include <openssl/evp.h>
#include <openssl/rand.h>
#include <openssl/srp.h>

#define PRIVATE_B_LENGTH 32
#define MODULUS_LENGTH 256
#define HASH_LENGTH 32

int GetPrivateBLength(void) { return PRIVATE_B_LENGTH; }
int GetModulusLength(void) { return MODULUS_LENGTH; }
int GetHashLength(void) { return HASH_LENGTH; }
int GetSessionKeyLength(void) { return HASH_LENGTH; }

static void to_hex(char *out, const unsigned char *in, int length)
{
    static const char digits[] = "0123456789abcdef";
    for (int i = 0; i < length; i++)
    {
        out[2 * i] = digits[in[i] >> 4];
        out[2 * i + 1] = digits[in[i] & 15];
    }
    out[2 * length] = '\0';
}

static int hex_value(unsigned char c)
{
    if (c >= '0' && c <= '9') return c - '0';
    if (c >= 'a' && c <= 'f') return c - 'a' + 10;
    if (c >= 'A' && c <= 'F') return c - 'A' + 10;
    return -1;
}

/* Reads `length` bytes from the first 2 * length hex digits of `in`. */
static int from_hex(unsigned char *out, const char *in, int length)
{
    for (int i = 0; i < length; i++)
    {
        int high = hex_value(in[2 * i]), low = hex_value(in[2 * i + 1]);
        if (high < 0 || low < 0)
            return 1;
        out[i] = (unsigned char)(high << 4 | low);
    }
    return 0;
}

/* H(a | b); b may be NULL. */
static int hash(unsigned char *out, const void *a, size_t aLength, const void *b, size_t bLength)
{
    EVP_MD_CTX *ctx = EVP_MD_CTX_new();
    int ok = ctx != NULL
        && EVP_DigestInit_ex(ctx, EVP_sha256(), NULL)
        && EVP_DigestUpdate(ctx, a, aLength)
        && (b == NULL || EVP_DigestUpdate(ctx, b, bLength))
        && EVP_DigestFinal_ex(ctx, out, NULL);
    EVP_MD_CTX_free(ctx);
    return ok ? 0 : 1;
}

static int hash_hex(char *out, const void *a, size_t aLength, const void *b, size_t bLength)
{
    unsigned char digest[HASH_LENGTH];
    if (hash(digest, a, aLength, b, bLength))
        return 1;
    to_hex(out, digest, HASH_LENGTH);
    return 0;
}

/* A number from exactly `length` bytes' worth of hex digits, or NULL. */
static BIGNUM *read_number(const char *hex, int length)
{
    unsigned char bytes[MODULUS_LENGTH];
    return from_hex(bytes, hex, length) ? NULL : BN_bin2bn(bytes, length, NULL);
}

static int pad(unsigned char *out, const BIGNUM *x)
{
    return BN_bn2binpad(x, out, MODULUS_LENGTH) == MODULUS_LENGTH ? 0 : 1;
}

static const SRP_gN *group(void)
{
    return SRP_get_default_gN("2048");
}

/* k = H(N | PAD(g)) */
static BIGNUM *multiplier(void)
{
    unsigned char n[MODULUS_LENGTH], g[MODULUS_LENGTH], k[HASH_LENGTH];
    if (pad(n, group()->N) || pad(g, group()->g) || hash(k, n, sizeof n, g, sizeof g))
        return NULL;
    return BN_bin2bn(k, HASH_LENGTH, NULL);
}

int GenerateRandomData(char *returnData, int length)
{
    returnData[0] = '\0';
    unsigned char *bytes = malloc(length > 0 ? length : 1);
    int failed = bytes == NULL || RAND_bytes(bytes, length) != 1;
    if (!failed)
        to_hex(returnData, bytes, length);
    free(bytes);
    return failed;
}

int ComputeHash(char *returnData, const unsigned char *input, int length)
{
    returnData[0] = '\0';
    return hash_hex(returnData, input, length, NULL, 0);
}

int GeneratePassword(char *returnData, int passwordLength)
{
    static const char alphabet[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
    int count = 0;
    returnData[0] = '\0';
    while (count < passwordLength)
    {
        unsigned char r;
        if (RAND_bytes(&r, 1) != 1)
            return 1;
        /* 248 is the largest multiple of 62 below 256, so every character is equally likely. */
        if (r < 248)
            returnData[count++] = alphabet[r % 62];
    }
    returnData[count] = '\0';
    return 0;
}

int ToHexStr(char *returnData, const unsigned char *input, int inputLength)
{
    to_hex(returnData, input, inputLength);
    return 0;
}

int FromHexStr(unsigned char *returnData, const char *input, int inputLength)
{
    return from_hex(returnData, input, inputLength / 2);
}

/* A random private b. */
int AuthStep1(char *returnData)
{
    return GenerateRandomData(returnData, PRIVATE_B_LENGTH);
}

/* B = (k * v + g^b) mod N */
int AuthStep2(char *returnData, const char *verifier, const char *privateB)
{
    unsigned char bytes[MODULUS_LENGTH];
    BIGNUM *v = read_number(verifier, MODULUS_LENGTH), *b = read_number(privateB, PRIVATE_B_LENGTH);
    BIGNUM *k = multiplier(), *gb = BN_new(), *B = BN_new();
    BN_CTX *ctx = BN_CTX_new();
    int failed = !(v && b && k && gb && B && ctx
        && BN_mod_exp(gb, group()->g, b, group()->N, ctx)
        && BN_mod_mul(B, k, v, group()->N, ctx)
        && BN_mod_add(B, B, gb, group()->N, ctx))
        || pad(bytes, B);
    returnData[0] = '\0';
    if (!failed)
        to_hex(returnData, bytes, MODULUS_LENGTH);
    BN_free(v); BN_clear_free(b); BN_free(k); BN_clear_free(gb); BN_free(B); BN_CTX_free(ctx);
    return failed;
}

/* u = H(PAD(A) | PAD(B)) */
int AuthStep3(char *returnData, const char *publicA, const char *publicB)
{
    unsigned char a[MODULUS_LENGTH], b[MODULUS_LENGTH];
    returnData[0] = '\0';
    if (from_hex(a, publicA, MODULUS_LENGTH) || from_hex(b, publicB, MODULUS_LENGTH))
        return 1;
    return hash_hex(returnData, a, sizeof a, b, sizeof b);
}

/* S = (A * v^u)^b mod N, K = H(PAD(S)); an A that is 0 mod N is refused, as SRP-6a requires. */
int AuthStep4(char *returnData, const char *publicA, const char *privateB, const char *verifier, const char *sessionParameterU)
{
    unsigned char bytes[MODULUS_LENGTH];
    BIGNUM *A = read_number(publicA, MODULUS_LENGTH), *b = read_number(privateB, PRIVATE_B_LENGTH);
    BIGNUM *v = read_number(verifier, MODULUS_LENGTH), *u = read_number(sessionParameterU, HASH_LENGTH);
    BIGNUM *S = BN_new();
    BN_CTX *ctx = BN_CTX_new();
    int failed = !(A && b && v && u && S && ctx
        && BN_nnmod(S, A, group()->N, ctx) && !BN_is_zero(S)
        && BN_mod_exp(S, v, u, group()->N, ctx)
        && BN_mod_mul(S, A, S, group()->N, ctx)
        && BN_mod_exp(S, S, b, group()->N, ctx))
        || pad(bytes, S);
    returnData[0] = '\0';
    if (!failed)
        failed = hash_hex(returnData, bytes, sizeof bytes, NULL, 0);
    BN_free(A); BN_clear_free(b); BN_free(v); BN_free(u); BN_clear_free(S); BN_CTX_free(ctx);
    return failed;
}

/* The OTP is hex(H(K-hex | challenge-hex)), the challenge being the hex of 32 random bytes. */
int VerifyOtp(const char *sessionKey, const char *challenge, const char *otp)
{
    char expected[2 * HASH_LENGTH + 1];
    return hash_hex(expected, sessionKey, 2 * HASH_LENGTH, challenge, 2 * HASH_LENGTH) == 0
        && CRYPTO_memcmp(expected, otp, 2 * HASH_LENGTH) == 0;
}
