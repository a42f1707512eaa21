using Microsoft.Extensions.Caching.Memory;
using RalreDex.Components;
using RalreDex.Exceptions;
using RalreDex.Models;
using Xunit;

namespace RalreDex.Tests;

public class TokenManagerTests
{
    private readonly FacebookInMemoryTokenStore _store = new();
    private readonly FacebookTokenManager _manager;

    public TokenManagerTests()
    {
        _manager = StandIn.Manager(_store);
        // Constructors cannot await, so the deletion is waited on synchronously.
        _store.DeleteToken().Wait();
    }

    [Fact]
    public async Task RefreshToken_RenewsTokensOlderThanRefreshInterval_OrWhenForced()
    {
        var young = new FacebookToken { Token = await StandIn.UserTokenAsync(), ExpirationTime = DateTime.UtcNow.AddDays(55) };
        await _store.SaveToken(young);
        // With 55 days left the token is young enough that an unforced refresh leaves the very
        // same object in the store.
        await _manager.RefreshToken();
        Assert.Same(young, await _store.GetToken());

        // GetToken hands out a copy with equal values, not the stored object.
        var copy = await _manager.GetToken();
        Assert.NotSame(young, copy);
        Assert.Equal((young.Token, young.ExpirationTime), (copy!.Token, copy.ExpirationTime));
        Assert.False(await _manager.IsExpired());

        await _manager.RefreshToken(force: true);
        var forced = await _store.GetToken();
        Assert.NotEqual(young.Token, forced.Token);
        StandIn.AssertLongLived(forced);

        // The same token with only 45 days left is old enough for an unforced refresh to exchange
        // it.
        await _store.SaveToken(new FacebookToken { Token = forced.Token, ExpirationTime = DateTime.UtcNow.AddDays(45) });
        await _manager.RefreshToken();
        var renewed = await _store.GetToken();
        Assert.NotEqual(forced.Token, renewed.Token);
        StandIn.AssertLongLived(renewed);

        await _manager.DeleteToken();
        Assert.True(await _manager.IsExpired());
    }

    [Fact]
    public async Task MissingOrExpiredToken_CannotBeRefreshedOrRead()
    {
        // A forced refresh throws FacebookConnectException both with no token and with an expired
        // one, and reads then give null and expired.
        await Assert.ThrowsAsync<FacebookConnectException>(() => _manager.RefreshToken(force: true));
        Assert.Null(await _manager.GetToken());
        Assert.True(await _manager.IsExpired());

        var token = await StandIn.UserTokenAsync();
        await _store.SaveToken(new FacebookToken { Token = token, ExpirationTime = DateTime.UtcNow.AddMinutes(-1) });
        await Assert.ThrowsAsync<FacebookConnectException>(() => _manager.RefreshToken(force: true));
        Assert.Null(await _manager.GetToken());
        Assert.True(await _manager.IsExpired());
    }

    [Fact]
    public async Task GetLatestPostsAsync_ReadsNewestPosts_CachedPerCount()
    {
        await _manager.SetupToken(await StandIn.UserTokenAsync());
        var client = new FacebookAccountClient(_manager, new MemoryCache(new MemoryCacheOptions()));

        var two = await client.GetLatestPostsAsync(2);
        Assert.Equal(["600700800900_4", "600700800900_3"], two.Select(p => p.Id));
        var pictured = two[1];
        Assert.Equal(new DateTime(2026, 12, 1, 7, 30, 0), pictured.CreationTime.ToUniversalTime());
        Assert.Equal("https://example.test/bakery/posts/3", pictured.Permalink);
        Assert.Equal("https://example.test/images/rye.jpg", pictured.FullPicture);
        var image = pictured.Attachments.Data.Single().Media.Image;
        Assert.Equal((720, 960, "https://example.test/images/rye.jpg"), (image.Height, image.Width, image.Src));
        Assert.Equal(3, (await client.GetLatestPostsAsync(3)).Count);

        // With the token gone, only what is cached can still be read.
        await _manager.DeleteToken();
        // The count is part of the cache key, so 2 comes back as the same cached list while 4 was
        // never cached and needs the deleted token.
        Assert.Same(two, await client.GetLatestPostsAsync(2));
        await Assert.ThrowsAsync<FacebookConnectException>(() => client.GetLatestPostsAsync(4));
    }
}
