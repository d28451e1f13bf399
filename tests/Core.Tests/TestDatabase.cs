using Lorvevia.Core.Entities.Concrete;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Xunit;

namespace Lorvevia.Core.Tests;

/// <summary>
/// A caller's DbContext over the core's entities, on the PostgreSQL database that CORE_TEST_POSTGRES
/// names (by default the one .ci/run creates on this machine).
/// </summary>
public class TestDbContext : DbContext
{
    public static readonly string ConnectionString = Environment.GetEnvironmentVariable("CORE_TEST_POSTGRES")
        ?? "Host=localhost;Port=5432;Database=core_tests;Username=core;Password=core";

    public TestDbContext(params IInterceptor[] interceptors)
        : base(new DbContextOptionsBuilder<TestDbContext>().UseNpgsql(ConnectionString).AddInterceptors(interceptors).Options)
    {
    }

    public DbSet<Tenant> Tenants => Set<Tenant>();
    public DbSet<Group> Groups => Set<Group>();
    public DbSet<Sector> Sectors => Set<Sector>();
}

/// <summary>
/// Creates the schema once; each test starts from empty tables through Reset.
/// </summary>
public class DatabaseFixture
{
    public DatabaseFixture()
    {
        using var context = new TestDbContext();
        context.Database.EnsureDeleted();
        context.Database.EnsureCreated();
        context.Database.ExecuteSqlRaw(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Logs.sql")));
    }

    public static void Reset()
    {
        using var context = new TestDbContext();
        context.Database.ExecuteSqlRaw("TRUNCATE \"Groups\", \"Sectors\", \"Tenants\" RESTART IDENTITY CASCADE");
    }
}

[CollectionDefinition("Database")]
public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
{
}
