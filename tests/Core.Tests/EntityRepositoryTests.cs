/*
 * Tests the generic Entity Framework repository against a real database, mostly with Group rows.
 * Each test seeds through SeedGroups, which saves with its own context, then queries through a
 * fresh context and repository, so results come from the database rather than from tracked
 * entities. CountGroups likewise reads committed rows through a separate context. Queries are
 * driven both by LINQ strings and by FilterDescriptor and OrderDescriptor lists read from JSON.
 */
using System.Globalization;
using System.Text.Json;
using Lorvevia.Core.DataAccess.EntityFramework;
using Lorvevia.Core.Entities.Concrete;
using Lorvevia.Core.Entities.Dtos;
using Lorvevia.Core.Enums;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Lorvevia.Core.Tests;

/// <summary>
/// Putting these tests in the "Database" collection makes xUnit run them one at a time with the
/// other database test classes in that collection.
/// </summary>
[Collection("Database")]
public class EntityRepositoryTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so Reset runs before every test; the exact counts
    /// asserted below assume no groups are left over from earlier tests.
    /// </summary>
    public EntityRepositoryTests()
    {
        DatabaseFixture.Reset();
    }

    private static EfEntityRepositoryBase<Group, TestDbContext> Repository(TestDbContext context) => new(context);

    /// <summary>
    /// The tenant is saved first so that its generated Id exists and can be set on each group.
    /// Called with no pairs, it makes only the tenant, which then serves as the parent for groups
    /// that a test adds itself.
    /// </summary>
    private static long SeedGroups(params (string Name, string Description)[] groups)
    {
        using var context = new TestDbContext();
        var tenant = context.Tenants.Add(new Tenant()).Entity;
        context.SaveChanges();
        var repository = Repository(context);
        foreach (var (name, description) in groups)
            repository.Add(NewGroup(name, description, tenant.Id));
        repository.SaveChanges();
        return tenant.Id;
    }

    private static Group NewGroup(string name, string description, long tenantId) =>
        new() { Name = name, Description = description, TenantId = tenantId, CreateDate = DateTime.UtcNow };

    private static int CountGroups()
    {
        using var context = new TestDbContext();
        return context.Groups.Count();
    }

    [Fact]
    public async Task Adds_filters_and_pages_groups()
    {
        SeedGroups(("alpha", "one"), ("beta", "two"), ("gamma", "x"));

        using var context = new TestDbContext();
        var repository = Repository(context);

        var filtered = repository.GetList(linqFilterString: "Name.StartsWith(\"b\") || Name == \"gamma\"", linqSortString: "Name desc");
        Assert.Equal(new[] { "gamma", "beta" }, filtered.Select(g => g.Name));

        // No sort is given, so page 2 of size 2 skips (2 - 1) * 2 = 2 rows of alpha, beta and
        // gamma in key order, leaving gamma; TotalCount still counts all 3 rows.
        var page = await repository.GetListForPagingAsync(new PaginationRequest { PageNumber = 2, PageSize = 2 });
        Assert.Equal(3, page.TotalCount);
        Assert.Equal("gamma", Assert.Single(page.Records).Name);
    }

    [Fact]
    public async Task Filter_descriptors_from_json_combine_a_nested_or_group_and_sort_by_descriptors()
    {
        SeedGroups(("alpha", "one"), ("beta", null), ("gamma", "x"), ("delta", "x"), ("epsilon", "x"));
        // The filters read as description == "x" AND (Name starts with "g" OR Name == "delta").
        // The second entry is an AND group whose sub-filters are joined by OR, and the mixed-case
        // operators are expected to match regardless of case. Of gamma, delta and epsilon, which
        // all have "x", epsilon drops out.
        var filters = JsonSerializer.Deserialize<List<FilterDescriptor>>("""
            [
              { "propertyName": "description", "operator": "Equals", "value": "x" },
              { "logicalOperator": "and", "subFilters": [
                  { "propertyName": "Name", "operator": "startswith", "value": "g" },
                  { "logicalOperator": "OR", "propertyName": "Name", "operator": "equals", "value": "delta" } ] }
            ]
            """, new JsonSerializerOptions(JsonSerializerDefaults.Web));
        // Both matches tie on the description "x", so the ascending name key decides and puts
        // delta before gamma.
        var sorts = new List<OrderDescriptor>
        {
            new() { Property = "description", OrderDirection = OrderDirection.Descending },
            new() { Property = "name" }
        };

        using var context = new TestDbContext();
        var groups = await Repository(context).GetListAsync(filters: filters, sorts: sorts);

        Assert.Equal(new[] { "delta", "gamma" }, groups.Select(g => g.Name));

        // isnull and isnotnull need no value, on a string and on a nullable value type alike, and
        // their names fold case the same under a Turkish culture.
        context.Groups.Where(g => g.Name == "alpha").ExecuteUpdate(s => s.SetProperty(g => g.UpdateDate, DateTime.UtcNow));
        var valueless = JsonSerializer.Deserialize<List<FilterDescriptor>>("""
            [ { "propertyName": "description", "operator": "IsNull" }, { "logicalOperator": "OR", "propertyName": "updateDate", "operator": "isnotnull" } ]
            """, new JsonSerializerOptions(JsonSerializerDefaults.Web));
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
        // beta matches IsNull on its null description, and alpha matches isnotnull on the
        // UpdateDate just written; sorts[1..] keeps only the name sort.
        Assert.Equal(new[] { "alpha", "beta" }, (await Repository(context).GetListAsync(filters: valueless, sorts: sorts[1..])).Select(g => g.Name));
        CultureInfo.CurrentCulture = culture;

        // A value for a nullable or enum property is read as that property's type.
        var dated = JsonSerializer.Deserialize<List<FilterDescriptor>>("""
            [ { "propertyName": "updateDate", "operator": "greaterthan", "value": "2000-01-01T00:00:00Z" } ]
            """, new JsonSerializerOptions(JsonSerializerDefaults.Web));
        // The string is expected to be read as updateDate's nullable DateTime, and only alpha has
        // one, so it is the single match.
        Assert.Equal("alpha", Assert.Single(await Repository(context).GetListAsync(filters: dated)).Name);
        context.Sectors.AddRange(new Sector { Name = "emission", CreateDate = DateTime.UtcNow }, new Sector { Name = "taxonomy", SectorType = SectorType.Taxonomy, CreateDate = DateTime.UtcNow });
        context.SaveChanges();
        var typed = JsonSerializer.Deserialize<List<FilterDescriptor>>("""
            [ { "propertyName": "sectorType", "operator": "equals", "value": "Taxonomy" }, { "logicalOperator": "or", "propertyName": "sectorType", "operator": "equals", "value": 1 } ]
            """, new JsonSerializerOptions(JsonSerializerDefaults.Web));
        Assert.Equal("taxonomy", Assert.Single(await new EfEntityRepositoryBase<Sector, TestDbContext>(context).GetListAsync(filters: typed)).Name);
    }

    [Fact]
    public async Task Paging_takes_ten_for_size_zero_orders_by_key_by_default_and_projects()
    {
        // Names run from "group z" down to "group o", so key order is the reverse of name order,
        // which lets the checks below tell the two orders apart.
        SeedGroups(Enumerable.Range(0, 12).Select(i => ($"group {(char)('z' - i)}", "d")).ToArray());

        using var context = new TestDbContext();
        var repository = Repository(context);

        var page = await repository.GetListForPagingAsync(1, 0);
        Assert.Equal(10, page.PageSize);
        Assert.Equal(10, page.Records.Count);
        Assert.Equal(12, page.TotalCount);
        Assert.Equal(page.Records.OrderBy(g => g.Id).Select(g => g.Id), page.Records.Select(g => g.Id));

        // Sorted by name, the 12 groups run from o to z; page 2 of size 5 skips o to s and yields
        // t to x, upper-cased by the projection.
        var names = await repository.GetListForPagingWithProjectionAsync(
            new PaginationRequest { PageNumber = 2, PageSize = 5, LinqSortString = "Name" }, g => g.Name.ToUpper());
        Assert.Equal(new[] { "GROUP T", "GROUP U", "GROUP V", "GROUP W", "GROUP X" }, names.Records);

        var described = await repository.GetListForPagingWithProjectionAsync(1, 3, g => g.Name, g => g.Name.EndsWith("z"));
        Assert.Equal("group z", Assert.Single(described.Records));
    }

    [Fact]
    public async Task Gets_with_includes_projects_counts_and_tracks_only_when_asked()
    {
        var tenantId = SeedGroups(("alpha", "x"), ("beta", "y"), ("gamma", "x"));

        using var context = new TestDbContext();
        var repository = Repository(context);

        var beta = repository.Get(g => g.Name == "beta", g => g.Tenant);
        Assert.Equal(tenantId, beta.Tenant.Id);
        context.Add(new GroupClaim { GroupId = beta.Id, ClaimId = 7 });
        context.SaveChanges();
        // Clearing drops beta and the new claim from the tracker, so the claims seen next must be
        // loaded by the include rather than attached from entities that are already tracked.
        context.ChangeTracker.Clear();
        Assert.Equal(7, Assert.Single(repository.Get(g => g.Name == "beta", g => g.GroupClaims.Select(c => c.ClaimId)).GroupClaims).ClaimId);
        Assert.Equal("gamma", (await repository.GetAsync(g => g.Description == "x" && g.Name != "alpha")).Name);
        Assert.Equal(new[] { "alpha", "gamma" }, repository.GetListWithProjection(g => g.Name, g => g.Description == "x", linqSortString: "Name").ToArray());
        Assert.Equal(new[] { "beta" }, (await repository.GetListWithProjectionAsync(g => g.Name, linqFilterString: "Description == \"y\"")).ToArray());
        Assert.Equal(2, repository.GetCount(g => g.Description == "x"));
        Assert.Equal(3, await repository.GetCountAsync());

        // Clearing first removes the entities tracked by the earlier Gets, so an empty tracker
        // afterwards can only come from the no-tracking query.
        context.ChangeTracker.Clear();
        repository.EnableNoTracking().GetList();
        Assert.Empty(context.ChangeTracker.Entries());
    }

    [Fact]
    public async Task Updates_deletes_and_executes_interpolated_sql()
    {
        SeedGroups(("alpha", "one"), ("beta", "two"));

        using (var context = new TestDbContext())
        {
            var repository = Repository(context);
            var alpha = repository.Get(g => g.Name == "alpha");
            alpha.Description = "changed";
            repository.Update(alpha);
            repository.Delete(repository.Get(g => g.Name == "beta"));
            await repository.SaveChangesAsync();

            // The value holds quotes and a second statement. The expected count of 0 shows it is
            // bound as a value that matches no Name, rather than run as SQL.
            var name = "alpha'; DROP TABLE \"Groups\"; --";
            Assert.Equal(0, await repository.Execute($"UPDATE \"Groups\" SET \"Description\" = {name} WHERE \"Name\" = {name}"));
            Assert.Equal(1, await repository.Execute($"UPDATE \"Groups\" SET \"Description\" = {"executed"} WHERE \"Name\" = {"alpha"}"));
        }

        using var check = new TestDbContext();
        Assert.Equal("executed", Assert.Single(check.Groups).Description);
    }

    [Fact]
    public void InTransaction_commits_or_rolls_back_and_calls_its_callbacks()
    {
        var tenantId = SeedGroups();
        using var context = new TestDbContext();
        var repository = Repository(context);

        var succeeded = false;
        // No SaveChanges is called here, yet the group gets a generated Id, so InTransaction is
        // expected to save and commit before the success callback runs.
        var added = repository.InTransaction(() => repository.Add(NewGroup("kept", null, tenantId)), () => succeeded = true);
        Assert.True(succeeded);
        Assert.True(added.Id > 0);

        Exception caught = null;
        // This action saves a row and then throws. The test expects a null result, the exception
        // handed to the error callback, and no success callback, so succeeded stays true. It also
        // expects the saved row to be rolled back, leaving only "kept".
        var result = repository.InTransaction<Group>(() =>
        {
            repository.Add(NewGroup("dropped", null, tenantId));
            repository.SaveChanges();
            throw new InvalidOperationException("boom");
        }, () => succeeded = false, e => caught = e);

        Assert.Null(result);
        Assert.Equal("boom", caught.Message);
        Assert.True(succeeded);
        Assert.Equal(1, CountGroups());
        Assert.Throws<InvalidOperationException>(() => repository.InTransaction<Group>(() => throw new InvalidOperationException()));
    }

    [Fact]
    public async Task BulkInsert_writes_the_rows_at_the_call()
    {
        var tenantId = SeedGroups();
        using var context = new TestDbContext();
        var repository = Repository(context);

        // No SaveChanges follows, so counting through a separate context shows that the call
        // itself wrote the rows; the empty tracker at the end shows that none were attached.
        repository.BulkInsert(new[] { NewGroup("a", null, tenantId), NewGroup("b", null, tenantId) });
        Assert.Equal(2, CountGroups());

        await repository.BulkInsertAsync(new[] { NewGroup("c", null, tenantId) });
        Assert.Equal(3, CountGroups());
        Assert.Empty(context.ChangeTracker.Entries());
    }
}
