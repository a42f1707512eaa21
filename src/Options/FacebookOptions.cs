/*
 * Holds the settings for the Graph API and the OAuth login. They are bound through the options
 * system and also read directly when the login scheme is built. ClientId, ClientSecret and PageId
 * have no defaults.
 */
using System;
using System.Collections.Generic;

namespace RalreDex.Options;
public class FacebookOptions
{
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public string PageId { get; set; }
    public string GraphApiUrl { get; set; } = "https://graph.facebook.com/v21.0";
    public string DialogUrl { get; set; } = "https://www.facebook.com/v21.0/dialog/oauth";

    private TimeSpan _refreshInterval = TimeSpan.FromDays(10);
    /// <summary>
    /// The value is clamped to between 1 and 30 days when set, so assigning 45 days stores 30. The
    /// token manager renews a token once it is this old.
    /// </summary>
    public TimeSpan RefreshInterval
    {
        get => _refreshInterval;
        set
        {
            if (value < TimeSpan.FromDays(1))
            {
                value = TimeSpan.FromDays(1);
            }
            if (value > TimeSpan.FromDays(30))
            {
                value = TimeSpan.FromDays(30);
            }
            _refreshInterval = value;
        }
    }
    public string CallbackPath { get; set; } = "/callback-facebook";
    public List<string> ExtraScopes { get; set; } = new();
}
