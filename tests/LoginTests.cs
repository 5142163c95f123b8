/*
 * Runs the login server in memory against a temporary SQLite file seeded with one token, token-1,
 * linked to alice. Its verifier is g^secret mod N. AnswerChallenge asks for a challenge and
 * computes public A and the OTP from the issued challenge and public B. The tests post those to
 * /response. A correct answer must give 200. An unknown user, a wrong OTP, and a second use of the
 * same challenge must each give 401.
 */
using System.Net;
using System.Net.Http.Json;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using Dorsabex.Database;
using Dorsabex.Domain;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace Dorsabex.Tests;

/// <summary>
/// Logs in through the server as it is started; the test plays the token's side of SRP-6a.
/// </summary>
public class LoginTests : IDisposable
{
    // The 2048-bit group of RFC 5054 (g = 2) that the stand-in in stubs/ uses.
    private static readonly BigInteger N = FromHex("ac6bdb41324a9a9bf166de5e1389582faf72b6651987ee07fc3192943db56050a37329cbb4a099ed8193e0757767a13dd52312ab4b03310dcd7f48a9da04fd50e8083969edb767b0cf6095179a163ab3661a05fbd5faaae82918a9962f0b93b855f97993ec975eeaa80d740adbf4ff747359d041d5c33ea71d281e446b14773bca97b43a23fb801676bd207a436c6481f1d2b9078717461a5b9d32e688f87748544523b524b0d57d5ea77a2775d2ecfa032cfbdbf52fb3786160279004e57ae6af874e7303ce53299ccc041c7bc308d82a5698f3a8d0c38271ae35f8e9dbfbb694b5c803d89f7ae435de236d525f54759b65e372fcd68ef20fa7111f9e4aff73");
    private static readonly BigInteger G = 2;

    private readonly string _databasePath = Path.GetTempFileName();
    private readonly WebApplicationFactory<Program> _factory;
    private readonly HttpClient _client;
    /// <summary>
    /// The password exponent x: the seeded verifier is g^x, and AnswerChallenge uses the same x.
    /// </summary>
    private readonly BigInteger _secret = RandomNumber();

    public LoginTests()
    {
        // Points the server at this instance's own database file, so test instances do not share
        // tokens.
        _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
            builder.UseSetting("ConnectionStrings:Default", $"Data Source={_databasePath}"));
        // CreateClient starts the host, which runs Program's EnsureCreated, so the tables exist
        // before the seeding below.
        _client = _factory.CreateClient();
        using var scope = _factory.Services.CreateScope();
        var dbContext = scope.ServiceProvider.GetRequiredService<DefaultDbContext>();
        dbContext.Token.Add(new Token
        {
            TokenKey = new TokenId("token-1"),
            VerifierKey = new TokenVerifier(Pad(BigInteger.ModPow(G, _secret, N))),
            DomainUsers = { new DomainUser { Name = "alice" } },
        });
        dbContext.SaveChanges();
    }

    [Fact]
    public async Task RightAnswerLogsIn()
    {
        var (challenge, publicA, otp) = await AnswerChallenge();

        Assert.Equal(HttpStatusCode.OK, await Respond(challenge, publicA, otp));
    }

    [Fact]
    public async Task UnknownUserWrongOtpAndReusedChallengeAreRefused()
    {
        var unknownUser = await _client.PostAsJsonAsync("/challenge", new { tokenId = "token-1", userName = "bob" });
        Assert.Equal(HttpStatusCode.Unauthorized, unknownUser.StatusCode);

        var (challenge, publicA, otp) = await AnswerChallenge();
        // A wrong OTP of the right hex length; this attempt also uses up the challenge.
        Assert.Equal(HttpStatusCode.Unauthorized, await Respond(challenge, publicA, new string('0', 64)));
        // The correct OTP is now refused, because the first /response already removed the
        // challenge.
        Assert.Equal(HttpStatusCode.Unauthorized, await Respond(challenge, publicA, otp));
    }

    /// <summary>
    /// A = g^a, u = H(PAD(A) | PAD(B)), k = H(N | PAD(g)), S = (B - k * g^x)^(a + u * x), K = H(PAD(S)),
    /// and the OTP is H(K-hex | challenge).
    /// </summary>
    private async Task<(string challenge, string publicA, string otp)> AnswerChallenge()
    {
        var response = await _client.PostAsJsonAsync("/challenge", new { tokenId = "token-1", userName = "alice" });
        var issued = await response.Content.ReadFromJsonAsync<IssuedChallenge>();

        var a = RandomNumber();
        var publicA = Pad(BigInteger.ModPow(G, a, N));
        // publicA is already padded to 512 hex digits; the server's PublicB text is hashed exactly
        // as it was sent.
        var u = FromHex(Hash(Convert.FromHexString(publicA + issued!.PublicB)));
        var k = FromHex(Hash(Convert.FromHexString(Pad(N) + Pad(G))));
        // By precedence this is B - ((k * g^x) % N), which can be negative. For example, B = 5 and
        // k * g^x mod N = 7 give -2.
        var difference = FromHex(issued.PublicB) - k * BigInteger.ModPow(G, _secret, N) % N;
        // In C#, % keeps the sign of the dividend, so -2 % N is -2; adding N and taking % N again
        // gives N - 2, inside 0..N-1.
        var s = BigInteger.ModPow((difference % N + N) % N, a + u * _secret, N);
        var sessionKey = Hash(Convert.FromHexString(Pad(s)));
        // The OTP hashes the ASCII of the lowercase hex of K followed by the challenge text.
        return (issued.Challenge, publicA, Hash(Encoding.ASCII.GetBytes(sessionKey + issued.Challenge)));
    }

    private async Task<HttpStatusCode> Respond(string challenge, string publicA, string otp) =>
        (await _client.PostAsJsonAsync("/response", new { challenge, publicA, otp })).StatusCode;

    /// <summary>
    /// The 32 bytes are read as unsigned big-endian, giving a value from 0 to 2^256 - 1.
    /// </summary>
    private static BigInteger RandomNumber() => new(RandomNumberGenerator.GetBytes(32), isUnsigned: true, isBigEndian: true);

    private static BigInteger FromHex(string hex) => new(Convert.FromHexString(hex), isUnsigned: true, isBigEndian: true);

    /// <summary>
    /// N is 256 bytes, or 512 hex digits. Shorter values get leading '0' characters, so G = 2
    /// becomes 510 zeros followed by "02".
    /// </summary>
    private static string Pad(BigInteger value) =>
        Convert.ToHexStringLower(value.ToByteArray(isUnsigned: true, isBigEndian: true)).PadLeft(512, '0');

    /// <summary>
    /// Lowercase hex of the SHA-256 digest, always 64 characters.
    /// </summary>
    private static string Hash(byte[] data) => Convert.ToHexStringLower(SHA256.HashData(data));

    /// <summary>
    /// Bound from the challenge and publicB fields of /challenge; ReadFromJsonAsync matches the
    /// names without regard to case.
    /// </summary>
    private record IssuedChallenge(string Challenge, string PublicB);

    public void Dispose()
    {
        _client.Dispose();
        _factory.Dispose();
        // The client and host are disposed before the database file is deleted.
        File.Delete(_databasePath);
    }
}
