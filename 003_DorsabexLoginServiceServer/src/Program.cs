/*
 * Sets up the login web server and its two-step login. POST /challenge checks the user name
 * against the token and loads the token's verifier from SQLite. It then asks the token validator
 * for a challenge and parks the verifier and private B in a singleton timed store under the
 * challenge text. It returns only the challenge and public B. POST /response takes that entry out
 * of the store and has the validator check public A and the OTP against it, answering 200 or 401.
 */
using Microsoft.EntityFrameworkCore;
using Dorsabex.CommonDotnet;
using Dorsabex.CommonDotnet.TimedItemStore;
using Dorsabex.CommonDotnet.TokenValidator;
using Dorsabex.Database;
using Dorsabex.Domain;
using Dorsabex.LoginService.Server;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddDbContext<DefaultDbContext>(options =>
    options.UseSqlite(builder.Configuration.GetConnectionString("Default")));
builder.Services.AddScoped<TokenRepository>();
builder.Services.AddSingleton<ISrpService, SrpService>();
builder.Services.AddSingleton<ITokenValidator, TokenValidator>();
// A challenge's verifier and private B wait here, under the challenge text, until it is answered.
builder.Services.Configure<TimedItemStoreOptions>(builder.Configuration.GetSection("TimedItemStore"));
builder.Services.AddSingleton<ITimedItemStore<PendingChallenge>, TimedItemStore<PendingChallenge>>();

var app = builder.Build();

// The context is registered as scoped, so it is resolved from a scope that is disposed straight
// after; EnsureCreated only creates a missing schema.
using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<DefaultDbContext>().Database.EnsureCreated();
}

app.MapPost("/challenge", async (ChallengeRequest request, TokenRepository tokenRepository, ITokenValidator tokenValidator,
    ITimedItemStore<PendingChallenge> pendingChallenges, CancellationToken cancellationToken) =>
{
    var tokenId = new TokenId(request.TokenId);
    // Because of the short-circuit, the verifier is only read when the user is linked to the
    // token; either failure gives the same 401.
    if (!await tokenRepository.VerifyUserName(tokenId, request.UserName, cancellationToken)
        || await tokenRepository.GetTokenVerifier(tokenId, cancellationToken) is not TokenVerifier tokenVerifier)
    {
        return Results.Unauthorized();
    }

    var challenge = tokenValidator.CreateChallenge(tokenVerifier);
    pendingChallenges.AddItem(challenge.ChallengeId, new PendingChallenge(tokenVerifier, challenge.PrivateB));
    return Results.Ok(new { challenge = challenge.ChallengeId, publicB = challenge.PublicB.Value });
});

app.MapPost("/response", (ResponseRequest request, ITokenValidator tokenValidator, ITimedItemStore<PendingChallenge> pendingChallenges) =>
{
    PendingChallenge pending;
    try
    {
        // Removing the entry before validation makes each challenge usable once, whether the
        // answer turns out right or wrong.
        pending = pendingChallenges.RemoveItem(request.Challenge);
    }
    catch (KeyNotFoundException)
    {
        return Results.Unauthorized();
    }

    // Only the validity flag is used; the second value of the result is discarded.
    var (isValid, _) = tokenValidator.ValidateResponse(request.Challenge, pending.TokenVerifier, pending.PrivateB,
        new PublicA(request.PublicA), new Otp(request.Otp));
    return isValid ? Results.Ok() : Results.Unauthorized();
});

app.Run();

/// <summary>
/// Everything ValidateResponse needs besides what the client sends.
/// </summary>
record PendingChallenge(TokenVerifier TokenVerifier, PrivateB PrivateB);
record ChallengeRequest(string TokenId, string UserName);
record ResponseRequest(string Challenge, string PublicA, string Otp);
