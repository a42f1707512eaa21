/*
 * Holds the name under which the OAuth login scheme is registered, which is also used as the
 * issuer of its claims.
 */
namespace RalreDex
{
    public static class RalreDexSettings
    {
        public static readonly string AuthenticationScheme = "Facebook";
    }
}
