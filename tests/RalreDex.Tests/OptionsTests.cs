/*
 * Checks option handling without a server. RefreshInterval is clamped to between one and thirty
 * days, and extra scopes are merged into the built-in ones in the OAuth options that AddFacebook
 * names.
 */
using Microsoft.AspNetCore.Authentication.OAuth;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using RalreDex.Extensions;
using RalreDex.Options;
using Xunit;

namespace RalreDex.Tests;

public class OptionsTests
{
    [Fact]
    public void RefreshInterval_IsHeldBetweenOneAndThirtyDays()
    {
        var options = new FacebookOptions { RefreshInterval = TimeSpan.FromHours(1) };
        Assert.Equal(TimeSpan.FromDays(1), options.RefreshInterval);
        options.RefreshInterval = TimeSpan.FromDays(45);
        Assert.Equal(TimeSpan.FromDays(30), options.RefreshInterval);
        options.RefreshInterval = TimeSpan.FromDays(5);
        Assert.Equal(TimeSpan.FromDays(5), options.RefreshInterval);
    }

    [Fact]
    public void ExtraScopes_JoinBuiltInScopesOnce()
    {
        var services = new ServiceCollection();
        services.AddFacebook(o =>
        {
            o.ClientId = StandIn.ClientId;
            o.ClientSecret = StandIn.ClientSecret;
            o.ExtraScopes = ["pages_read_engagement", "public_profile", "pages_read_engagement"];
        });
        var oauth = services.BuildServiceProvider().GetRequiredService<IOptionsMonitor<OAuthOptions>>()
                            .Get(RalreDexSettings.AuthenticationScheme);
        // The built-in scopes come first, then each new extra scope in the order given;
        // public_profile and the repeated entry are not added twice.
        Assert.Equal(["public_profile", "pages_show_list", "pages_read_engagement"], oauth.Scope);
    }
}
