/*
 * Defines the deserialization shapes for the page posts reply and matches the fields the posts
 * client requests. Attachments nest data, then media, then image, so a picture's size sits at
 * Attachments.Data[i].Media.Image.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace RalreDex.Models;
public class FacebookPostData
{
    [JsonProperty("data")]
    public List<FacebookPost> Data { get; set; }
}

public class FacebookPost
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("message")]
    public string Message { get; set; }

    /// <summary>
    /// Newtonsoft converts created_time into a DateTime, and a reply without that field leaves the
    /// default DateTime value.
    /// </summary>
    [JsonProperty("created_time")]
    public DateTime CreationTime { get; set; }

    [JsonProperty("permalink_url")]
    public string Permalink { get; set; }

    /// <summary>
    /// This stays null when the reply has no attachments field.
    /// </summary>
    [JsonProperty("attachments")]
    public FacebookAttatchments Attachments { get; set; }

    [JsonProperty("full_picture")]
    public string FullPicture { get; set; }
}
public class FacebookAttatchments
{
    [JsonProperty("data")]
    public List<FacebookAttachment> Data { get; set; }
}
public class FacebookAttachment
{
    [JsonProperty("media")]
    public FacebookMedia Media { get; set; }
    [JsonProperty("source")]
    public string Source { get; set; }
}
public class FacebookMedia
{
    [JsonProperty("image")]
    public FacebookImage Image { get; set; }
}
public class FacebookImage
{
    /// <summary>
    /// A height or width missing from the reply is left as 0.
    /// </summary>
    [JsonProperty("height")]
    public int Height { get; set; }

    [JsonProperty("width")]
    public int Width { get; set; }

    [JsonProperty("src")]
    public string Src { get; set; }
}
