/*
 * Signals that the token cannot be used or renewed. The token manager throws it for missing or
 * expired tokens, and the posts client wraps HTTP failures in it.
 */
using System;

namespace RalreDex.Exceptions;
public class FacebookConnectException : Exception
{
    public FacebookConnectException()
    {
    }

    public FacebookConnectException(string message)
        : base(message)
    {
    }

    public FacebookConnectException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
