/*
 * Holds a token string and the UTC moment after which it is treated as expired. Clone returns an
 * independent copy.
 */
using System;

namespace RalreDex.Models;
public class FacebookToken
{
    public string Token { get; set; }
    public DateTime ExpirationTime { get; set; }

    public FacebookToken Clone()
    {
        return new FacebookToken
        {
            Token = Token,
            ExpirationTime = ExpirationTime
        };
    }
}
