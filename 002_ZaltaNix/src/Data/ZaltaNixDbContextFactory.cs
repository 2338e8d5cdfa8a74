using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace ZaltaNix.Data;

/// <summary>
/// Design-time factory so EF Core CLI tools (dotnet ef migrations add) can create the DbContext
/// without needing the full DI container. Uses a local SQLite database file.
/// </summary>
public class ZaltaNixDbContextFactory : IDesignTimeDbContextFactory<ZaltaNixDbContext>
{
    /// <summary>
    /// Builds the context that EF Core tools use at design time, so it needs no host or dependency
    /// injection setup.
    /// </summary>
    public ZaltaNixDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<ZaltaNixDbContext>();
        // The relative file name resolves against the working directory of the running tool.
        optionsBuilder.UseSqlite("Data Source=zaltanix.db");

        return new ZaltaNixDbContext(optionsBuilder.Options);
    }
}
