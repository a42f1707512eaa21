/*
 * Defines the persistence contract through which the token manager reads, replaces and clears its
 * single token.
 */
using RalreDex.Models;
using System.Threading.Tasks;

namespace RalreDex.Contracts;
public interface IFacebookTokenStore
{
    Task<FacebookToken> GetToken();
    Task SaveToken(FacebookToken token);
    Task DeleteToken();
}
