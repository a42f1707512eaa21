using System.Net;
using Microsoft.AspNetCore.Authentication.OAuth;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using RalreDex.Contracts;
using RalreDex.Models;
using Xunit;

namespace RalreDex.Tests;

/// <summary>
/// The example app over the stand-in, with its token in a fresh SQLite file.
/// </summary>
public class ExampleAppTests
{
    private static WebApplicationFactory<Program> Example(Action<IServiceCollection>? services = null) =>
        new WebApplicationFactory<Program>().WithWebHostBuilder(b => b
            .UseSetting("Facebook:GraphApiUrl", StandIn.GraphApiUrl)
            .UseSetting("Facebook:DialogUrl", StandIn.GraphApiUrl + "/dialog/oauth")
            .UseSetting("ConnectionStrings:Example", $"Data Source={Path.GetTempFileName()}")
            .ConfigureServices(services ?? (_ => { })));

    private static async Task<FacebookToken> StoredToken(WebApplicationFactory<Program> example)
    {
        using var scope = example.Services.CreateScope();
        return await scope.ServiceProvider.GetRequiredService<IFacebookTokenStore>().GetToken();
    }

    [Fact]
    public async Task Login_StoresLongLivedToken()
    {
        string? exchanged = null;
        // Wraps the ticket hook to capture the short-lived token from the code exchange before the
        // hook already set runs, so the test can show that a different, exchanged token is what
        // gets stored.
        using var example = Example(s => s.PostConfigure<OAuthOptions>(RalreDexSettings.AuthenticationScheme, o =>
        {
            var setupToken = o.Events.OnCreatingTicket;
            o.Events.OnCreatingTicket = context =>
            {
                exchanged = context.AccessToken;
                return setupToken(context);
            };
        }));
        var app = example.CreateClient(new() { BaseAddress = new Uri("https://localhost"), AllowAutoRedirect = false });
        using var graph = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        var dialog = (await app.GetAsync("/login")).Headers.Location!;
        var callback = (await graph.GetAsync(dialog)).Headers.Location!;
        var signedIn = await app.GetAsync(callback);

        Assert.Equal("/token", signedIn.Headers.Location?.OriginalString);
        var token = await StoredToken(example);
        StandIn.AssertLongLived(token);
        Assert.NotNull(exchanged);
        Assert.NotEqual(exchanged, token.Token);
    }

    [Fact]
    public async Task AnyRequest_RenewsTokenOlderThanRefreshInterval()
    {
        using var example = Example();
        var app = example.CreateClient();
        // A request still succeeds while no token is stored.
        Assert.Equal(HttpStatusCode.OK, (await app.GetAsync("/token")).StatusCode);

        using (var scope = example.Services.CreateScope())
        {
            var old = new FacebookToken { Token = await StandIn.UserTokenAsync(), ExpirationTime = DateTime.UtcNow.AddDays(45) };
            await scope.ServiceProvider.GetRequiredService<IFacebookTokenStore>().SaveToken(old);
        }
        // The stored token has only 45 days left and is renewed by a request to a path that ends
        // in 404, so the refresh runs ahead of routing.
        Assert.Equal(HttpStatusCode.NotFound, (await app.GetAsync("/none")).StatusCode);
        StandIn.AssertLongLived(await StoredToken(example));
    }
}
