extern alias Graph;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using RalreDex.Components;
using RalreDex.Contracts;
using RalreDex.Models;
using RalreDex.Options;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalreDex.Tests;

/// <summary>
/// Starts the Facebook stand-in on a loopback port once for all tests, with the app and page of
/// its graph.json.
/// </summary>
public static class StandIn
{
    public const string ClientId = "100200300400500";
    public const string ClientSecret = "stand-in-app-secret";
    public const string PageId = "600700800900";

    public static readonly string GraphApiUrl = Start();

    private static string Start()
    {
        var factory = new WebApplicationFactory<Graph::Program>();
        // With port 0 Kestrel takes a free port, and the actual address is read back from the
        // server features after it starts.
        factory.UseKestrel(0);
        factory.StartServer();
        var server = factory.Services.GetRequiredService<IServer>();
        return server.Features.Get<IServerAddressesFeature>()!.Addresses.First() + "/v21.0";
    }

    public static FacebookTokenManager Manager(IFacebookTokenStore store) =>
        new(store, Microsoft.Extensions.Options.Options.Create(new FacebookOptions
        {
            ClientId = ClientId,
            ClientSecret = ClientSecret,
            PageId = PageId,
            GraphApiUrl = GraphApiUrl
        }));

    /// <summary>
    /// A user token from the stand-in's sign-in: consent, then the code exchange.
    /// </summary>
    public static async Task<string> UserTokenAsync()
    {
        const string redirectUri = "https://localhost/callback";
        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        // The dialog approves at once, so its redirect Location already holds the code; the same
        // redirect_uri must be sent with that code or the exchange fails.
        var consent = await http.GetAsync($"{GraphApiUrl}/dialog/oauth?client_id={ClientId}&redirect_uri={redirectUri}");
        var code = QueryHelpers.ParseQuery(consent.Headers.Location!.Query)["code"].ToString();
        var answer = await http.PostAsync(GraphApiUrl + "/oauth/access_token", new FormUrlEncodedContent(
            new Dictionary<string, string>
            {
                ["grant_type"] = "authorization_code",
                ["code"] = code,
                ["redirect_uri"] = redirectUri,
                ["client_id"] = ClientId,
                ["client_secret"] = ClientSecret
            }));
        return JObject.Parse(await answer.Content.ReadAsStringAsync())["access_token"]!.ToString();
    }

    public static void AssertLongLived(FacebookToken? token)
    {
        Assert.NotNull(token);
        // Allows one minute below 60 days from now for the time between issuing and checking.
        Assert.InRange(token.ExpirationTime, DateTime.UtcNow.AddDays(60).AddMinutes(-1), DateTime.UtcNow.AddDays(60));
    }
}
