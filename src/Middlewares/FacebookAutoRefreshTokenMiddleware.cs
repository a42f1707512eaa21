/*
 * Runs a token refresh check on each request that passes through it, then continues the pipeline.
 * Any exception from the refresh, including one for a missing or expired token, is caught here, so
 * the request proceeds either way.
 */
using RalreDex.Components;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace RalreDex.Middlewares;
public class FacebookAutoRefreshTokenMiddleware
{
    private readonly RequestDelegate _next;

    public FacebookAutoRefreshTokenMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        try
        {
            var tokenManager = context.RequestServices.GetRequiredService<FacebookTokenManager>();
            await tokenManager.RefreshToken();
        }
        catch { }

        await _next(context);
    }
}
