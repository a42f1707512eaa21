/*
 * Keeps the token in a static field, so every instance in the process sees the same value and the
 * value is lost on restart; reads return null until a token is saved.
 */
using RalreDex.Models;
using System.Threading.Tasks;

namespace RalreDex.Components;
public class FacebookInMemoryTokenStore : Contracts.IFacebookTokenStore
{
    private static FacebookToken? _token;

    public Task<FacebookToken> GetToken()
    {
        return Task.FromResult(_token);
    }

    public Task SaveToken(FacebookToken token)
    {
        _token = token;
        return Task.CompletedTask;
    }

    public Task DeleteToken()
    {
        _token = null;
        return Task.CompletedTask;
    }
}
