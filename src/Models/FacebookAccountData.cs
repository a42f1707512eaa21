/*
 * Defines the deserialization shapes for an accounts list reply, where each entry carries a page's
 * name, category, id and page access token. The token manager reads access_token from the same
 * data array through JObject.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RalreDex.Models;
public class FacebookAccountData
{
    [JsonProperty("data")]
    public List<FacebookAccount> Data { get; set; }
}
public class FacebookAccount
{
    [JsonProperty("access_token")]
    public string AccessToken { get; set; }

    [JsonProperty("category")]
    public string Category { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("id")]
    public string Id { get; set; }
}
