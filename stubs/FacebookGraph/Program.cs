// Stands in for Facebook's Graph API and OAuth dialog in local runs and tests. It serves only the
// calls that RalreDex and ASP.NET's OAuth handler make, under /v21.0, for the app and the pages
// with their posts in graph.json (the setting GraphFile names another file). The dialog approves
// at once; tokens and codes are random strings kept in memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.WebUtilities;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var graph = JsonNode.Parse(File.ReadAllText(
    app.Configuration["GraphFile"] ?? Path.Combine(AppContext.BaseDirectory, "graph.json")))!;
var clientId = (string)graph["app"]!["client_id"]!;
var clientSecret = (string)graph["app"]!["client_secret"]!;
var pages = graph["pages"]!.AsArray();

var codes = new ConcurrentDictionary<string, string>();
var userTokens = new ConcurrentDictionary<string, bool>();
var pageTokens = new ConcurrentDictionary<string, string>();

string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24));

IResult Error(string message, int code) =>
    Results.Json(new { error = new { message, type = "OAuthException", code } }, statusCode: 400);

IResult NewUserToken(int expiresIn)
{
    var token = NewSecret();
    userTokens[token] = true;
    return Results.Json(new { access_token = token, token_type = "bearer", expires_in = expiresIn });
}

// Nothing here checks a token's age, so a token stays valid for the life of the process whatever
// expires_in said; Facebook rejects an expired token instead.
bool IsUserToken(string? token) => token is not null && userTokens.ContainsKey(token);

app.MapGet("/v21.0/dialog/oauth", (string? client_id, string? redirect_uri, string? state) =>
{
    if (client_id != clientId || string.IsNullOrEmpty(redirect_uri))
    {
        return Error("Invalid app ID or redirect_uri.", 101);
    }
    var code = NewSecret();
    codes[code] = redirect_uri;
    return Results.Redirect(QueryHelpers.AddQueryString(redirect_uri,
        new Dictionary<string, string?> { ["code"] = code, ["state"] = state }));
});

app.MapPost("/v21.0/oauth/access_token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["client_id"] != clientId || form["client_secret"] != clientSecret)
    {
        return Error("Error validating client secret.", 1);
    }
    // Removed only when it was made for this redirect_uri, so each code is used once.
    var issued = KeyValuePair.Create(form["code"].ToString(), form["redirect_uri"].ToString());
    if (form["grant_type"] != "authorization_code" || !codes.TryRemove(issued))
    {
        return Error("Invalid verification code.", 100);
    }
    return NewUserToken(3600);
});

app.MapGet("/v21.0/oauth/access_token",
    (string? grant_type, string? client_id, string? client_secret, string? fb_exchange_token) =>
    {
        if (client_id != clientId || client_secret != clientSecret)
        {
            return Error("Error validating client secret.", 1);
        }
        if (grant_type != "fb_exchange_token" || !IsUserToken(fb_exchange_token))
        {
            return Error("Invalid OAuth access token.", 190);
        }
        return NewUserToken(5184000);
    });

app.MapGet("/v21.0/me/accounts", (string? access_token) =>
{
    if (!IsUserToken(access_token))
    {
        return Error("Invalid OAuth access token.", 190);
    }
    var data = pages.Select(page =>
    {
        var pageToken = NewSecret();
        pageTokens[pageToken] = (string)page!["id"]!;
        return new { access_token = pageToken, category = (string?)page["category"], name = (string?)page["name"], id = (string)page["id"]! };
    }).ToList();
    return Results.Json(new { data });
});

app.MapGet("/v21.0/{pageId}/posts", (string pageId, int? limit, string? access_token) =>
{
    var page = pages.FirstOrDefault(p => (string?)p!["id"] == pageId);
    if (page is null)
    {
        return Error($"Unknown page {pageId}.", 100);
    }
    if (access_token is null || !pageTokens.TryGetValue(access_token, out var tokenPage) || tokenPage != pageId)
    {
        return Error("A page access token for this page is required.", 190);
    }
    // Any fields query is ignored and each post comes back whole as the graph file holds it,
    // whereas the Graph API returns only the requested or default fields.
    var posts = page["posts"]!.AsArray()
                              .OrderByDescending(p => DateTimeOffset.Parse((string)p!["created_time"]!))
                              .Take(limit ?? 25);
    return Results.Json(new { data = posts });
});

app.Run();
