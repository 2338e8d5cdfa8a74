using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace ZaltaNix.Data;

/// <summary>
/// Fábrica en tiempo de diseño para `dotnet ef migrations`.
/// </summary>
public class DesignTimeZaltaNixDbContextFactory : IDesignTimeDbContextFactory<ZaltaNixDbContext>
{
    /// <summary>
    /// Used only by EF tooling; it creates zaltanix-design.db relative to the tool's working
    /// directory, not the runtime database path.
    /// </summary>
    public ZaltaNixDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<ZaltaNixDbContext>();
        optionsBuilder.UseSqlite("Data Source=zaltanix-design.db");
        return new ZaltaNixDbContext(optionsBuilder.Options);
    }
}
