/*
 * Keeps the token in an Entity Framework table through any DbContext that maps FacebookToken. A
 * read returns the unexpired row with the latest expiration, or null when none is left. Saving and
 * deleting both remove every row first, so a save leaves exactly the new token.
 */
using RalreDex.Contracts;
using RalreDex.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace RalreDex.Components;
public class FacebookDbContextTokenStore<TDbContext> : IFacebookTokenStore where TDbContext : DbContext
{
    private readonly TDbContext _dbContext;
    public FacebookDbContextTokenStore(TDbContext dbContext)
    {
        _dbContext = dbContext;
    }
    public Task<FacebookToken> GetToken()
    {
        return _dbContext.Set<FacebookToken>()
                         .OrderByDescending(t => t.ExpirationTime)
                         .FirstOrDefaultAsync(t => t.ExpirationTime > DateTime.UtcNow);
    }

    public async Task SaveToken(FacebookToken token)
    {
        // The removals and the insert go out in a single SaveChangesAsync call, so the old rows
        // and the new token are written together.
        _dbContext.Set<FacebookToken>().RemoveRange(_dbContext.Set<FacebookToken>());
        _dbContext.Set<FacebookToken>().Add(token);
        await _dbContext.SaveChangesAsync();
    }

    public async Task DeleteToken()
    {
        _dbContext.Set<FacebookToken>().RemoveRange(_dbContext.Set<FacebookToken>());
        await _dbContext.SaveChangesAsync();
    }
}
