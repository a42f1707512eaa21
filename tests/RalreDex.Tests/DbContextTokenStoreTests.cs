/*
 * Checks that the EF Core token store keeps a single row in the table named to ConfigureFacebook,
 * returns the last token saved, hides an expired one and deletes it.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using RalreDex.Components;
using RalreDex.Extensions;
using RalreDex.Models;
using Xunit;

namespace RalreDex.Tests;

public class DbContextTokenStoreTests
{
    private class TokenContext(DbContextOptions<TokenContext> options) : DbContext(options)
    {
        protected override void OnModelCreating(ModelBuilder modelBuilder) => modelBuilder.ConfigureFacebook("PageTokens");
    }

    [Fact]
    public async Task KeepsOneLiveToken_InTheTableGiven()
    {
        // An in-memory SQLite database lives only while its connection is open, so the context is
        // given this open connection rather than a connection string.
        using var connection = new SqliteConnection("Data Source=:memory:");
        connection.Open();
        using var context = new TokenContext(new DbContextOptionsBuilder<TokenContext>().UseSqlite(connection).Options);
        context.Database.EnsureCreated();
        var store = new FacebookDbContextTokenStore<TokenContext>(context);
        // EF Core's SqlQueryRaw maps a scalar result from a column named Value, hence the alias.
        int Rows() => context.Database.SqlQueryRaw<int>("SELECT COUNT(*) AS Value FROM PageTokens").Single();

        await store.SaveToken(new FacebookToken { Token = "first", ExpirationTime = DateTime.UtcNow.AddDays(60) });
        await store.SaveToken(new FacebookToken { Token = "second", ExpirationTime = DateTime.UtcNow.AddDays(59) });
        Assert.Equal(1, Rows());
        Assert.Equal("second", (await store.GetToken()).Token);

        await store.SaveToken(new FacebookToken { Token = "expired", ExpirationTime = DateTime.UtcNow.AddMinutes(-1) });
        Assert.Null(await store.GetToken());

        await store.DeleteToken();
        Assert.Equal(0, Rows());
    }
}
