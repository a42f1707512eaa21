/*
 * Maps FacebookToken onto a table whose name the caller may override, using the token string
 * itself as the primary key. Calling it from a DbContext's model configuration gives the EF token
 * store the entity it queries.
 */
using Microsoft.EntityFrameworkCore;
using RalreDex.Models;

namespace RalreDex.Extensions;
public static class ModelBuilderExtensions
{
    public static void ConfigureFacebook(this ModelBuilder modelBuilder,
                                         string tableName = "FacebookTokens")
    {
        modelBuilder.Entity<FacebookToken>(e =>
        {
            e.HasKey(t => t.Token);
            e.HasIndex(t => t.Token);

            // The token is required and capped at 500 characters, and this same column serves as
            // the key.
            e.Property(t => t.Token)
             .IsRequired()
             .HasMaxLength(500);

            e.Property(t => t.ExpirationTime)
             .IsRequired();

            e.ToTable(tableName);
        });
    }
}
