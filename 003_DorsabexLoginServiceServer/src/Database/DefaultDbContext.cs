/*
 * An Entity Framework Core context that exposes the Token set. TokenKey is the primary key. The
 * two conversions store TokenId and TokenVerifier as their Value strings and rebuild the records
 * when loading. DomainUsers is left to EF conventions.
 */
using Microsoft.EntityFrameworkCore;
using Dorsabex.Domain;

namespace Dorsabex.Database
{
    public class DefaultDbContext : DbContext
    {
        public DbSet<Token> Token { get; set; } = null!;

        public DefaultDbContext(DbContextOptions<DefaultDbContext> options) : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The domain values are stored as their text.
            modelBuilder.Entity<Token>(token =>
            {
                token.HasKey(t => t.TokenKey);
                token.Property(t => t.TokenKey).HasConversion(v => v.Value, v => new TokenId(v));
                token.Property(t => t.VerifierKey).HasConversion(v => v.Value, v => new TokenVerifier(v));
            });
        }
    }
}
