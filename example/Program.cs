/*
 * Runs a small web app that signs in through Facebook with cookies and keeps the resulting token
 * in SQLite through EF Core. It exposes endpoints to view, refresh and delete that token and to
 * read recent posts. Requests pass through error mapping, authentication and the token
 * auto-refresh middleware, in that order, before they reach an endpoint.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.EntityFrameworkCore;
using RalreDex;
using RalreDex.Components;
using RalreDex.Contracts;
using RalreDex.Exceptions;
using RalreDex.Extensions;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddDbContext<ExampleDbContext>(o =>
    o.UseSqlite(builder.Configuration.GetConnectionString("Example") ?? "Data Source=example.db"));
builder.Services.AddScoped<IFacebookTokenStore, FacebookDbContextTokenStore<ExampleDbContext>>();
builder.Services.AddAuthentication(o =>
{
    o.DefaultScheme = CookieAuthenticationDefaults.AuthenticationScheme;
    o.DefaultChallengeScheme = RalreDexSettings.AuthenticationScheme;
});
builder.Services.AddFacebook(o => builder.Configuration.GetSection("Facebook").Bind(o))
                .AddCookie();

var app = builder.Build();

using (var scope = app.Services.CreateScope())
{
    // EnsureCreated builds the schema, including the token table that ConfigureFacebook maps,
    // without migrations.
    scope.ServiceProvider.GetRequiredService<ExampleDbContext>().Database.EnsureCreated();
}

// This is registered ahead of authentication and auto-refresh, so a FacebookConnectException from
// any later step becomes a 502 carrying its message.
app.Use(async (context, next) =>
{
    try
    {
        await next(context);
    }
    catch (FacebookConnectException e)
    {
        context.Response.StatusCode = StatusCodes.Status502BadGateway;
        await context.Response.WriteAsync(e.Message);
    }
});
app.UseAuthentication();
app.UseFacebookAutoRefreshToken();

app.MapGet("/login", () => Results.Challenge(new AuthenticationProperties { RedirectUri = "/token" }));
app.MapGet("/token", async (FacebookTokenManager tokens) =>
    new { expired = await tokens.IsExpired(), expirationTime = (await tokens.GetToken())?.ExpirationTime });
app.MapPost("/token/refresh", (FacebookTokenManager tokens) => tokens.RefreshToken(force: true));
app.MapDelete("/token", (FacebookTokenManager tokens) => tokens.DeleteToken());
app.MapGet("/posts", (int count, FacebookAccountClient client) => client.GetLatestPostsAsync(count));

app.Run();

public class ExampleDbContext(DbContextOptions<ExampleDbContext> options) : DbContext(options)
{
    protected override void OnModelCreating(ModelBuilder modelBuilder) => modelBuilder.ConfigureFacebook();
}
