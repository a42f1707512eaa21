/*
 * Fetches a page's most recent posts from the Graph API and keeps them in the shared memory cache.
 * The token manager supplies the page id, the base URL and a page access token, which it derives
 * from the stored user token. The JSON reply is deserialized into post models, cached for the
 * requested duration and returned. An HttpRequestException from either the page-token call or the
 * posts call is rewrapped as FacebookConnectException.
 */
using RalreDex.Exceptions;
using RalreDex.Models;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace RalreDex.Components;
public class FacebookAccountClient
{
    private readonly FacebookTokenManager _tokenManager;
    private readonly IMemoryCache _cache;

    public FacebookAccountClient(FacebookTokenManager tokenManager, IMemoryCache cache)
    {
        _tokenManager = tokenManager;
        _cache = cache;
    }

    public async Task<List<FacebookPost>> GetLatestPostsAsync(int count, TimeSpan? cacheDuration = null)
    {
        // The default lifetime is one hour, counted from when the entry is written because the
        // expiration is absolute rather than sliding.
        cacheDuration ??= TimeSpan.FromMinutes(60);
        // The key depends only on count, so requests for 5 and for 10 posts are cached separately.
        // A hit skips both the page-token lookup and the posts request.
        var cacheKey = $"FacebookPosts_{count}";

        if (_cache.TryGetValue(cacheKey, out List<FacebookPost>? cachedResult) && cachedResult != null)
        {
            return cachedResult;
        }

        using var httpClient = new HttpClient();
        try
        {
            var pageId = _tokenManager.GetPageId();
            var pageAccessToken = await _tokenManager.GetPageAccessToken();

            // Doubled braces in the interpolated string produce literal braces, so the request
            // asks for attachments{media}, which fills FacebookPost.Attachments.
            var requestUri = $"{_tokenManager.GetGraphApiUrl()}/{pageId}/posts" +
                             $"?fields=id,message,created_time,permalink_url,full_picture,attachments{{media}}" +
                         $"&limit={count}&access_token={pageAccessToken}";

            var jsonResponse = await httpClient.GetStringAsync(requestUri);

            // Cache the result
            var cacheOptions = new MemoryCacheEntryOptions()
                .SetAbsoluteExpiration(cacheDuration.Value);
            // A null reply or one without data becomes an empty list, which is still cached, so an
            // empty page is not queried again until the entry expires.
            var result = JsonConvert.DeserializeObject<FacebookPostData>(jsonResponse)?.Data ?? new List<FacebookPost>();
            _cache.Set(cacheKey, result, cacheOptions);
            return result;
        }
        catch (HttpRequestException ex)
        {
            throw new FacebookConnectException("Failed to fetch posts: " + ex.Message, ex);
        }
    }
}
