using Lorvevia.Core.DataAccess.EntityFramework;
using Lorvevia.Core.Entities.Concrete;
using Lorvevia.Core.Entities.Dtos;
using Xunit;

namespace Lorvevia.Core.Tests;

[Collection("Database")]
public class EntityRepositoryTests
{
    public EntityRepositoryTests()
    {
        DatabaseFixture.Reset();
    }

    private static EfEntityRepositoryBase<Group, TestDbContext> Repository(TestDbContext context) => new(context);

    private static void SeedGroups(params string[] names)
    {
        using var context = new TestDbContext();
        var tenant = context.Tenants.Add(new Tenant()).Entity;
        context.SaveChanges();
        var repository = Repository(context);
        foreach (var name in names)
            repository.Add(new Group { Name = name, TenantId = tenant.Id, CreateDate = DateTime.UtcNow });
        repository.SaveChanges();
    }

    [Fact]
    public async Task Adds_filters_and_pages_groups()
    {
        SeedGroups("alpha", "beta", "gamma");

        using var context = new TestDbContext();
        var repository = Repository(context);

        var filtered = repository.GetList(linqFilterString: "Name.StartsWith(\"b\") || Name == \"gamma\"", linqSortString: "Name desc");
        Assert.Equal(new[] { "gamma", "beta" }, filtered.Select(g => g.Name));

        var page = await repository.GetListForPagingAsync(new PaginationRequest { PageNumber = 2, PageSize = 2 });
        Assert.Equal(3, page.TotalCount);
        Assert.Equal("gamma", Assert.Single(page.Records).Name);
    }
}
