/*
 * Registers the Graph API components and an OAuth login scheme in one call, and offers a separate
 * method that adds the auto-refresh middleware. The options delegate runs twice: once on a local
 * copy used to build the OAuth settings, and once through the options system for the token
 * manager. When login completes, the ticket hook hands the short-lived access token to the token
 * manager, which stores a long-lived one. No IFacebookTokenStore is registered here, so the host
 * has to add one.
 */
using RalreDex.Components;
using RalreDex.Middlewares;
using RalreDex.Options;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace RalreDex.Extensions;
public static class ServiceCollectionExtensions
{
    public static AuthenticationBuilder AddFacebook(this IServiceCollection services, Action<FacebookOptions> configureOptions)
    {
        // The OAuth callback below captures this local copy, so later Configure calls on
        // FacebookOptions do not change the OAuth settings.
        var facebookOptions = new FacebookOptions();
        configureOptions(facebookOptions);

        services.Configure(configureOptions);

        services.AddMemoryCache();
        // Scoped so each request gets its own manager over the request's token store.
        services.AddScoped<FacebookTokenManager>();
        services.AddScoped<FacebookAccountClient>();
        var builder = services.AddAuthentication();
        builder.AddOAuth(RalreDexSettings.AuthenticationScheme, oauthOptions =>
        {
            oauthOptions.ClientId = facebookOptions.ClientId;
            oauthOptions.ClientSecret = facebookOptions.ClientSecret;
            oauthOptions.CallbackPath = facebookOptions.CallbackPath;

            oauthOptions.AuthorizationEndpoint = facebookOptions.DialogUrl;
            // The token and user-info endpoints are both built from GraphApiUrl, as are the
            // manager's calls, so that one option moves all of them together.
            oauthOptions.TokenEndpoint = facebookOptions.GraphApiUrl + "/oauth/access_token";
            oauthOptions.ClaimsIssuer = RalreDexSettings.AuthenticationScheme;
            oauthOptions.UserInformationEndpoint = facebookOptions.GraphApiUrl + "/me";
            oauthOptions.Scope.Add("public_profile");
            oauthOptions.Scope.Add("pages_show_list");

            // Extra scopes are appended after the two defaults, skipping any that are already
            // present, so listing public_profile again adds nothing.
            foreach (var scope in facebookOptions.ExtraScopes)
            {
                if (!oauthOptions.Scope.Contains(scope))
                {
                    oauthOptions.Scope.Add(scope);
                }
            }

            oauthOptions.SaveTokens = true;
            oauthOptions.Events = new()
            {
                OnCreatingTicket = async context =>
                {
                    // The manager is resolved from the callback request's scope, which matches its
                    // scoped registration.
                    var tokenManager = context.HttpContext.RequestServices.GetRequiredService<FacebookTokenManager>();
                    await tokenManager.SetupToken(context.AccessToken);
                }
            };
        });

        return builder;
    }

    /// <summary>
    /// Requests pass through a refresh check before reaching the middleware that follows this one.
    /// </summary>
    public static IApplicationBuilder UseFacebookAutoRefreshToken(this IApplicationBuilder app)
    {
        return app.UseMiddleware<FacebookAutoRefreshTokenMiddleware>();
    }
}
