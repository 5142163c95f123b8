/*
 * Runs TokenRepository against its own temporary SQLite file, seeded with token-1, verifier 0a1b,
 * and user alice. It checks that GetTokenVerifier returns the stored verifier for a known token
 * and null for an unknown one. It checks that VerifyUserName accepts only names linked to that
 * token.
 */
using Dorsabex.Database;
using Dorsabex.Domain;
using Dorsabex.LoginService.Server;
using Microsoft.EntityFrameworkCore;

namespace Dorsabex.Tests;

public class TokenRepositoryTests : IDisposable
{
    /// <summary>
    /// GetTempFileName creates an empty file; SQLite opens it as an empty database.
    /// </summary>
    private readonly string _databasePath = Path.GetTempFileName();
    private readonly DefaultDbContext _dbContext;
    private readonly TokenRepository _repository;

    public TokenRepositoryTests()
    {
        _dbContext = new DefaultDbContext(new DbContextOptionsBuilder<DefaultDbContext>()
            .UseSqlite($"Data Source={_databasePath}").Options);
        // The file has no tables yet, so the schema must exist before the token is added.
        _dbContext.Database.EnsureCreated();
        _dbContext.Token.Add(new Token
        {
            TokenKey = new TokenId("token-1"),
            VerifierKey = new TokenVerifier("0a1b"),
            DomainUsers = { new DomainUser { Name = "alice" } },
        });
        _dbContext.SaveChanges();
        // The repository gets the same context that did the seeding, so SaveChanges must run
        // before any query.
        _repository = new TokenRepository(_dbContext);
    }

    [Fact]
    public async Task FindsVerifierOfStoredTokenOnly()
    {
        // Records compare by value, so a new TokenVerifier("0a1b") equals the one loaded from the
        // database.
        Assert.Equal(new TokenVerifier("0a1b"), await _repository.GetTokenVerifier(new TokenId("token-1"), default));
        Assert.Null(await _repository.GetTokenVerifier(new TokenId("token-2"), default));
    }

    [Fact]
    public async Task VerifiesOnlyUsersLinkedToToken()
    {
        Assert.True(await _repository.VerifyUserName(new TokenId("token-1"), "alice", default));
        // bob exists nowhere, so he is not linked to token-1.
        Assert.False(await _repository.VerifyUserName(new TokenId("token-1"), "bob", default));
    }

    public void Dispose()
    {
        // The context is disposed before its database file is deleted.
        _dbContext.Dispose();
        File.Delete(_databasePath);
    }
}
