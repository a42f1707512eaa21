/*
 * Manages the long-lived user token that page requests depend on. It trades the short-lived login
 * token for a long-lived one, renews it on a schedule, and uses it to obtain a page access token.
 * All persistence goes through the injected IFacebookTokenStore, so the store must already hold a
 * token from SetupToken before RefreshToken, GetToken or GetPageAccessToken can succeed. Expiry is
 * never read from the Graph API reply: each new token is stamped as valid for 60 days from now,
 * and RefreshInterval decides how early it is renewed.
 */
using RalreDex.Contracts;
using RalreDex.Exceptions;
using RalreDex.Models;
using RalreDex.Options;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace RalreDex.Components;
public class FacebookTokenManager
{
    private readonly IFacebookTokenStore _store;
    /// <summary>
    /// This is the lifetime assumed for every token issued here. Both the stamped ExpirationTime
    /// and the refresh threshold are derived from it.
    /// </summary>
    private readonly TimeSpan _tokenExpiration;
    // Shared by every manager, so a scoped manager per request reuses its connections.
    private static readonly HttpClient _httpClient = new HttpClient();
    private readonly FacebookOptions _facebookOptions;

    public FacebookTokenManager(IFacebookTokenStore store, IOptions<FacebookOptions> facebookOptions)
    {
        _store = store;
        _tokenExpiration = TimeSpan.FromDays(60);
        _facebookOptions = facebookOptions.Value;
    }


    /// <summary>
    /// Keeps only access_token from the JSON reply, so Token is null if that field is absent. A
    /// non-success status makes GetStringAsync throw HttpRequestException.
    /// </summary>
    private async Task<FacebookToken> ExchangeShortLivedTokenForLongLivedToken(string shortLivedToken)
    {
        // Construct the token exchange request to Facebook
        var requestUri = $"{_facebookOptions.GraphApiUrl}/oauth/access_token?" +
                         $"grant_type=fb_exchange_token&" +
                         $"client_secret={_facebookOptions.ClientSecret}&" +
                         $"client_id={_facebookOptions.ClientId}&" +
                         $"fb_exchange_token={shortLivedToken}";

        var tokenResponse = await _httpClient.GetStringAsync(requestUri);
        var tokenResponseObject = JObject.Parse(tokenResponse);

        return new FacebookToken
        {
            Token = tokenResponseObject["access_token"]?.ToString(),
            ExpirationTime = DateTime.UtcNow + _tokenExpiration // Store in UTC
        };
    }

    /// <summary>
    /// Uses the same exchange endpoint as the first setup, but passes the current long-lived token
    /// and adds the set_token_expires_in_60_days flag.
    /// </summary>
    private async Task<FacebookToken> RefreshLongLivedToken(string longLivedToken)
    {
        var requestUri = $"{_facebookOptions.GraphApiUrl}/oauth/access_token?" +
                         $"grant_type=fb_exchange_token&" +
                         $"client_id={_facebookOptions.ClientId}&" +
                         $"client_secret={_facebookOptions.ClientSecret}&" +
                         $"set_token_expires_in_60_days=true&" +
                         $"fb_exchange_token={longLivedToken}";

        var tokenResponse = await _httpClient.GetStringAsync(requestUri);
        var tokenObject = JObject.Parse(tokenResponse);

        return new FacebookToken
        {
            Token = tokenObject["access_token"]?.ToString(),
            ExpirationTime = DateTime.UtcNow + _tokenExpiration // Update expiration
        };
    }

    /// <summary>
    /// A missing token counts as expired, which lets RefreshToken treat an empty store and a lapsed
    /// token the same way.
    /// </summary>
    private bool IsExpired(FacebookToken token)
    {
        return token is null || token.ExpirationTime < DateTime.UtcNow;
    }
    /// <summary>
    /// Returns true once the token has aged past RefreshInterval. With the default 10-day interval
    /// the threshold is now plus 50 days, so a token stamped 60 days out is refreshed after 10
    /// days, when fewer than 50 days remain.
    /// </summary>
    private bool ShouldBeRefreshed(FacebookToken token)
    {
        return token.ExpirationTime < DateTime.UtcNow + (_tokenExpiration - _facebookOptions.RefreshInterval);
    }

    /// <summary>
    /// Refreshes the token if it is due, then returns a copy, so changes to the result do not touch
    /// the stored instance. An expired or missing token yields null instead of an exception.
    /// </summary>
    public async Task<FacebookToken?> GetToken()
    {
        try
        {
            await RefreshToken();
        }
        catch (FacebookConnectException)
        {
            return null;
        }
        return (await _store.GetToken()).Clone();
    }

    /// <summary>
    /// Calls /me/accounts with the stored user token exactly as it is, without refreshing it. It
    /// returns the access_token of the first entry in data, or null when data is empty.
    /// </summary>
    public async Task<string> GetPageAccessToken()
    {
        var longLivedToken = (await _store.GetToken())?.Token;
        // Now get the page access token using the stored long-lived user token
        var pageTokenUrl = _facebookOptions.GraphApiUrl + "/me/accounts?access_token=" + longLivedToken;
        var pageTokenResponse = await _httpClient.GetStringAsync(pageTokenUrl);
        var jsonObject = JObject.Parse(pageTokenResponse);
        // An error object or a missing data array becomes an HttpRequestException, which
        // FacebookAccountClient rewraps as FacebookConnectException.
        if (jsonObject["error"] != null || jsonObject["data"] == null)
        {
            throw new HttpRequestException("Accounts request returned an error or it's missing `data`");
        }
        return jsonObject["data"].FirstOrDefault()?.Value<string>("access_token");
    }

    public string GetPageId()
    {
        return _facebookOptions.PageId;
    }

    public string GetGraphApiUrl()
    {
        return _facebookOptions.GraphApiUrl;
    }

    /// <summary>
    /// This runs after login: it exchanges the short-lived token and saves the long-lived result
    /// through the store.
    /// </summary>
    public async Task SetupToken(string shortLivedToken)
    {
        var exchangedToken = await ExchangeShortLivedTokenForLongLivedToken(shortLivedToken);
        await _store.SaveToken(exchangedToken);
    }

    /// <summary>
    /// Only a live token can be renewed, so a missing or lapsed one needs a fresh SetupToken. The
    /// force flag skips the age check but not the expiry check.
    /// </summary>
    public async Task RefreshToken(bool force = false)
    {
        var token = await _store.GetToken();
        if (IsExpired(token))
        {
            throw new FacebookConnectException("The token can not be refreshed because it is expired.");
        }
        if (force || ShouldBeRefreshed(token))
        {
            // The stored token is replaced only after the exchange returns. An HTTP failure
            // propagates before SaveToken runs.
            var refreshedToken = await RefreshLongLivedToken(token.Token);
            await _store.SaveToken(refreshedToken);
        }
    }

    /// <summary>
    /// This is the public form of the expiry check, and it reads the token from the store on each
    /// call.
    /// </summary>
    public async Task<bool> IsExpired()
    {
        var token = await _store.GetToken();
        return IsExpired(token);
    }

    public async Task DeleteToken()
    {
        await _store.DeleteToken();
    }
}
